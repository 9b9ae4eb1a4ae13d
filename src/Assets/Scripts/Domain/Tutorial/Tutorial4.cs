using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// Lesson: a pop next to clews removes them.
    /// </summary>
    public class Tutorial4 : AbstractTutorial
    {
        public override void Init(Array2D<CatController> cats)
        {
            StartLesson(cats, new List<string> { "1:6", "2:6", "3:6" }, "tutorial4_message");
        }
    }
}
