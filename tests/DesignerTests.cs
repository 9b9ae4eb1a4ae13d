/*
 * Checks the designer paths: a start straight into a named level, the level editor painting
 * obstacles, counting them as the goal and saving a level that then loads again, and a UISprite
 * whose enabled flag and its view-model bool follow each other both ways.
 */
using System;
using System.IO;
using Assets.Scripts.Domain;
using UnityEngine;
using Xunit;

public class DesignerTests : GameTest
{
    [Fact]
    public void RunOnStartPlaysTheNamedLevelAtOnceWithoutALife()
    {
        Start(playLevel: "Level3");

        Assert.True(ViewModel.UI.GameboardView.IsVisible);
        Assert.False(ViewModel.UI.MapView.IsVisible);
        Assert.Equal("Level3", GameboardController.instance.levelName);
        Assert.Contains("Level40", GameboardController.instance.levelsInFile_ReadOnly);
        // Lives stay at five, so starting a level this way takes none.
        Assert.Equal(5, Service.save.lifeNumber);
    }

    [Fact]
    public void TheEditorPaintsClewsCountsThemAndSavesALevelThatLoadsAgain()
    {
        // Resources.Load reads Application.dataPath/Resources, and GAME_ASSETS_DIR points that at
        // this copy under the test's data folder, so the saved level and its reload use the copy.
        var assets = Path.Combine(dataDir, "Assets");
        Directory.CreateDirectory(Path.Combine(assets, "Resources"));
        foreach (var file in Directory.GetFiles(Path.Combine(Application.dataPath, "Resources")))
            File.Copy(file, Path.Combine(assets, "Resources", Path.GetFileName(file)));
        Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", assets);
        Application.isEditor = true;
        Start(playLevel: string.Empty);
        EditorController.instance.isEditor = true;
        var settings = EditorController.instance.PuzzleSettings;
        settings.type = PuzzleType.RemoveObstacles;
        settings.moves = 20;
        settings.scoreGoal = 3000;

        // No level name is set yet, so Save only logs the empty-name message.
        GUI.Press("Save");
        Do("wait 0.1");
        Assert.Contains("Can't save. File name is empty!", Debug.lines);

        GUI.Press("Obstacle");
        // With Obstacle chosen, each link paints that cell; two painted cells make the goal 2,
        // since a RemoveObstacles level's goal is its obstacle count.
        Do("wait 0.1", "link 1:2", "link 3:2");
        Assert.Equal(2, settings.goal);
        settings.name = "Level41";
        GUI.Press("Save");
        Do("wait 0.1");
        Assert.Contains("\"Level41\" is saved.", Debug.lines);

        // A fresh start reads the level back from the copied Resources, proving the save
        // round-trips.
        Start(playLevel: "Level41");
        var saved = Service.puzzles["Level41"];
        Assert.Equal(PuzzleType.RemoveObstacles, saved.Settings.type);
        Assert.Equal(2, saved.Settings.goal);
        Assert.Equal("Obstacle", saved.Array2D.Get("3:2"));
        Assert.Equal(2, Count(c => c.CatBlockType == CatBlockType.Obstacle));
    }

    [Fact]
    public void ASpriteFollowsItsBoolBothWays()
    {
        Start();
        var sprite = Player.FindObject("CoinsIcon").GetComponent<UISprite>();
        Assert.True(sprite.enabled);

        Do("click Level1", "do StartLevelView.Play");
        Assert.False(ViewModel.UI.MapView.IsCoinsVisible);
        Assert.False(sprite.enabled);

        // The change is made on the sprite itself, and one frame later the view model has picked
        // it up.
        sprite.enabled = true;
        Do("wait 0.1");
        Assert.True(ViewModel.UI.MapView.IsCoinsVisible);
    }
}
