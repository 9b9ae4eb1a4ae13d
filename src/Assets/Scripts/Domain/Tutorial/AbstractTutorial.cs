using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Domain.Tutorial
{
    public abstract class AbstractTutorial
    {
        public abstract void Init(Array2D<CatController> cats);

        public virtual bool IsEnabled(int col, int row)
        {
            return isDone || chain.Contains(col + ":" + row);
        }

        public virtual bool CanPop(LinkedList<string> cats)
        {
            return isDone || cats.Count == chain.Count && chain.All(cats.Contains);
        }

        /// <summary>
        /// The pointer showed a chain that a pop has just changed.
        /// </summary>
        public virtual void onPop()
        {
            PointerController.instance.Stop();
        }

        public virtual bool CanSuperEmit()
        {
            return isDone;
        }

		private readonly List<string> chain = new List<string>();
		private bool isDone;

		/// <summary>
		/// A lesson: only the chain's cats are active and green, the message shows and the pointer
		/// draws the chain; only that chain pops, and after its pop the board is free.
		/// </summary>
		protected void StartLesson(Array2D<CatController> cats, List<string> lessonChain, string messageId)
		{
			chain.AddRange(lessonChain);
			TutorialUtils.Run(cats, lessonChain, messageId, true);
			steps.Enqueue(new TutorialAction(TutorialEvent.Pop, () =>
			{
				isDone = true;
				TutorialUtils.EnableAll(cats);
			}));
		}

		/// <summary>
		/// Steps run strictly in order; only the head step can fire.
		/// </summary>
		protected readonly Queue<TutorialAction> steps = new Queue<TutorialAction>();

		public void onTutorialEvent(TutorialEvent tutorialEvent)
		{
			// Events not matching the head step are dropped, not kept for later.
			if (steps.Count == 0) return;
			if (steps.Peek().tutorialEvent == tutorialEvent)
			{
				steps.Dequeue().action();
			}
		}
    }
}
