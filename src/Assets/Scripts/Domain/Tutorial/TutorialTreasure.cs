using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// Lesson: treasure that reaches the bottom is collected.
    /// </summary>
    public class TutorialTreasure : AbstractTutorial
    {
        public override void Init(Array2D<CatController> cats)
        {
            StartLesson(cats, new List<string> { "1:6", "2:6", "3:6" }, "tutorialTreasure_message");
        }
    }
}
