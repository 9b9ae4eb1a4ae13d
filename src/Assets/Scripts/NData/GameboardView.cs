/*
 * Starts or ends a play session: Start asks GameboardController to load the named level, shows the
 * board and plays background music, while Close stops the music, hides the board and shows the
 * map's coins again.
 */
using EZData;

namespace Assets.Scripts.NData
{
    public class GameboardView:ToggleVisibilityView
    {

        public void Start(string levelName)
        {
            GameboardController.instance.StartGame(levelName);
            OpenIt();
            SoundManager.instance.bgMusicSrc.Play();
        }

        public void Close()
        {
            SoundManager.instance.bgMusicSrc.Stop();
            CloseIt();
            ViewModel.UI.MapView.IsCoinsVisible = true;
        }
    }
}
