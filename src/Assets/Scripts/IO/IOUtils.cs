using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Json;
using JsonFx.Json;
using UnityEngine;

namespace Assets.Scripts.IO
{
    public static class IOUtils
    {
        /// <summary>
        /// Writes the levels to the level file in the game's Resources, where ServiceController
        /// reads them.
        /// </summary>
        public static void SaveSettings(Dictionary<string, PuzzleJson> puzzles)
        {
            var path = Path.Combine(Application.dataPath, "Resources", ServiceController.LEVELS_FILE + ".txt");
            File.WriteAllText(path, JsonWriter.Serialize(puzzles));
        }
    }
}
