/*
 * Facebook side of the social network abstraction: localization ids for sign-in texts, a post
 * endpoint, and player data read from the shared settings and save, which sign-out clears.
 */
using UnityEngine;

namespace Assets.Scripts.Domain.Social
{
    public class FacebookSocialNetwork : SocialNetwork
    {
        public string signInTextId
        {
            get { return "sign_into_facebook"; }
        }

        public string signOutTextId
        {
            get { return "sign_out_facebook"; }
        }

        public string postUrl
        {
            get { return "https://backend.example/api/catdream/fb/post"; }
        }

        public bool isLinked
        {
            get
            {
                return ServiceController.instance.settings.isLinkedToFacebook;
            }
        }

        /// <summary>
        /// True only when the saved Facebook id is neither null nor empty.
        /// </summary>
        public bool hasPlayerId
        {
            get { return !string.IsNullOrEmpty (ServiceController.instance.save.fbPlayerId); }
        }

        public string playerPhotoUrl
        {
            // The picture comes from the Graph API at 140 by 140, larger than the 100 by 100 used
            // for friends.
            get { return "https://graph.facebook.com/" + ServiceController.instance.save.fbPlayerId + "/picture?height=140&width=140"; }
        }

        public string firstName
        {
            get { return ServiceController.instance.settings.fbFirstName; }
        }

        public string playerId
        {
            get { return ServiceController.instance.save.fbPlayerId; }
        }

        /// <summary>
        /// Only starts the plugin login; the linked flag and player id are not set here.
        /// </summary>
        public void signIn()
        {
            
            FacebookAndroid.login();
        }

        /// <summary>
        /// Clears the linked flag and the saved id, so hasPlayerId turns false.
        /// </summary>
        public void signOut()
        {
            FacebookAndroid.logout();
            ServiceController.instance.settings.isLinkedToFacebook = false;
            ServiceController.instance.save.fbPlayerId = string.Empty;
        }

        public string getIdOf(Friend friend)
        {
            return friend.fbPlayerId;
        }

        public string getPhotoUrlOf(Friend friend)
        {
            return "https://graph.facebook.com/" + friend.fbPlayerId + "/picture?height=100&width=100";
        }
    }
}
