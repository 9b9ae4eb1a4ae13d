/*
 * Each fact starts a level through Play, with the earlier levels passed, overwrites the board with
 * Paint, then drives chains as link commands of column:row pairs and reads score, moves, goal
 * counters and dialogs from the views. The board is 5 columns by 7 rows, row 0 at the top. Stripes
 * shifts each row by one colour, so every diagonal rising to the right holds a single colour and
 * only painted rows make horizontal chains.
 */
using System.Linq;
using Assets.Scripts.Domain;
using Xunit;

public class PlayTests : GameTest
{
    [Fact]
    public void AChainOfThreePopsScoresCostsAMoveAndTheBoardRefills()
    {
        // Play writes a save with five lives, so the 4 checked below shows that starting a level
        // takes one.
        Play(6);
        var hud = ViewModel.UI.GameboardUIView;
        var moves = hud.Moves;
        Assert.Equal(4, Service.save.lifeNumber);
        // Row 5 starts with two greens for the second link, and row 6 with three yellows.
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], "G G B P R", "Y Y Y G B");

        Do("link 0:6 1:6 2:6");

        // Popped cells are refilled, so all 35 cells hold a cat again.
        Assert.Equal(450, hud.Score);
        Assert.Equal(moves - 1, hud.Moves);
        Assert.Equal(35, Count(c => true));

        // A link of two greens pops nothing: score and moves stay as they were.
        Do("link 0:5 1:5");

        Assert.Equal(450, hud.Score);
        Assert.Equal(moves - 1, hud.Moves);
    }

    [Fact]
    public void DiagonalLinksCountAndBacktrackingDropsTheTail()
    {
        Play(6);
        Paint(Stripes);

        // Stripes makes 0:4, 1:3, 2:2 and 3:1 four reds; stepping back to 2:2 drops 3:1, leaving a
        // chain of three that scores 450.
        Do("link 0:4 1:3 2:2 3:1 2:2");

        Assert.Equal(450, ViewModel.UI.GameboardUIView.Score);
    }

    [Fact]
    public void AChainOfSevenMakesASuperThatPopsItsLine()
    {
        // The high goal keeps the first chain from winning the level before the second board is
        // painted.
        Play(6, 100000);
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], "R R R R R", "B G B R R");

        // Five reds along row 5, then the reds at 4:6 and 3:6, make a chain of seven.
        Do("link 0:5 1:5 2:5 3:5 4:5 4:6 3:6");
        Assert.Equal(1, Count(c => c.IsSuper()));

        // Rh at 1:6 is a horizontal super in the middle of a three-red chain on row 6.
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], Stripes[5], "R Rh R G B");
        var score = ViewModel.UI.GameboardUIView.Score;
        Do("link 0:6 1:6 2:6");

        Assert.Equal(0, Count(c => c.IsSuper()));
        // The chain scores 150 + 750 + 150; the super's row adds 50 a cat and 500 for the super.
        Assert.Equal(1050 + 50 * 4 + 500, ViewModel.UI.GameboardUIView.Score - score);
    }

    [Fact]
    public void AClewNextToAPopGoes()
    {
        Play(8);
        // The clew at 1:5 sits just above the middle of the yellow chain.
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], "G O B P R", "Y Y Y G B");
        var clews = Count(c => c.CatBlockType == CatBlockType.Obstacle);

        Do("link 0:6 1:6 2:6");

        Assert.Equal(clews - 1, Count(c => c.CatBlockType == CatBlockType.Obstacle));
        Assert.StartsWith("1/", ViewModel.UI.GameboardUIView.GoalText);

        // A press on a clew starts no chain, so a drag from it next to the last chain links nothing.
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], "O P R G B", Stripes[5], Stripes[6]);
        var score = ViewModel.UI.GameboardUIView.Score;
        Do("link 0:4 3:6");
        Assert.Equal(score, ViewModel.UI.GameboardUIView.Score);
    }

    [Fact]
    public void SlimeUnderAPopIsCleanedAndBoxesAndTreasureAreCounted()
    {
        Play(12);
        // On Level12 both slimed yellows are cleaned, so the goal counter shows 2.
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], Stripes[5], "Y~ Y~ Y G B");
        Do("link 0:6 1:6 2:6");
        Assert.StartsWith("2/", ViewModel.UI.GameboardUIView.GoalText);
        // Each Play writes a new save and loads the scene again, so the next level's counter
        // starts over.
        Do("do PauseView.GoHome");

        Play(13);
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], Stripes[5], "Yb Yb Y G B");
        Do("link 0:6 1:6 2:6");
        Assert.StartsWith("2/", ViewModel.UI.GameboardUIView.GoalText);
        Do("do PauseView.GoHome");

        Play(14);
        // The treasure at 2:5 sits just above the chain's last cell and counts one.
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], "G B T R G", "Y Y Y G B");
        Do("link 0:6 1:6 2:6");
        Assert.StartsWith("1/", ViewModel.UI.GameboardUIView.GoalText);
    }

    [Fact]
    public void PauseStopsTouchesAndResumesRetriesOrGoesHome()
    {
        Play(6);
        Paint(Stripes[0], Stripes[1], Stripes[2], Stripes[3], Stripes[4], Stripes[5], "Y Y Y G B");

        // While paused, the link reaches no cat, so the score stays 0.
        Do("do GameboardUIView.Pause", "link 0:6 1:6 2:6");
        Assert.True(ViewModel.UI.PauseView.IsVisible);
        Assert.Equal(0, ViewModel.UI.GameboardUIView.Score);

        Do("do PauseView.Resume", "link 0:6 1:6 2:6");
        Assert.False(ViewModel.UI.PauseView.IsVisible);
        Assert.Equal(450, ViewModel.UI.GameboardUIView.Score);

        // Reset plays the level again: another life goes (5, then 4 at the first start, now 3) and
        // the moves are full again.
        Do("do GameboardUIView.Pause", "do PauseView.Reset");
        Assert.Equal(3, Service.save.lifeNumber);
        Assert.Equal(Service.puzzles["Level6"].Settings.moves, ViewModel.UI.GameboardUIView.Moves);
        Assert.False(ViewModel.UI.PauseView.IsVisible);

        Do("do GameboardUIView.Pause", "do PauseView.GoHome");
        Assert.True(ViewModel.UI.MapView.IsVisible);
        Assert.False(ViewModel.UI.GameboardView.IsVisible);
    }

    [Fact]
    public void DrWalrusHintsOnceWhenFewMovesAreLeft()
    {
        // Five moves and an unreachable goal: after the first pop 4 moves are left and no hint
        // shows; after the second, 3 are left and Dr Walrus appears.
        Play(6, 100000, 5);
        PopThree();
        Assert.False(ViewModel.UI.TutorialModalView.IsVisible);

        PopThree();
        Assert.True(ViewModel.UI.TutorialModalView.IsVisible);
        Assert.Equal("DrWalrus", ViewModel.UI.TutorialModalView.HostSpriteName);
        Assert.Equal(Localization.instance.Get("dr_walrus_hint"), ViewModel.UI.TutorialModalView.Text);

        // The hint closes with its board; the new play hints again.
        Do("do GameboardUIView.Pause", "do PauseView.Reset");
        Assert.False(ViewModel.UI.TutorialModalView.IsVisible);
        PopThree();
        PopThree();
        Assert.True(ViewModel.UI.TutorialModalView.IsVisible);

        // A tap closes the hint, and a later pop in the same play brings no new one.
        Do("tap");
        PopThree();
        Assert.False(ViewModel.UI.TutorialModalView.IsVisible);
    }

    [Fact]
    public void SoundsAndMusicPlayAtTheSetVolumes()
    {
        Start();
        // A sound volume of 0.5 scales the 0.5 passed to PlaySound below, giving the 0.25 checked
        // on the one-shot.
        Do("do MapView.OpenSettings", "set SettingsView.SoundVolume 0.5", "set SettingsView.MusicVolume 0.3", "do SettingsView.Close");
        var sound = SoundManager.instance;
        Assert.True(sound.mapMusicSrc.isPlaying);
        Assert.Equal(0.3f, sound.mapMusicSrc.volume);

        Do("click Level1", "do StartLevelView.Play");
        Assert.True(sound.bgMusicSrc.isPlaying);
        Assert.False(sound.mapMusicSrc.isPlaying);
        Assert.Equal(0.3f, sound.bgMusicSrc.volume);
        sound.PlaySound("cat_aim", 0.5f, 1.2f);
        Assert.Equal("cat_aim", sound.soundSrc.lastOneShot.name);
        Assert.Equal(0.25f, sound.soundSrc.lastOneShotVolume);
        Assert.Equal(1.2f, sound.soundSrc.pitch);
    }
}
