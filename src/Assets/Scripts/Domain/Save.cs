/*
 * Serializable player state posted to the server as JSON and replaced when the server returns a
 * better save; holds social ids, coins, lives, purchased worlds and per-level stats keyed by level
 * name.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Domain
{
    [Serializable]
    public class Save
    {
        public string fbPlayerId { get; set; }
        public string vkPlayerId { get; set; }
        public string vkPhotoUrl { get; set; }
        public string vkFirstName { get; set; }
        public string vkLastName { get; set; }
        public int coins { get; set; }
        public int lifeNumber { get; set; }
        public int purchasedWorlds { get; set; }
        public string newLifeTime { get; set; }
        public Dictionary<string, LevelStats> levels { get; set; }
    }
}
