// Stand-in for NGUI's Localization: reads the game's strings file (Resources/Localization,
// "key = value" lines); a missing key gives the key itself.
using System.Collections.Generic;
using UnityEngine;

public class Localization
{
    static Localization mInstance;
    readonly Dictionary<string, string> strings = new Dictionary<string, string>();

    public static Localization instance
    {
        get { return mInstance ?? (mInstance = new Localization()); }
    }

    Localization()
    {
        var asset = Resources.Load("Localization") as TextAsset;
        if (asset == null) return;
        foreach (var line in asset.text.Split('\n'))
        {
            var at = line.IndexOf('=');
            if (at > 0) strings[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim().Replace("\\n", "\n");
        }
    }

    public string Get(string key)
    {
        return strings.TryGetValue(key, out var value) ? value : key;
    }
}
