using UnityEngine;

namespace Assets.Scripts.Gui
{
    /// <summary>
    /// Dr Walrus's hint: once in a level with a move limit, when only a few moves are left.
    /// </summary>
    public class DrWalrusController : MonoBehaviour
    {
        public const int MOVES_LEFT_FOR_HINT = 3;

        private static DrWalrusController mInstance;

        public static DrWalrusController instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = FindObjectOfType(typeof(DrWalrusController)) as DrWalrusController;
                    if (mInstance == null)
                    {
                        var obj = new GameObject("_" + typeof(DrWalrusController));
                        mInstance = obj.AddComponent<DrWalrusController>();
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// movesUsed counts up by one a pop, so the moves left reach the hint's count once a play.
        /// </summary>
        public static bool canIShow(string levelName, int movesUsed)
        {
            var moves = ServiceController.instance.puzzles[levelName].Settings.moves;
            return moves > MOVES_LEFT_FOR_HINT && moves - movesUsed == MOVES_LEFT_FOR_HINT;
        }

        public void show()
        {
            Assets.Scripts.Domain.Tutorial.TutorialUtils.ShowModalMessage(Localization.instance.Get("dr_walrus_hint"), "DrWalrus");
        }
    }
}
