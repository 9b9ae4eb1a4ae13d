/*
 * Runs the out-of-moves offer shown during play: Open plays a sound, shows coins and logs a screen
 * event, after which the player can buy three more moves for 70 coins, restart for one life, or
 * return to the map.
 */
using EZData;
using UnityEngine;

namespace Assets.Scripts.NData
{
    public class OutOfMovesView : ToggleVisibilityView
    {

        public void Open()
        {
            SoundManager.instance.PlaySound("out_of_moves", 0.6f);
            ViewModel.UI.MapView.IsCoinsVisible = true;
            OpenIt();
            GoogleAnalytics.instance.LogScreen("Level_" + ViewModel.UI.StartLevelView.levelNumber + "_OutOfMoves");
        }

        public void Close()
        {
            OutOfMovesViewController.instance.GetComponent<UIPanel>().alpha = 0.01f;
            ViewModel.UI.MapView.IsCoinsVisible = false;
            CloseIt();
        }

        /// <summary>
        /// On a successful spend the offer closes before the moves are added; if coins are short,
        /// the add-coins view opens and this offer stays visible.
        /// </summary>
        public void Add3Moves()
        {
            ServiceController.instance.TryToSpendCoins(70, delegate
            {
                Close();
                GameboardController.instance.AddMoves(3);
                GoogleAnalytics.instance.LogScreen("add_3moves_" + ServiceController.GetDisplayLevelName(GameboardController.instance.levelName));
            }, delegate
            {
                ViewModel.UI.AddCoinsView.Open();
            });
        }

        /// <summary>
        /// Board resources are released and the offer closes before the map opens and the board
        /// closes, so the map's coins stay visible.
        /// </summary>
        public void GoHome()
        {
            GameboardController.instance.ReleaseResources();
            Close();
            ViewModel.UI.MapView.Open();
            ViewModel.UI.GameboardView.Close();
        }

        public void Reset()
        {
            // With a life available the board is reset and the offer closed; otherwise the player
            // is sent to the map and the add-lives view opens on top.
            ServiceController.instance.CheckLifes(1, delegate
            {
                GameboardController.instance.Reset();
                Close();

            }, delegate
            {
                GoHome();
                ViewModel.UI.AddLifesView.OpenIt();
            });
        }
    }
}
