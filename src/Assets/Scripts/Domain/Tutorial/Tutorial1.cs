using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// Lesson: linking three cats of one colour.
    /// </summary>
    public class Tutorial1 : AbstractTutorial
    {
        public override void Init(Array2D<CatController> cats)
        {
            StartLesson(cats, new List<string> { "1:6", "2:6", "3:6" }, "tutorial1_message");
        }
    }
}
