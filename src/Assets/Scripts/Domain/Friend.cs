using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Domain
{
    public class Friend
    {
        public string fbPlayerId { get; set; }
        public string vkPlayerId { get; set; }
        public string vkPhotoUrl { get; set; }
        public string name { get; set; }
        public Dictionary<string, LevelStats> levels { get; set; }

        /// <summary>
        /// Level keys look like "Level12", and star levels such as "Level5*" are left out; the
        /// result is the highest number plus one. An empty dictionary throws.
        /// </summary>
        public int getCurrentLevel()
        {
            var numbers = new List<int>();
            levels.Keys.Where(s => !s.Contains("*")).ToList().ForEach(s =>
            {
                numbers.Add(int.Parse(s.Replace("Level", String.Empty)));
            });
            numbers.Sort();
            return numbers[numbers.Count - 1] + 1;
        }

        /// <summary>
        /// Same parsing as getCurrentLevel, returning the highest number itself.
        /// </summary>
        public int getLastLevelNumber()
        {
            var numbers = new List<int>();
            levels.Keys.Where(s => !s.Contains("*")).ToList().ForEach(s =>
            {
                numbers.Add(int.Parse(s.Replace("Level", String.Empty)));
            });
            numbers.Sort();
            return numbers[numbers.Count - 1];
        }
    }
}
