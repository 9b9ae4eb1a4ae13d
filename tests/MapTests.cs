/*
 * Each fact starts the game from a save written to its own temporary data folder, or from none,
 * then reads the map scene: button states, lit stars, the two dividers and the player marker.
 * Clicks on level buttons open the start dialog or, with no lives, the buy-lives dialog. Star
 * counts come from the sprite names of a button's Star children, and levels are named "Level" plus
 * a number, with a trailing star for the bonus level.
 */
using System.IO;
using System.Linq;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>
    /// Counts how many of the button's Star1 to Star3 children show the active sprite, so a level
    /// with none lit gives 0.
    /// </summary>
    static int Stars(string level)
    {
        return Enumerable.Range(1, 3).Count(i => Player.FindObject(level).transform.FindChild("Stars/Star" + i).GetComponent<UISprite>().spriteName == "LevelStarActive");
    }

    [Fact]
    public void NewPlayerStartsOnTheMapAtLevel1WithFullLives()
    {
        Start();

        var map = ViewModel.UI.MapView;
        Assert.True(map.IsVisible);
        Assert.True(IsOpen("Level1"));
        // Range(2, 39) yields Level2 through Level40; all of them and the bonus Level5* must show
        // their Passive child.
        Assert.All(Enumerable.Range(2, 39).Select(n => "Level" + n).Append("Level5*"), level => Assert.False(IsOpen(level)));
        Assert.Equal(Player.FindObject("Level1").transform.localPosition, PlayerOnMapController.instance.transform.localPosition);
        Assert.Equal("0/40", ViewModel.UI.Dividers.GetItem(0).Text);
        Assert.Equal("0/80", ViewModel.UI.Dividers.GetItem(1).Text);
        Assert.Equal(5, map.Lifes);
        Assert.Equal("Max.", map.TimeLeft);
        // With no save given, the start writes save.json into the data folder by itself.
        Assert.True(File.Exists(Path.Combine(dataDir, "save.json")));
    }

    [Fact]
    public void PassedLevelsShowTheirStarsAndTheNextLevelOpens()
    {
        Start(MakeSave(0, 5, ("Level1", 1750), ("Level2", 1600), ("Level3", 1300)));

        // Three passed levels open the fourth as the next one, while Level5 stays closed.
        Assert.True(new[] { "Level1", "Level2", "Level3", "Level4" }.All(IsOpen));
        Assert.False(IsOpen("Level5"));
        Assert.Equal(3, Stars("Level1"));
        // Level3's 1300 is about 63% of its 2050 goal and lights one star; Level1's 1750 meets its
        // goal and lights three.
        Assert.Equal(1, Stars("Level3"));
        Assert.Equal(0, Stars("Level4"));
        Assert.Equal(Player.FindObject("Level4").transform.localPosition, PlayerOnMapController.instance.transform.localPosition);
        // The first divider shows the stars gained over 40.
        Assert.Equal(Stars("Level1") + Stars("Level2") + Stars("Level3"), ViewModel.UI.MapView.StarsGained);
        Assert.Equal(ViewModel.UI.MapView.StarsGained + "/40", ViewModel.UI.Dividers.GetItem(0).Text);
    }

    [Fact]
    public void ALevelButtonOpensItsStartDialog()
    {
        Start();

        // Level5 is closed on a fresh save, so its click opens no dialog.
        Do("click Level5");
        var view = ViewModel.UI.StartLevelView;
        Assert.False(view.IsVisible);

        Do("click Level1");
        Assert.True(view.IsVisible);
        Assert.Equal("Level 1", view.LevelNumber);
        var settings = Service.puzzles["Level1"].Settings;
        // The objective is read from the puzzle settings, so the check holds whatever goal and
        // moves Level1 has.
        Assert.Equal("Get " + settings.goal + " points\nYou have " + settings.moves + " moves", view.ObjectiveText);
        Assert.Equal("LevelIconActive", view.LevelTypeSprite);
        // Nothing played yet: the first big star is passive and no best score shows.
        Assert.Equal("BigStarPassive", view.StarsView.Star1SpriteName);
        Assert.False(view.IsYourBestVisible);
    }

    [Fact]
    public void WithNoLifeTheButtonOpensTheBuyLivesDialog()
    {
        Start(MakeSave(0, 0));

        Do("click Level1");

        Assert.False(ViewModel.UI.StartLevelView.IsVisible);
        Assert.True(ViewModel.UI.AddLifesView.IsVisible);
    }

    [Fact]
    public void LevelNamesAndStarThresholds()
    {
        Start(MakeSave(0, 5, ("Level1", 1049), ("Level2", 1140), ("Level3", 1640), ("Level5*", 99999)));

        // The number is taken from the name; GetOnlyNumber drops the bonus star, which the display
        // name keeps.
        Assert.Equal(12, ServiceController.GetLevelNumber("Level12"));
        Assert.Equal("12", ServiceController.GetDisplayLevelName("Level12"));
        Assert.Equal(5, ServiceController.GetOnlyNumber("Level5*"));
        Assert.Equal("5*", ServiceController.GetDisplayLevelName("Level5*"));
        // The scoreGoals of Level1, Level2 and Level3 are 1750, 1900 and 2050.
        Assert.Equal(0, Service.GetStars("Level1"));
        // The scores sit at the edges: 1140 is exactly 60% of 1900 and earns one star, 1049 is
        // just under 60% of 1750 and earns none, and 1640 is exactly 80% of 2050 and earns two.
        Assert.Equal(1, Service.GetStars("Level2"));
        Assert.Equal(2, Service.GetStars("Level3"));
        Assert.Equal(3, Service.GetStars("Level5*"));
        // A level with no record earns no stars.
        Assert.Equal(0, Service.GetStars("Level4"));
    }
}
