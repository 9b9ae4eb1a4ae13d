/*
 * Lives popup. Each button buys a fixed bundle of lives with coins, and opening or closing the
 * popup also shows or hides the coin counter on the map.
 */
using UnityEngine;

namespace Assets.Scripts.NData
{
    public class AddLifesView : ToggleVisibilityView
    {
        public void Add1Life()
        {
            AddLife(20, 1);
        }

        public void Add5Life()
        {
            AddLife(80, 5);
        }

        /// <summary>
        /// Does nothing when lives are already at MAX_LIFES. Otherwise it asks to spend price
        /// coins: the first callback adds the lives and closes the popup. The second callback
        /// closes it and opens the coin shop, passing OpenIt so this popup can reopen once coins
        /// are added.
        /// </summary>
        private void AddLife(int price, int number)
        {
            if (ServiceController.instance.save.lifeNumber >= ServiceController.MAX_LIFES)
            {
                Debug.Log("Already full");
                return;
            }

            ServiceController.instance.TryToSpendCoins(price,
                () =>
                {
                    ServiceController.instance.AddLife(number);
                    CloseIt();
                },
                () =>
                {
                    CloseIt();
                    ViewModel.UI.AddCoinsView.Open(this.OpenIt);
                });
        }

        public override void OpenIt()
        {
            base.OpenIt();
            if (ViewModel.UI.MapView.IsCoinsVisible) return;
            ViewModel.UI.MapView.IsCoinsVisible = true;
        }

        public override void CloseIt()
        {
            base.CloseIt();
            // While the map itself is visible its coin counter stays shown; it is hidden only when
            // the map is hidden too.
            if (ViewModel.UI.MapView.IsVisible) return;
            ViewModel.UI.MapView.IsCoinsVisible = false;
        }
    }
}
