using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Domain;
using JsonFx.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test: a temporary data folder, a fixed seed, a freshly built scene driven as the
/// example drives it, and no script exception at the end.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(dataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        foreach (var setting in new[] { "GAME_ASSETS_DIR", "GAME_HOSTS", "GAME_FACEBOOK_USER", "GAME_VK_USER", "LANG" })
            Environment.SetEnvironmentVariable(setting, null);
        Application.isEditor = false;
        UnityEngine.Random.seed = 1;
    }

    protected static ServiceController Service { get { return ServiceController.instance; } }

    /// <summary>A save with the given coins and lives, the next life 30 minutes away, and a high
    /// score for each listed level.</summary>
    protected static Save MakeSave(int coins = 0, int lifes = 5, params (string level, int score)[] scores)
    {
        return new Save
        {
            coins = coins,
            lifeNumber = lifes,
            newLifeTime = string.Format("{0:s}", DateTime.Now.AddMinutes(30)),
            levels = scores.ToDictionary(s => s.level, s => new LevelStats { highScore = s.score })
        };
    }

    protected void Start(Save save = null, string playLevel = null)
    {
        if (save != null) File.WriteAllText(Path.Combine(dataDir, "save.json"), JsonWriter.Serialize(save));
        Scene.Load(playLevel);
        Engine.RunUntilSettled(Player.SettleSeconds);
    }

    protected static void Do(params string[] commands)
    {
        foreach (var command in commands) Player.Run(command);
    }

    protected static Save SavedGame(string dir)
    {
        return JsonReader.Deserialize<Save>(File.ReadAllText(Path.Combine(dir, "save.json")));
    }

    public void Dispose()
    {
        var exceptions = string.Join("\n", Debug.lines.Where(l => l.StartsWith("Exception")));
        Engine.Reset();
        Directory.Delete(dataDir, true);
        Assert.True(exceptions.Length == 0, exceptions);
    }
}
