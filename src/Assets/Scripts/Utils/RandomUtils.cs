using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Utils
{
    public static class RandomUtils
    {
        /// <summary>
        /// Picks an item with a chance in proportion to its weight: weights 100 and 25 give the
        /// first four times as often as the second.
        /// </summary>
        public static T Random<T>(List<T> list, Func<T, int> weight)
        {
            var roll = UnityEngine.Random.Range(0, list.Sum(weight));
            foreach (var item in list)
            {
                roll -= weight(item);
                if (roll < 0) return item;
            }
            return list[list.Count - 1];
        }
    }
}
