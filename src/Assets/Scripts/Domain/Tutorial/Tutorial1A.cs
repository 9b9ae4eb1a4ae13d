/*
 * Starts the diagonal-link lesson by passing the cats at 1:4, 2:5 and 3:6 and the message key to
 * StartLesson.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    /// <summary>
    /// Lesson: a diagonal link.
    /// </summary>
    public class Tutorial1A : AbstractTutorial
    {
        public override void Init(Array2D<CatController> cats)
        {
            StartLesson(cats, new List<string> { "1:4", "2:5", "3:6" }, "tutorial1A_message");
        }
    }
}
