using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    public abstract class AbstractTutorial
    {
        public abstract void Init(Array2D<CatController> cats);
        public abstract bool IsEnabled(int col, int row);
        public abstract bool CanPop(LinkedList<string> cats);
        public abstract void onPop();
        public abstract bool CanSuperEmit();

		/// <summary>
		/// Steps run strictly in order; only the head step can fire.
		/// </summary>
		protected readonly Queue<TutorialAction> tutorials = new Queue<TutorialAction>();

		public void onTutorialEvent(TutorialEvent tutorialEvent)
		{
			// Events not matching the head step are dropped, not kept for later.
			if (tutorials.Count == 0) return;
			if (tutorials.Peek().tutorialEvent == tutorialEvent)
			{
				tutorials.Dequeue().action();
			}
		}
    }
}
