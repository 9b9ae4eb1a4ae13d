using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// Lesson: a super cat in a chain pops its whole row.
    /// </summary>
    public class Tutorial3 : AbstractTutorial
    {
        public override void Init(Array2D<CatController> cats)
        {
            StartLesson(cats, new List<string> { "1:6", "2:6", "3:6" }, "tutorial3_message");
            TutorialUtils.MakeItSuper(cats.Get("2:6"));
        }
    }
}
