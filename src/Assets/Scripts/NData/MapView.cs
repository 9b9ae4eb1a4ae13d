/*
 * Backs the level map screen with bindable values for lives, two time-left strings, a full-lives
 * flag, stars gained, worlds opened, coins and coin visibility. Open and Close tie the map's
 * visibility to its music: Open plays the map music, asks LevelsController to refresh the level
 * buttons and can start the cloud-clearing animation, while Close pauses the music. The remaining
 * methods only open other views reached through ViewModel.UI.
 */
using Assets.Scripts.Json;
using EZData;
using UnityEngine;

namespace Assets.Scripts.NData
{
    public class MapView : ToggleVisibilityView
    {
        private readonly Property<int> _privateLifesProperty = new Property<int>();
        private readonly Property<string> _privateTimeLeftInProperty = new Property<string>();
        private readonly Property<string> _privateTimeLeftProperty = new Property<string>();

        private readonly Property<bool> _privateIsLivesFullProperty = new Property<bool>();
        private readonly Property<int> _privateStarsGainedProperty = new Property<int>();
        private readonly Property<int> _privateWorldsOpenedProperty = new Property<int>();
        private readonly Property<int> _privateCoinsProperty = new Property<int>();
        private readonly Property<bool> _privateIsCoinsVisibleProperty = new Property<bool>();

        public Property<int> LifesProperty { get { return _privateLifesProperty; } }
        public int Lifes { get { return LifesProperty.GetValue(); } set { LifesProperty.SetValue(value); } }

        public Property<string> TimeLeftInProperty { get { return _privateTimeLeftInProperty; } }
        public string TimeLeftIn { get { return TimeLeftInProperty.GetValue(); } set { TimeLeftInProperty.SetValue(value); } }

        public Property<string> TimeLeftProperty { get { return _privateTimeLeftProperty; } }
        public string TimeLeft { get { return TimeLeftProperty.GetValue(); } set { TimeLeftProperty.SetValue(value); } }

        public Property<bool> IsLivesFullProperty { get { return _privateIsLivesFullProperty; } }
        public bool IsLivesFull { get { return IsLivesFullProperty.GetValue(); } set { IsLivesFullProperty.SetValue(value); } }

        public Property<int> StarsGainedProperty { get { return _privateStarsGainedProperty; } }
        public int StarsGained { get { return StarsGainedProperty.GetValue(); } set { StarsGainedProperty.SetValue(value); } }

        public Property<int> WorldsOpenedProperty { get { return _privateWorldsOpenedProperty; } }
        public int WorldsOpened { get { return WorldsOpenedProperty.GetValue(); } set { WorldsOpenedProperty.SetValue(value); } }

        public Property<int> CoinsProperty { get { return _privateCoinsProperty; } }
        public int Coins { get { return CoinsProperty.GetValue(); } set { CoinsProperty.SetValue(value); } }

        public Property<bool> IsCoinsVisibleProperty { get { return _privateIsCoinsVisibleProperty; } }
        public bool IsCoinsVisible { get { return IsCoinsVisibleProperty.GetValue(); } set { IsCoinsVisibleProperty.SetValue(value); } }

        /// <summary>
        /// Pauses the map music before hiding the view; the music is paused, not stopped.
        /// </summary>
        public void Close()
        {
            SoundManager.instance.mapMusicSrc.Pause();
            CloseIt();
        }

        /// <summary>
        /// isWithClouds turns on the clouds and plays the CloudsGoAway2 clip on the shared cloud
        /// object; nextLevelAnim is passed straight to LevelsController.UpdateLevelButtons. Coins,
        /// music and buttons are all set before OpenIt, so the view becomes visible with them
        /// already updated.
        /// </summary>
        public void Open(bool isWithClouds = false, bool nextLevelAnim = false)
        {
            IsCoinsVisible = true;
            SoundManager.instance.mapMusicSrc.Play();
            LevelsController.instance.UpdateLevelButtons(nextLevelAnim);
            if (isWithClouds)
            {
                // The clouds flag belongs to StartLevelView rather than to this view, and it is
                // switched on before the clip starts.
                ViewModel.UI.StartLevelView.IsCloudsVisible = true;
                CloudViewController.instance.gameObject.GetComponent<Animation>().Play("CloudsGoAway2");
            }
            OpenIt();
        }

        /// <summary>
        /// OpenAddCoins and OpenSettings call those views' own Open methods, whereas
        /// OpenAddLifesView calls the base OpenIt, which only sets IsVisible.
        /// </summary>
        public void OpenAddCoins()
        {
            ViewModel.UI.AddCoinsView.Open();
        }

        public void OpenAddLifesView()
        {
            ViewModel.UI.AddLifesView.OpenIt();
        }


        public void OpenSettings()
        {
            ViewModel.UI.SettingsView.Open();
        }
    }
}
