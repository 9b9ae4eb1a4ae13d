using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// Lesson: cats in boxes come out when they pop.
    /// </summary>
    public class Tutorial6 : AbstractTutorial
    {
        public override void Init(Array2D<CatController> cats)
        {
            StartLesson(cats, new List<string> { "1:6", "2:6", "3:6" }, "tutorial6_message");
        }
    }
}
