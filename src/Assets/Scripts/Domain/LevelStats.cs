/*
 * Serializable per-level record holding the best score reached on it.
 */
using System;

namespace Assets.Scripts.Domain
{
    [Serializable]
    public class LevelStats
    {
        public int highScore { get; set; }
    }
}
