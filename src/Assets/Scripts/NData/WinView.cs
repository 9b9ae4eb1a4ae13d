/*
 * Shows the level-complete screen and feeds it data through EZData Property fields, each paired
 * with a typed wrapper property that reads and writes its value. Open books the win, adds a life
 * and plays two sounds. Unless the editor's run-on-start mode is active, it then fills in the
 * level label, the highscore flag, whether the next level is open and the best-score text. It
 * zeroes the bound score and star values, shows the view, and opens the social bar one second
 * later. Close, GoHome, Reset and Next hand control to the map, the gameboard or other views, and
 * each of them closes this one.
 */
using UnityEngine;
using EZData;
using System;
using System.Collections.Generic;
using Assets.Scripts.Json;
using Assets.Scripts.Domain;

namespace Assets.Scripts.NData
{
	public class WinView : ToggleVisibilityView
	{
		/// <summary>
		/// Readonly backing Property objects, so anything bound to them keeps the same instance for
		/// the life of the view; the public wrappers go through GetValue/SetValue.
		/// </summary>
		private readonly Property<string> _privateLevelNumberProperty = new Property<string>();
		private readonly Property<int> _privateScoreProperty = new Property<int>();
		private readonly Property<float> _privateStar1ValueProperty = new Property<float>();
		private readonly Property<float> _privateStar2ValueProperty = new Property<float>();
		private readonly Property<float> _privateStar3ValueProperty = new Property<float>();
		private readonly Property<bool> _privateIsNewHighscoreProperty = new Property<bool>();
		private readonly Property<bool> _privateIsNextLevelOpenProperty = new Property<bool>();

		/// <summary>
		/// These are plain auto-properties, not bound values; Open and Next use levelName and
		/// levelNumber to work out the next level.
		/// </summary>
		public string levelName { get; set; }
		public int levelNumber { get; set; }
		public StarsView StarsView { get; set; }
		public int scores { get; set; }
		public PuzzleJson puzzle { get; set; }
		public Animation[] StarAnimations { get; set; }

		public WinView()
		{
			StarsView = new StarsView();
		}

		public Property<string> LevelNumberProperty{
			get{return _privateLevelNumberProperty;}
		}

		public string LevelNumber{
			get{return LevelNumberProperty.GetValue();}
			set{LevelNumberProperty.SetValue(value);}
		}

		public Property<int> ScoreProperty{
			get{return _privateScoreProperty;}
		}

		public int Score{
			get{return ScoreProperty.GetValue();}
			set{ScoreProperty.SetValue(value);}
		}

		public Property<float> Star1ValueProperty{
			get{return _privateStar1ValueProperty;}
		}

		public float Star1Value{
			get{return Star1ValueProperty.GetValue();}
			set{Star1ValueProperty.SetValue(value);}
		}

		public Property<float> Star2ValueProperty{
			get{return _privateStar2ValueProperty;}
		}

		public float Star2Value{
			get{return Star2ValueProperty.GetValue();}
			set{Star2ValueProperty.SetValue(value);}
		}

		public Property<float> Star3ValueProperty{
			get{return _privateStar3ValueProperty;}
		}

		public float Star3Value{
			get{return Star3ValueProperty.GetValue();}
			set{Star3ValueProperty.SetValue(value);}
		}

		public Property<bool> IsNewHighscoreProperty{
			get{return _privateIsNewHighscoreProperty;}
		}

		public bool IsNewHighscore{
			get{return IsNewHighscoreProperty.GetValue();}
			set{IsNewHighscoreProperty.SetValue(value);}
		}

		public Property<bool> IsNextLevelOpenProperty{
			get{return _privateIsNextLevelOpenProperty;}
		}

		public bool IsNextLevelOpen{
			get{return IsNextLevelOpenProperty.GetValue();}
			set{IsNextLevelOpenProperty.SetValue(value);}
		}

		public void Open(string plevelName, int score, bool isNewHighscore)
		{
			// A second call while the screen is already up does nothing, so the win and the extra
			// life are only booked once per showing.
			if (IsVisible) return;

			levelName = plevelName;

			ServiceController.instance.AddWin();
			ServiceController.instance.AddLife(1);
			SoundManager.instance.PlaySound("win_screen",0.6f,1f);
			SoundManager.instance.PlaySound("level_complete",0.6f,1f);

			// In run-on-start mode only the log line runs; no view data is set and the screen is
			// not opened.
			if(EditorController.instance.isRunOnStart){
				Debug.Log("Win");
			}else{
				IsNewHighscore = isNewHighscore;
				levelNumber = ServiceController.GetLevelNumber(plevelName);
				// Only a positive level number counts as having a next level. For example,
				// levelNumber 5 checks GetLevelName(6), and the next level is open only if the
				// save's levels dictionary has that name.
				var nextLevelExists = levelNumber > 0;
				var nextLevelName = ServiceController.GetLevelName(levelNumber+1);
				IsNextLevelOpen = nextLevelExists && ServiceController.instance.save.levels.ContainsKey(nextLevelName);

				puzzle = ServiceController.instance.puzzles[plevelName];

				// LS stays null when the save has no levels dictionary or no entry for this level,
				// and the best-score text is then left unchanged.
				LevelStats LS = null;
				Dictionary<string, LevelStats> levels = ServiceController.instance.save.levels;
				if(levels!=null){
					if(levels.ContainsKey(plevelName)){
						LS = levels[plevelName];
					}
				}
				if(LS != null)
					ViewModel.UI.StartLevelView.YourBestText = string.Format(Localization.instance.Get("your_best"), LS.highScore);
				
				// The final score is kept in scores while the bound Score and the three star
				// values are set to 0 before WinViewController.SetScore runs.
				this.scores = score;
				this.Score  = 0;
				Star1Value = 0;
				Star2Value = 0;
				Star3Value = 0;
				WinViewController.instance.SetScore();
				StarsView.SetStar(ServiceController.instance.GetStars(plevelName));
				LevelNumber = string.Format(Localization.instance.Get("level_number"),
				                            ServiceController.GetDisplayLevelName(plevelName));
				ViewModel.UI.StartLevelView.IsYourBestVisible = true;

				// Opened only after every bound value above has been set.
				OpenIt();
				GoogleAnalytics.instance.LogScreen("Level_"+ServiceController.GetDisplayLevelName(plevelName) + "_Win");
				// The delayed lambda reads the levelName field when it runs one second later, not
				// the plevelName argument.
				ServiceController.instance.runAfterDelay(()=>
				{
					ViewModel.UI.SocialBarView.Open(levelName);
				}, 1f);
			}
		}

		public void Close()
		{
			// The social bar opened by Open is closed together with this view.
			ViewModel.UI.SocialBarView.Close();
			CloseIt();
		}
		
		/// <summary>
		/// Releases board resources, opens the map with nextLevelAnim as its second argument, then
		/// closes the gameboard and this view.
		/// </summary>
		public void GoHomeCustom(bool nextLevelAnim)
		{
			GameboardController.instance.ReleaseResources();
			ViewModel.UI.MapView.Open(false,nextLevelAnim);
			ViewModel.UI.GameboardView.Close();
			Close();
		}

		public void GoHome()
		{
			GoHomeCustom(false);
		}


		/// <summary>
		/// CheckLifes(1, ...) picks a branch: the first callback restarts the board and closes this
		/// view; the second returns to the map and opens the add-lives view.
		/// </summary>
		public void Reset()
		{
			ServiceController.instance.CheckLifes(1, ()=>{
				GameboardController.instance.Reset();
				Close();
			}, ()=>{
				GoHome();
				ViewModel.UI.AddLifesView.OpenIt();
			});
		}

		/// <summary>
		/// Three outcomes. If the next level is not open and its number is at most LEVELS_COUNT, it
		/// goes to the map, with the next-level animation unless the name contains "*". Otherwise,
		/// if checkEndLevelsCondition holds, it shows the all-complete modal. If not, it opens the
		/// start view for the next level, e.g. levelNumber 7 leads to GetLevelName(8).
		/// </summary>
		public void Next()
		{
			GameboardController.instance.ReleaseResources();

			var nextLevelNumber = levelNumber+1;
			if(!IsNextLevelOpen && nextLevelNumber <= ServiceController.LEVELS_COUNT){
				GoHomeCustom(!levelName.Contains("*"));
				Close();
			}else{
				if(ServiceController.instance.checkEndLevelsCondition(nextLevelNumber)){
					GoHome();
					ViewModel.UI.TutorialModalView.Text = Localization.instance.Get("all_complete_message");
					ViewModel.UI.TutorialModalView.HostSpriteName = "DrWalrus";
					ViewModel.UI.TutorialModalView.OpenIt();
					Debug.Log("Wi molodec!");
				}else{
					GoHome();
					ViewModel.UI.StartLevelView.Open(ServiceController.GetLevelName(nextLevelNumber));
				}
			}
		}

		
	}
}
