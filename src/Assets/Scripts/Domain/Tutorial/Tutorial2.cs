using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// Lesson: a chain of seven makes a super cat.
    /// </summary>
    public class Tutorial2 : AbstractTutorial
    {
        public override void Init(Array2D<CatController> cats)
        {
            StartLesson(cats, new List<string> { "0:6", "1:6", "2:6", "3:6", "4:6", "4:5", "3:5" }, "tutorial2_message");
        }

        public override bool CanSuperEmit()
        {
            return true;
        }
    }
}
