/*
 * Drives the pause menu: GoHome releases board resources, opens the map and closes the board,
 * Reset checks for one life the same way as the out-of-moves offer, and Resume tells the board to
 * continue.
 */
using EZData;
using UnityEngine;

namespace Assets.Scripts.NData
{
    public class PauseView : ToggleVisibilityView
    {

        public void Open()
        {
            OpenIt();
        }

        public void GoHome()
        {
            GameboardController.instance.ReleaseResources();
            ViewModel.UI.MapView.Open();
            ViewModel.UI.GameboardView.Close();
            CloseIt();
        }

        public void Reset()
        {
            ServiceController.instance.CheckLifes(1, delegate
            {
                GameboardController.instance.Reset();
                CloseIt();

            }, delegate
            {
                GoHome();
                ViewModel.UI.AddLifesView.OpenIt();
            });
        }

        /// <summary>
        /// Resume leaves IsVisible as it is and calls SaveSettings every time it runs.
        /// </summary>
        public void Resume()
        {
            GameboardController.instance.OnResume();
            ServiceController.instance.SaveSettings();
        }
    }
}
