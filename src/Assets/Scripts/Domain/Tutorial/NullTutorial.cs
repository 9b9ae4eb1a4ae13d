/*
 * A tutorial that restricts nothing: every cell is enabled, any chain may pop, supers may emit,
 * and Init and onPop do nothing.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Domain.Tutorial
{
    public class NullTutorial : AbstractTutorial
    {
		public override void Init(Array2D<CatController> cats)
        {
        }

        public override bool IsEnabled(int col, int row)
        {
            return true;
        }

        public override bool CanPop(LinkedList<string> cats)
        {
            return true;
        }

        public override void onPop()
        {
        }

        public override bool CanSuperEmit()
        {
            return true;
        }
    }
}
