/*
 * Drives the level map. It numbers and configures the level buttons, unlocks twenty-level worlds
 * with stars, places the player and friend markers, and refreshes the lives, coins and refill
 * timer twice a second. UpdateLevelButtons either animates the player to a newly reached level and
 * then calls itself without animation, or rebuilds levelMap. Friend placement, recentering and the
 * next animation all look up buttons in levelMap. Lives refill in UpdateMapUI by advancing a
 * stored next-life timestamp.
 */
using Assets.Scripts.Domain;
using Assets.Scripts.NData;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelsController : MonoBehaviour
{
	public UIScrollView scrollView;

	public Texture2D defaultPicture;

	/// <summary>
	/// Player pictures keyed by player id; cleared and refilled by UpdateFriends.
	/// </summary>
	public Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Maps a level name ("LevelN" or "LevelN*") to its button; rebuilt by UpdateLevelButtons.
	/// </summary>
	private readonly Dictionary<string, MapButtonController> levelMap = new Dictionary<string, MapButtonController>();
	private readonly List<FriendOnMapController> friendsOnMap = new List<FriendOnMapController>();

    private static LevelsController mInstance = null;

    public static LevelsController instance {
        get {
			if (mInstance == null) {
				mInstance = FindObjectOfType(typeof(LevelsController)) as LevelsController;
				if (mInstance == null) {
					GameObject obj = new GameObject("_"+typeof(LevelsController));
					mInstance = obj.AddComponent<LevelsController>();				
				}
			}
			return mInstance;
		}
    }

    public void UpdateLevelButtons(bool nextLevelAnim)
    {
        MapButtonController[] allButtons = transform.GetComponentsInChildren<MapButtonController>();

        // Ordering by world y makes the lowest button Level1, with numbers rising up the map.
        var allButtonsSorted = allButtons.ToList().OrderBy(l => l.transform.position.y);

        // The next level to play is the count of completed regular levels plus one; for example, 4
        // saved regular levels make level 5 current.
        int currentLvlNum = (ServiceController.instance.save.levels == null) ? 0 : CountRegularLevels();
        int starsGained = 0;

        currentLvlNum++;
        // The animation runs only for a level that exists and lies in an open world. It needs
        // levelMap from an earlier rebuild, because PlayNewLevelAnimation looks up both buttons
        // there.
        if (nextLevelAnim && currentLvlNum <= ServiceController.LEVELS_COUNT && IsWorldOpen(currentLvlNum))
        {
            PlayNewLevelAnimation(currentLvlNum, UpdateLevelButtons);
        }
        else
        {
            levelMap.Clear();
            int number = 1;
            foreach (var lvlBtn in allButtonsSorted)
            {
                // The first pass numbers regular buttons only. Bonus buttons, linked through
                // nextNormalLevel, wait for the second pass, which reads the numbers set here.
                if (lvlBtn.nextNormalLevel != null) continue;

                string lvlName = "Level" + number;
                bool enabled = (currentLvlNum >= number) && IsWorldOpen(number);

                lvlBtn.SetClawSprite(enabled ? GetLevelTypeSprite(lvlName) : "LevelIconPassive");
                lvlBtn.SetEnabled(enabled);
                // Locked levels and the current, not yet completed level both show zero stars.
                int stars = (enabled && currentLvlNum != number) ? ServiceController.instance.GetStars(lvlName) : 0;
                starsGained += stars;
                lvlBtn.SetStar(stars);
                lvlBtn.SetNumber(number++);
                lvlBtn.lvlName = lvlName;

                levelMap.Add(lvlName, lvlBtn);
            }

            foreach (var lvlInLvlBtn in allButtonsSorted)
            {
                if (lvlInLvlBtn.nextNormalLevel == null) continue;

                // A bonus button takes the number of its linked regular button and the name
                // "LevelN*".
                int levelNum = lvlInLvlBtn.nextNormalLevel.GetNumber();

                string lvlName = "Level" + levelNum + "*";
                bool enabled = (currentLvlNum >= levelNum) && IsWorldOpen(levelNum);

                lvlInLvlBtn.SetClawSprite(enabled ? GetLevelTypeSprite(lvlName) : "LevelIconPassive");
                lvlInLvlBtn.SetEnabled(enabled);
                int stars = (enabled && currentLvlNum != number)
                                ? ServiceController.instance.GetStars(lvlName)
                                : 0;
                starsGained += stars;
                lvlInLvlBtn.SetStar(stars);
                lvlInLvlBtn.SetName(levelNum + "*");
                lvlInLvlBtn.lvlName = lvlName;

                levelMap.Add(lvlName, lvlInLvlBtn);
            }
            
            // The unlock check and the lock labels both use the stars summed over all enabled
            // buttons.
            TryToOpenLock(starsGained);
            UpdateLocksUI(starsGained);

            // The player marker sits on the current level, clamped to the last level once every
            // level is done.
            var targetLvlBtn = levelMap[ServiceController.GetLevelName(NotMoreThanLast(currentLvlNum))];
            PlayerOnMapController.instance.gameObject.transform.localPosition = targetLvlBtn.gameObject.transform.localPosition;

            RecenterOnPlayer(currentLvlNum);

            // Refreshes lives, coins and the refill timer every half second from now on.
            InvokeRepeating("UpdateMapUI", 0.0f, 0.5f);

            if (ServiceController.instance.socialNetwork.hasPlayerId)
            {
                PlayerOnMapController.instance.SetPicture(ServiceController.instance.socialNetwork.playerPhotoUrl);
            }
            else
            {
                var userpic = PlayerOnMapController.instance.GetComponentInChildren<UITexture>();
                userpic.mainTexture = defaultPicture;
                userpic.MakePixelPerfect();
            }
        }
    }

    /// <summary>
    /// Whether the world of twenty levels that holds the level is open.
    /// </summary>
    private static bool IsWorldOpen(int levelNumber)
    {
        // Levels 1-20 give world 0 and levels 21-40 give world 1, so level 21 is open only when
        // purchasedWorlds is at least 1.
        return !(((levelNumber - 1)/20) > ServiceController.instance.save.purchasedWorlds);
    }

	private int CountRegularLevels()
    {
        // Keys containing "*" are bonus levels and are left out of the count.
        return ServiceController.instance.save.levels.Count(level => level.Key.Contains("Level") && !level.Key.Contains("*"));
    }

    private static void UpdateLocksUI(int starsGained)
    {
        ViewModel.UI.MapView.WorldsOpened = ServiceController.instance.save.purchasedWorlds;

        // Only the first two dividers are handled; a divider's counter, written as stars gained
        // over that world's price, is updated only while its world is still locked.
        for (int i = 0; i < 2; i++)
        {
            if (ViewModel.UI.MapView.WorldsOpened > i) continue;

            ViewModel.UI.Dividers.GetItem(i).Text = starsGained + "/" + ServiceController.levelStarPrices[i];
        }

        ViewModel.UI.MapView.StarsGained = starsGained;
    }

    public UnityEngine.Animation[] dividerAnimations;

    private void TryToOpenLock(int starsGained)
    {
        for (int i = 0; i < 2; i++)
        {
            if (ServiceController.instance.save.purchasedWorlds > i) continue;

            // Enough stars for a locked world schedules its unlock after 3 seconds. The map
            // centres on the lock with a stiffer spring, then plays RemoveLock. When that
            // animation finishes, purchasedWorlds rises by one, the game is saved and the buttons
            // are rebuilt.
            if (starsGained >= ServiceController.levelStarPrices[i])
            {
                // Copies the loop variable so the delayed closures keep this iteration's divider
                // index.
                int lockIndex = i;
                runAfterDelay(() =>
                {
                    dividerAnimations[lockIndex].gameObject.GetComponent<AnimationController>().onFinished = () =>
                    {
                        ServiceController.instance.save.purchasedWorlds++;
                        ServiceController.instance.SaveGame();
                        UpdateLevelButtons(false);
                    };

                    var centerOnChild = gameObject.GetComponent<UICenterOnChild>();
                    // The old spring strength is restored once the fast centering finishes.
                    var oldStrength = centerOnChild.springStrength;

                    centerOnChild.springStrength = 10f;
                    centerOnChild.onFinished = () =>
                    {
                        centerOnChild.springStrength = oldStrength;
                        dividerAnimations[lockIndex].Play("RemoveLock");
                    };
                    centerOnChild.CenterOn(dividerAnimations[lockIndex].transform.FindChild("Lock"));
                }, 3f);
            }
        }
    }

    public static int NotMoreThanLast(int currentLvl)
    {
        // For example, after finishing the last level the next level number maps back to
        // LEVELS_COUNT.
        return currentLvl > ServiceController.LEVELS_COUNT ? ServiceController.LEVELS_COUNT : currentLvl;
    }

    public void UpdateFriends(List<Friend> friends)
    {
		// Old markers go back to the pool before new ones are placed, so repeated calls do not
		// pile up markers.
		textures.Clear();

		foreach(var friendOnMap in friendsOnMap)
		{
			PoolManager.Instance.Despawn(friendOnMap.gameObject);
		}
		friendsOnMap.Clear();

		//Exit if no data about social network
        if (!ServiceController.instance.socialNetwork.hasPlayerId) return;

        foreach (var friend in friends)
		{
			// Each marker spawns at the button of the friend's current level, clamped to the last
			// level, so levelMap must already be built.
			var friendOnMapObj = PoolManager.Instance.SpawnAndSet("FriendOnMap", transform, levelMap[ServiceController.GetLevelName(NotMoreThanLast(friend.getCurrentLevel()))].transform.localPosition);
			
			var friendOnMap = friendOnMapObj.GetComponent<FriendOnMapController>();

            string playerId = ServiceController.instance.socialNetwork.getIdOf(friend);
            string playerPhotoUrl = ServiceController.instance.socialNetwork.getPhotoUrlOf(friend);

			// GIF photos use the default picture; any other photo is stored once SetPicture's
			// callback supplies its texture.
			if (playerPhotoUrl.EndsWith(".gif"))
			{
				textures.Add(playerId, defaultPicture);
			}
			else
			{
				friendOnMap.SetPicture(playerPhotoUrl, t =>
				{
					textures.Add(playerId, t);
				});
			}

            friendsOnMap.Add(friendOnMap);
		}

        // The player's own current picture is also stored, under the player's id.
        textures.Add(ServiceController.instance.socialNetwork.playerId, PlayerOnMapController.instance.gameObject.GetComponentInChildren<UITexture>().mainTexture as Texture2D);
	}

	public void RecenterOnPlayer(int currentLvl)
	{
        // The centering target is clamped to 6..38 and then to LEVELS_COUNT; for example, level 2
        // centres on Level6 and level 45 on Level38.
        currentLvl = currentLvl < 6 ? 6 : currentLvl;
        currentLvl = currentLvl > 38 ? 38 : currentLvl;

        var levelButton = levelMap["Level" + NotMoreThanLast(currentLvl)];

		var center = gameObject.GetComponent<UICenterOnChild>();
		// Centering is enabled only for this move and switched off again by its onFinished.
		center.enabled = true;
		scrollView.RestrictWithinBounds(true, false, true);
		center.onFinished = () => center.enabled = false;

		center.CenterOn(levelButton.transform);
	}

    /// <summary>
    /// Overload passed as the callback after the new-level animation, so the rebuild runs without
    /// animating again.
    /// </summary>
    private void UpdateLevelButtons()
    {
        this.UpdateLevelButtons(false);
    }

    public static string GetLevelTypeSprite(string levelName)
    {
        // Chooses the map icon from the loaded puzzle's type; any type not listed falls back to
        // LevelIconActive.
        var type = ServiceController.instance.puzzles[levelName].Settings.type;

        return (type == PuzzleType.RemoveBoxes)
            ? "LevelIconActive"
            : (type == PuzzleType.RemoveDirt)
                ? "LevelIconDirtActive"
                : (type == PuzzleType.RemoveObstacles)
                    ? "LevelIconClewActive"
                    : (type == PuzzleType.PutDownTreasure)
                        ? "LevelIconGoldActive"
                        : "LevelIconActive";
    }

    private void PlayNewLevelAnimation(int newLevelNumber, Action onFinished)
    {
        MapButtonController from = levelMap["Level" + (newLevelNumber - 1)];
        MapButtonController to = levelMap["Level" + newLevelNumber];

        // Moves the player marker over 2 seconds from the previous level's button to the new one.
        // At the end, the new button plays its opening animation and the callback rebuilds the
        // map.
        var tween = UITweener.Begin<TweenPosition>(PlayerOnMapController.instance.gameObject, 2);

        tween.from = from.gameObject.transform.localPosition;
        tween.to = to.gameObject.transform.localPosition;

        tween.onFinished.Add(new EventDelegate(() =>
        {
            to.PlayNewLevelOpensAnimation();
            if (onFinished != null) onFinished();
        }));
    }

    private void UpdateMapUI()
    {
        // Does no work while the map is hidden.
        if (!ViewModel.UI.MapView.IsVisible) return;

        ViewModel.UI.MapView.Lifes = ServiceController.instance.save.lifeNumber;
        ViewModel.UI.MapView.Coins = ServiceController.instance.save.coins;
        ViewModel.UI.MapView.TimeLeft = "Max.";

        // With full lives, no timer is shown and the refill timestamp is left untouched.
        if (ServiceController.instance.save.lifeNumber >= ServiceController.MAX_LIFES)
        {
            ViewModel.UI.MapView.IsLivesFull = true;
            return;
        }

        // Grants one life per elapsed refill period. For example, with a 30-minute period and a
        // stored time 65 minutes ago, three lives are added and the next life falls due 25 minutes
        // from now.
        while (DateTime.Now > DateTime.Parse(ServiceController.instance.save.newLifeTime))
        {
            if (ServiceController.instance.save.lifeNumber < ServiceController.MAX_LIFES)
            {
                ServiceController.instance.save.lifeNumber++;
                // Stored in the sortable "s" pattern so DateTime.Parse can read it back.
                ServiceController.instance.save.newLifeTime = string.Format("{0:s}",
                    DateTime.Parse(ServiceController.instance.save.newLifeTime).AddMinutes(ServiceController.LIFE_REFILL_MINUTES));
                ServiceController.instance.SaveGame(false);
            }
            else
            {
                // Reaching MAX_LIFES inside the loop returns before the timer fields are updated.
                return;
            }
        }

        var lifeTime = DateTime.Parse(ServiceController.instance.save.newLifeTime);

        var timeSpan = lifeTime - DateTime.Now;

        // Shows the time left until the next life as mm:ss; for example, 4 minutes 7 seconds gives
        // "04:07".
        ViewModel.UI.MapView.TimeLeft = string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
        ViewModel.UI.MapView.TimeLeftIn = string.Format(Localization.instance.Get("in_period_of_time"), ViewModel.UI.MapView.TimeLeft);

        ViewModel.UI.MapView.IsLivesFull = false;
    }

    private int GetColorWeight(CatColor color)
    {
        // Red, green, blue and purple weigh 100 and yellow 25; any other color throws.
        switch (color)
        {
            case CatColor.Red:
            case CatColor.Green:
            case CatColor.Blue:
            case CatColor.Purple:
                return 100;
            case CatColor.Yellow:
                return 25;
            default:
                throw new ArgumentOutOfRangeException("color");
        }
    }

    Action _action; 
    /// <summary>
    /// Keeps one pending action: each call cancels the pending invoke and replaces the action, so
    /// only the latest scheduled action runs.
    /// </summary>
    public void runAfterDelay(Action action, float time)
    {
        _action = action;
        CancelInvoke("runAction");
        Invoke("runAction", time);
    }
    private void runAction()
    {
        _action();
    }
}
