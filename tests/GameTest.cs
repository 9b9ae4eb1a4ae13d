using System;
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

    /// <summary>Starts the game, with the save, if given, in the current data folder; a script
    /// exception of an earlier start fails the test before the new scene clears the log.</summary>
    protected void Start(Save save = null, string playLevel = null)
    {
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("Exception"));
        if (save != null) File.WriteAllText(Path.Combine(Application.persistentDataPath, "save.json"), JsonWriter.Serialize(save));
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

    /// <summary>Starts a level from its start dialog, with the levels before it passed; a goal
    /// above zero replaces the level's.</summary>
    protected void Play(int level, int goal = 0, int moves = 0)
    {
        Start(MakeSave(100, 5, Enumerable.Range(1, level - 1).Select(n => ("Level" + n, 10000)).ToArray()));
        if (goal > 0) Service.puzzles["Level" + level].Settings.goal = goal;
        if (moves > 0) Service.puzzles["Level" + level].Settings.moves = moves;
        Do("click Level" + level, "do StartLevelView.Play");
    }

    /// <summary>Sets the board's cats from the top row down: a colour letter (b after it: in a
    /// box, h/v: super), O a clew, T treasure; ~ after a token makes its cell slime.</summary>
    protected static void Paint(params string[] rows)
    {
        var cats = Player.Cats();
        var cells = Player.Cells();
        for (var row = 0; row < rows.Length; row++)
        {
            var tokens = rows[row].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (var col = 0; col < tokens.Length; col++)
            {
                var token = tokens[col];
                var cat = cats.Get(col, row);
                var cell = cells.Get(col, row);
                cell.CellType = token.EndsWith("~") ? CellType.Slime : CellType.Normal;
                cell.UpdateView();
                token = token.TrimEnd('~');
                cat.CatBlockType = token == "O" ? CatBlockType.Obstacle : token == "T" ? CatBlockType.Treasure
                    : token.EndsWith("b") ? CatBlockType.CatInBox : token.EndsWith("h") ? CatBlockType.SuperCatHorizontal
                    : token.EndsWith("v") ? CatBlockType.SuperCatVertical : CatBlockType.Cat;
                if (token != "O" && token != "T")
                    cat.Color = CatController.COLOR_LIST.First(c => c.ToString()[0] == token[0]);
                cat.UpdateView();
            }
        }
    }

    protected static readonly string[] Stripes = { "R G B P R", "G B P R G", "B P R G B", "P R G B P", "R G B P R", "G B P R G", "B P R G B" };

    /// <summary>Paints three yellow cats at the left of the bottom row and links them: a pop of 450.</summary>
    protected static void PopThree()
    {
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], Stripes[5], "Y Y Y G B");
        Do("link 0:6 1:6 2:6");
    }

    /// <summary>Whether the map shows the level's button open.</summary>
    protected static bool IsOpen(string level)
    {
        return !Player.FindObject(level).transform.FindChild("Passive").gameObject.activeSelf;
    }

    protected static int Count(Func<CatController, bool> which)
    {
        return Player.Cats()._array.Count(c => c != null && which(c));
    }

    public void Dispose()
    {
        var exceptions = string.Join("\n", Debug.lines.Where(l => l.StartsWith("Exception")));
        Engine.Reset();
        Directory.Delete(dataDir, true);
        Assert.True(exceptions.Length == 0, exceptions);
    }
}
