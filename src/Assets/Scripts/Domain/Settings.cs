/*
 * Serializable local settings: which social networks are linked, the client access tokens sent
 * with each post, profile fields, a win count, a rating prompt flag and sound and music volumes.
 */
using System;

namespace Assets.Scripts.Domain
{
    [Serializable]
    public class Settings
    {
        public bool isLinkedToVK { get; set; }
        public bool isLinkedToFacebook { get; set; }
        public string fbClientAccessToken { get; set; }
        public string vkClientAccessToken { get; set; }
        public string fbFirstName { get; set; }
        public string fbId { get; set; }
        public string vkUserId { get; set; }
        public int wins { get; set; }
        public bool isNeverAskForRate { get; set; }
        public float soundVolume { get; set; }
        public float musicVolume { get; set; }
    }
}
