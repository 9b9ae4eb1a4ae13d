/*
 * Prepares and shows the pre-level panel, then launches the level. Open records the level name and
 * number, reads the puzzle and saved stats from ServiceController, fills in the stars, your-best
 * text, objective text, level label and type sprite, shows the panel, and 0.2 s later opens the
 * social bar, which may overwrite YourBestText with a friend's score. Play closes the map and this
 * panel, starts the board, shows the clouds with the level label, and schedules the social bar to
 * close after 2 s.
 */
using System;
using Assets.Scripts.Domain;
using Assets.Scripts.Json;
using EZData;

namespace Assets.Scripts.NData
{
    public class StartLevelView : ToggleVisibilityView
    {
        private readonly Property<string> _privateLevelNumberProperty = new Property<string>();
        private readonly Property<bool> _privateIsCloudsVisibleProperty = new Property<bool>();
        private readonly Property<string> _privateObjectiveTextProperty = new Property<string>();
        private readonly Property<string> _privateYourBestTextProperty = new Property<string>();
        private readonly Property<bool> _privateIsYourBestVisibleProperty = new Property<bool>();
        private readonly Property<string> _privateLevelTypeSpriteProperty = new Property<string>();

        /// <summary>
        /// Plain auto-properties set by Open; Play reads levelName and OutOfMovesView reads
        /// levelNumber, so both rely on Open having run first.
        /// </summary>
        public string levelName { get; set; }
        public int levelNumber { get; set; }

        /// <summary>
        /// StarsView is created here so it exists before any binding or SetStar call reaches it.
        /// </summary>
        public StartLevelView()
        {
            StarsView = new StarsView();
        }

        public StarsView StarsView { get; set; }

        public Property<string> LevelNumberProperty { get { return _privateLevelNumberProperty; } }
        public string LevelNumber { get { return LevelNumberProperty.GetValue(); } set { LevelNumberProperty.SetValue(value); } }

        public Property<bool> IsCloudsVisibleProperty { get { return _privateIsCloudsVisibleProperty; } }
        public bool IsCloudsVisible { get { return IsCloudsVisibleProperty.GetValue(); } set { IsCloudsVisibleProperty.SetValue(value); } }

        public Property<string> ObjectiveTextProperty { get { return _privateObjectiveTextProperty; } }
        public string ObjectiveText { get { return ObjectiveTextProperty.GetValue(); } set { ObjectiveTextProperty.SetValue(value); } }

        public Property<string> YourBestTextProperty { get { return _privateYourBestTextProperty; } }
        public string YourBestText { get { return YourBestTextProperty.GetValue(); } set { YourBestTextProperty.SetValue(value); } }

        public Property<bool> IsYourBestVisibleProperty { get { return _privateIsYourBestVisibleProperty; } }
        public bool IsYourBestVisible { get { return IsYourBestVisibleProperty.GetValue(); } set { IsYourBestVisibleProperty.SetValue(value); } }

        public Property<string> LevelTypeSpriteProperty { get { return _privateLevelTypeSpriteProperty; } }
        public string LevelTypeSprite { get { return LevelTypeSpriteProperty.GetValue(); } set { LevelTypeSpriteProperty.SetValue(value); } }


        public void Open(string lvlName)
        {
            levelNumber = ServiceController.GetLevelNumber(lvlName);
            levelName = lvlName;
            PuzzleJson puzzle = ServiceController.instance.puzzles[levelName];
            LevelStats levelStats = null;
            var levels = ServiceController.instance.save.levels;
            // The save's level map may be null or may lack this level; in either case levelStats
            // stays null and the your-best line is hidden.
            if (levels != null && levels.ContainsKey(levelName))
            {
                levelStats = levels[levelName];
            }
            StarsView.SetStar(ServiceController.instance.GetStars(levelName));
            IsYourBestVisible = !ReferenceEquals(levelStats, null);
            if (!ReferenceEquals(levelStats, null))
            {
                YourBestText = String.Format(Localization.instance.Get("beat_your_best"), levelStats.highScore);
            }
            // The objective pattern takes the goal as {0}; the moves line is appended only when
            // moves is above zero, so a puzzle with 0 moves shows just the objective.
            ObjectiveText = String.Format(GetObjectiveString(puzzle.Settings.type), puzzle.Settings.goal);
            if (puzzle.Settings.moves > 0)
            {
               ObjectiveText += "\n" + String.Format(Localization.instance.Get("you_hame_moves_message"), puzzle.Settings.moves); 
            }
            LevelNumber = String.Format(Localization.instance.Get("level_number"), ServiceController.GetDisplayLevelName(levelName));
            LevelTypeSprite = LevelsController.GetLevelTypeSprite(levelName);
            OpenIt();
            // lvlName is captured in the delayed call, so the bar opens for this level after the
            // panel is already visible.
            ServiceController.instance.runAfterDelay(() => ViewModel.UI.SocialBarView.Open(lvlName), 0.2f);

        }

        /// <summary>
        /// Maps each puzzle type to its localized objective pattern; any other value throws
        /// ArgumentOutOfRangeException, which ends Open before the panel is shown.
        /// </summary>
        private static string GetObjectiveString(PuzzleType type)
        {
            switch (type)
            {
                case PuzzleType.GetScore:
                    return Localization.instance.Get("get_score_message");

                case PuzzleType.RemoveBoxes:
                    return Localization.instance.Get("remove_boxes_message");

                case PuzzleType.RemoveObstacles:
                    return Localization.instance.Get("remove_obstacles_message");

                case PuzzleType.RemoveDirt:
                    return Localization.instance.Get("remove_dirt_message");
                case PuzzleType.PutDownTreasure:
                    return Localization.instance.Get("collect_treasure_message");
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }


        /// <summary>
        /// Closing the panel also closes the social bar that Open scheduled.
        /// </summary>
        public void Close()
        {
            CloseIt();
            ViewModel.UI.SocialBarView.Close();
        }

        /// <summary>
        /// The map and this panel close and the coins are hidden before GameboardView.Start opens
        /// the board.
        /// </summary>
        public void Play()
        {
            ViewModel.UI.MapView.Close();
            ViewModel.UI.StartLevelView.Close();
            ViewModel.UI.MapView.IsCoinsVisible = false;
            ViewModel.UI.GameboardView.Start(levelName);
            IsCloudsVisible = true;
            // The cloud object's label gets the same formatted text as LevelNumber, and onFinished
            // is replaced with an empty delegate so no callback set earlier stays attached.
            UILabel numberLabel = CloudViewController.instance.gameObject.GetComponentInChildren<UILabel>();
            numberLabel.text = String.Format(Localization.instance.Get("level_number"), ServiceController.GetDisplayLevelName(levelName));
            var cloudsAnimation = CloudViewController.instance.GetComponent<UnityEngine.Animation>();
            CloudViewController.instance.Invoke("PlayCloudsSound", 0.7f);
            CloudViewController.instance.onFinished = delegate { };

            GoogleAnalytics.instance.LogScreen("Level_" + levelNumber + "_Start");

            cloudsAnimation.Play("CloudsGoAway");
            // The social bar opened by Open stays up for 2 s after the clouds start, then closes.
            ServiceController.instance.runAfterDelay(() => ViewModel.UI.SocialBarView.Close(), 2f);
        }


    }
}
