/*
 * Exercises the end of a level and the coin and life economy: winning and moving on, opening a
 * second world on stars, the out-of-moves offer, buying lives and lives coming back over time.
 * Each test drives the game through the GameTest helpers and checks both the in-memory
 * Service.save and, where persistence matters, the save read back from disk.
 */
using System;
using System.Linq;
using Xunit;

public class EndTests : GameTest
{
    /// <summary>Wins the level with one chain: its goal is lowered below a chain's score.</summary>
    void WinByOneChain(int level, int moves)
    {
        Play(level, 400, moves);
        PopThree();
        // Thirty seconds of game time lets the level's ending play out before the win screen is
        // checked.
        Do("wait 30");
    }

    [Fact]
    public void AWonLevelSavesItsHighScoreAndCountsItUpOnTheWinScreen()
    {
        WinByOneChain(6, 4);

        var win = ViewModel.UI.WinView;
        Assert.True(win.IsVisible);
        var best = Service.save.levels["Level6"].highScore;
        Assert.True(best > 450, "leftover moves become supers that pop for more score");
        Assert.Equal(best, win.scores);
        Assert.Equal(best, win.Score);
        Assert.True(win.IsNewHighscore);
        // The same score is read back from the save file, so the win was written to disk and not
        // only kept in memory.
        Assert.Equal(SavedGame(dataDir).levels["Level6"].highScore, best);
        var stars = Service.GetStars("Level6");
        // Star sprites are compared with the count Service.GetStars reports, so the test holds
        // whatever the star thresholds are.
        Assert.Equal(stars > 0 ? "BigStarActive" : "BigStarPassive", win.StarsView.Star1SpriteName);
        Assert.Equal(stars > 2, win.Star3Value >= 1);
        Assert.Equal(5, Service.save.lifeNumber);

        Do("do WinView.Next", "wait 5");

        Assert.True(ViewModel.UI.MapView.IsVisible);
        // Next puts the player marker on the following level's map node and opens that level's
        // start dialog.
        Assert.Equal(Player.FindObject("Level7").transform.localPosition, PlayerOnMapController.instance.transform.localPosition);
        Assert.True(ViewModel.UI.StartLevelView.IsVisible);
        Assert.Equal("Level7", ViewModel.UI.StartLevelView.levelName);
    }

    [Fact]
    public void NextAfterTheLastLevelShowsTheAllCompleteMessage()
    {
        // Level 40 has no level after it, so Next shows the all-complete message instead of a
        // start dialog.
        WinByOneChain(40, 1);

        Do("do WinView.Next");

        Assert.True(ViewModel.UI.MapView.IsVisible);
        Assert.True(ViewModel.UI.TutorialModalView.IsVisible);
        Assert.Equal(Localization.instance.Get("all_complete_message"), ViewModel.UI.TutorialModalView.Text);
    }

    [Fact]
    public void EnoughStarsOpenTheSecondWorld()
    {
        // Twenty levels at a score far above any goal earn the stars; with zero coins the world
        // cannot have been bought.
        Start(MakeSave(0, 5, Enumerable.Range(1, 20).Select(n => ("Level" + n, 100000)).ToArray()));

        Do("wait 5");

        Assert.Equal(1, Service.save.purchasedWorlds);
        Assert.Equal(1, SavedGame(dataDir).purchasedWorlds);
        // Only the first level of the new world opens.
        Assert.True(IsOpen("Level21"));
        Assert.False(IsOpen("Level22"));
    }

    [Fact]
    public void NextAfterTheLastLevelOfAClosedWorldStaysOnTheMap()
    {
        // Nineteen won levels are too few stars to open the second world, and the goal of 400 lets
        // one chain win Level20.
        Start(MakeSave(100, 5, Enumerable.Range(1, 19).Select(n => ("Level" + n, 1000)).ToArray()));
        Service.puzzles["Level20"].Settings.goal = 400;
        Do("click Level20", "do StartLevelView.Play");
        PopThree();
        Do("wait 30", "do WinView.Next", "wait 5");

        Assert.True(ViewModel.UI.MapView.IsVisible);
        Assert.False(ViewModel.UI.StartLevelView.IsVisible);
        Assert.Equal(0, Service.save.purchasedWorlds);
        Assert.False(IsOpen("Level21"));
    }

    [Fact]
    public void OutOfMovesOffersThreeMovesForSeventyCoins()
    {
        // A goal of 100000 with one move makes the only chain use up the moves without winning.
        Play(6, 100000, 1);
        PopThree();
        Assert.True(ViewModel.UI.OutOfMovesView.IsVisible);

        Do("do OutOfMovesView.Add3Moves");
        Assert.False(ViewModel.UI.OutOfMovesView.IsVisible);
        // Thirty coins remain after the seventy-coin price.
        Assert.Equal(30, Service.save.coins);
        Assert.Equal(3, ViewModel.UI.GameboardUIView.Moves);
        PopThree();
        // The score carries over the purchase, so the second chain lifts the total to 900.
        Assert.Equal(900, ViewModel.UI.GameboardUIView.Score);
        Assert.Equal(2, ViewModel.UI.GameboardUIView.Moves);
    }

    [Fact]
    public void OutOfMovesWithTooFewCoinsOpensTheShopAndRetryCostsALife()
    {
        Play(6, 100000, 1);
        // One coin short of the seventy-coin price.
        Service.save.coins = 69;
        PopThree();
        Do("do OutOfMovesView.Add3Moves");

        Assert.Equal(69, Service.save.coins);
        Assert.True(ViewModel.UI.AddCoinsView.IsVisible);

        Do("do AddCoinsView.Close", "do OutOfMovesView.Reset");
        // Three lives remain: one went when the level was started and one more on the retry.
        Assert.Equal(3, Service.save.lifeNumber);
        Assert.Equal(1, ViewModel.UI.GameboardUIView.Moves);
        Assert.False(ViewModel.UI.OutOfMovesView.IsVisible);

        PopThree();
        Do("do OutOfMovesView.GoHome");
        Assert.True(ViewModel.UI.MapView.IsVisible);
        Assert.True(ViewModel.UI.MapView.IsCoinsVisible);
    }

    [Fact]
    public void LivesAreBoughtWithCoinsUpToFive()
    {
        Start(MakeSave(100, 5));
        Do("do MapView.OpenAddLifesView", "do AddLifesView.Add1Life");
        // At five lives the purchase does nothing and no coins are spent.
        Assert.Equal(100, Service.save.coins);

        Service.save.lifeNumber = 3;
        Do("do AddLifesView.Add1Life");
        Assert.Equal(4, Service.save.lifeNumber);
        // One life costs 20 coins: 100 becomes 80.
        Assert.Equal(80, Service.save.coins);
        Assert.Equal(4, ViewModel.UI.MapView.Lifes);
        Assert.Equal(80, ViewModel.UI.MapView.Coins);
        Assert.False(ViewModel.UI.AddLifesView.IsVisible);

        Do("do MapView.OpenAddLifesView", "do AddLifesView.Add5Life");
        Assert.Equal(5, Service.save.lifeNumber);
        // Five lives from four cost all 80 remaining coins and fill up to the cap.
        Assert.Equal(0, Service.save.coins);

        Service.save.lifeNumber = 2;
        Do("do MapView.OpenAddLifesView", "do AddLifesView.Add1Life");
        Assert.Equal(2, Service.save.lifeNumber);
        // With no coins the purchase fails, and the coin shop opens in place of the life dialog.
        Assert.False(ViewModel.UI.AddLifesView.IsVisible);
        Assert.True(ViewModel.UI.AddCoinsView.IsVisible);
    }

    [Fact]
    public void LivesComeBackOneEveryThirtyMinutes()
    {
        var save = MakeSave(0, 1);
        // The "s" format writes the sortable ISO time; here the next life was due 65 minutes ago.
        save.newLifeTime = string.Format("{0:s}", DateTime.Now.AddMinutes(-65));
        Start(save);
        Do("wait 1");

        // Lives arrived 65, 35 and 5 minutes ago, so one life becomes four, and the next is due 25
        // minutes ahead, less the second waited.
        Assert.Equal(4, ViewModel.UI.MapView.Lifes);
        var left = TimeSpan.ParseExact(ViewModel.UI.MapView.TimeLeft, @"mm\:ss", null);
        Assert.InRange(left.TotalMinutes, 24, 25);
    }
}
