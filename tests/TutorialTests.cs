/*
 * Each fact plays a level that holds a lesson: the lesson disables every cat off its chain,
 * PointerController lists the chain's cells, and linking just those cells ends the lesson and
 * frees the board. The theory runs this for each level with a lesson after Level1 and checks the
 * message, the goal counter and the moves left.
 */
using Assets.Scripts.Domain;
using Xunit;

public class TutorialTests : GameTest
{
    [Fact]
    public void OnLevel1OnlyTheGuidedChainPopsAndThenTheBoardIsFree()
    {
        Start();
        Do("click Level1", "do StartLevelView.Play");
        Assert.True(ViewModel.UI.TutorialView.IsVisible);
        // 35 cells less the three guided ones leave 32 disabled.
        Assert.Equal(32, Count(c => c.IsDisabled));
        Assert.Equal(new[] { "1:6", "2:6", "3:6" }, PointerController.instance.points);

        // Chains other than the guided one score nothing while the lesson is on.
        Do("link 0:5 1:5 2:5", "link 0:6 1:6 2:6");
        Assert.Equal(0, ViewModel.UI.GameboardUIView.Score);

        Do("link 1:6 2:6 3:6");
        Assert.Equal(450, ViewModel.UI.GameboardUIView.Score);
        Assert.Equal(0, Count(c => c.IsDisabled));
        Assert.False(ViewModel.UI.TutorialView.IsVisible);

        // With the board free, PopThree's chain adds another 450.
        PopThree();
        Assert.Equal(900, ViewModel.UI.GameboardUIView.Score);
    }

    [Theory]
    [InlineData(2, "tutorial1A", "tutorial1A_message")]
    [InlineData(3, "tutorial2", "tutorial2_message")]
    [InlineData(4, "tutorial3", "tutorial3_message")]
    [InlineData(5, "tutorial4", "tutorial4_message")]
    [InlineData(7, "tutorial5", "tutorial5_message")]
    [InlineData(9, "tutorial6", "tutorial6_message")]
    [InlineData(11, "TutorialTreasure", "tutorialTreasure_message")]
    public void EachLessonShowsItsMessageAndEndsWithItsChain(int level, string tutorial, string message)
    {
        Play(level);
        Assert.Equal(tutorial, Service.puzzles["Level" + level].Settings.tutorial);
        Assert.Equal(Localization.instance.Get(message), ViewModel.UI.TutorialView.Text);
        var type = Service.puzzles["Level" + level].Settings.type;
        var before = ViewModel.UI.GameboardUIView.GoalText;

        // The pointer's cells are linked in order; wait 2 lets the lesson close.
        Do("link " + string.Join(" ", PointerController.instance.points), "wait 2");

        Assert.False(ViewModel.UI.TutorialView.IsVisible);
        Assert.Equal(0, Count(c => c.IsDisabled));
        Assert.True(ViewModel.UI.GameboardUIView.Score >= 450);
        // On levels with goals other than score, the lesson chain must change the goal counter.
        if (type != PuzzleType.GetScore) Assert.NotEqual(before, ViewModel.UI.GameboardUIView.GoalText);
        // After tutorial2's chain a super is on the board; after tutorial3's chain none is left.
        if (tutorial == "tutorial2") Assert.Equal(1, Count(c => c.IsSuper()));
        if (tutorial == "tutorial3") Assert.Equal(0, Count(c => c.IsSuper()));
        // The lesson alone does not end the level, whose leftover moves would turn into supers.
        Assert.Equal(Service.puzzles["Level" + level].Settings.moves - 1, ViewModel.UI.GameboardUIView.Moves);
    }
}
