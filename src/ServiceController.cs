/*
 * Keeps the game's shared state in one scene-wide instance. Awake reads the bundled level data and
 * the save and settings files from persistent storage, or makes fresh ones, and Start sets up the
 * settings screen, the sound and the first view from them. The methods that change lives, coins or
 * bought products write the save file through SaveGame, which also posts the save to the server
 * unless told not to. Settings are written by SaveSettings, which first pulls the volumes back
 * from the settings view. Sign-in callbacks from the Facebook manager and from the VK plug-in fill
 * the settings and the save with the player's ids and end in OnSignedIn, which stores both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Domain;
using Assets.Scripts.Domain.Social;
using Assets.Scripts.Domain.Tutorial;
using Assets.Scripts.Json;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The game's start and its services: level data, the player's save and settings, lives, coins,
/// stars, the store's products, the social network's sign-in and the post to the server.
/// </summary>
public class ServiceController : MonoBehaviour
{
    public const string LEVELS_FILE = "levels";
    public const int LEVELS_COUNT = 40;
    public const int MAX_LIFES = 5;
    /// <summary>
    /// A spent life comes back after this many minutes; TryToSpendLife puts newLifeTime this far
    /// ahead when it spends from full lives.
    /// </summary>
    public const int LIFE_REFILL_MINUTES = 30;
    /// <summary>
    /// Both files live under Application.persistentDataPath; Load reads them and Store writes them.
    /// </summary>
    private const string SAVE_FILE = "save.json";
    private const string SETTINGS_FILE = "settings.json";
    // Stands where the store's public key goes; it is no key.
    private const string BILLING_PUBLIC_KEY = "billing-public-key-placeholder";

    /// <summary>
    /// Stars that open the second and the third world; the first world's 20 levels give at most 60.
    /// </summary>
    public static readonly int[] levelStarPrices = { 40, 80 };

    /// <summary>
    /// The coin packs, the reference pack first: coins each gives and its price in micros.
    /// </summary>
    public static readonly List<string> skuIds = new List<string> { "coins_140", "coins_350", "coins_800", "coins_1800", "coins_5000" };
    /// <summary>
    /// ApplyInAppProduct looks up the coins to add here by product id, so an id missing from this
    /// table makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<string, int> skusValues = new Dictionary<string, int>
    {
        { "coins_140", 140 }, { "coins_350", 350 }, { "coins_800", 800 }, { "coins_1800", 1800 }, { "coins_5000", 5000 }
    };
    /// <summary>
    /// A micro is a millionth of the price's currency unit, so 990000 is 0.99 and 19990000 is
    /// 19.99.
    /// </summary>
    public static readonly Dictionary<string, long> skusPrices = new Dictionary<string, long>
    {
        { "coins_140", 990000 }, { "coins_350", 1990000 }, { "coins_800", 3990000 }, { "coins_1800", 7990000 }, { "coins_5000", 19990000 }
    };

    private static ServiceController mInstance;

    public Save save;
    public Settings settings;
    public Dictionary<string, PuzzleJson> puzzles;
    public SocialNetwork socialNetwork;
    public Response lastFriendsResponse;
    public bool billingSupported;
    public Dictionary<string, GoogleSkuInfo> GoogleSkuInfos = new Dictionary<string, GoogleSkuInfo>();

    /// <summary>
    /// Gives the instance that Awake set; if there is none yet, it finds one in the scene, and
    /// failing that it makes a GameObject named "_ServiceController" and adds the component, whose
    /// Awake runs during AddComponent and loads the data.
    /// </summary>
    public static ServiceController instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType(typeof(ServiceController)) as ServiceController;
                if (mInstance == null)
                {
                    var obj = new GameObject("_" + typeof(ServiceController));
                    mInstance = obj.AddComponent<ServiceController>();
                }
            }
            return mInstance;
        }
    }

    private void Awake()
    {
        mInstance = this;
        // Level data is keyed by level name, the same keys that save.levels and GetStars use.
        puzzles = JsonReader.Deserialize<Dictionary<string, PuzzleJson>>(((TextAsset)Resources.Load(LEVELS_FILE)).text);
        // A missing settings file gives full volumes; a missing save gives full lives and an empty
        // level table, so GetStars and the life checks work before any play.
        settings = Load<Settings>(SETTINGS_FILE) ?? new Settings { musicVolume = 1, soundVolume = 1 };
        save = Load<Save>(SAVE_FILE) ?? new Save { lifeNumber = MAX_LIFES, newLifeTime = Now(), levels = new Dictionary<string, LevelStats>() };
        // Players whose device language is Russian sign in with VK and all others with Facebook,
        // and the choice holds for the whole session.
        socialNetwork = Application.systemLanguage == SystemLanguage.Russian
            ? (SocialNetwork)new VKSocialNetwork()
            : new FacebookSocialNetwork();
    }

    /// <summary>
    /// The Facebook events are subscribed only while the component is enabled and dropped again in
    /// OnDisable, so a disabled controller gets no Facebook sign-in callbacks.
    /// </summary>
    private void OnEnable()
    {
        FacebookManager.sessionOpenedEvent += OnFacebookSessionOpened;
        FacebookManager.loginFailedEvent += OnSignInFailed;
    }

    private void OnDisable()
    {
        FacebookManager.sessionOpenedEvent -= OnFacebookSessionOpened;
        FacebookManager.loginFailedEvent -= OnSignInFailed;
    }

    /// <summary>
    /// Start runs after Awake, so the loaded settings are there when the settings view, the volumes
    /// and the localized sign-in texts are set from them.
    /// </summary>
    private void Start()
    {
        BackdropAPIController.instance.InitAPI();
        GoogleIAB.init(BILLING_PUBLIC_KEY);
        ViewModel.UI.SettingsView.MusicVolume = settings.musicVolume;
        ViewModel.UI.SettingsView.SoundVolume = settings.soundVolume;
        ViewModel.UI.SettingsView.SignInText = Localization.instance.Get(socialNetwork.signInTextId);
        ViewModel.UI.SettingsView.SignOutText = Localization.instance.Get(socialNetwork.signOutTextId);
        SoundManager.instance.ApplyVolumes();
        // With the editor's run-on-start flag the game board opens at once; otherwise play begins
        // on the map.
        if (EditorController.instance.isRunOnStart)
            ViewModel.UI.GameboardView.OpenIt();
        else
            ViewModel.UI.MapView.Open();
        // Writing here means that a fresh save reaches the disk, and is posted, on the first run.
        SaveGame();
    }

    private static string Now()
    {
        // The "s" format gives a sortable local time with no time zone, the same form that
        // TryToSpendLife writes into newLifeTime.
        return string.Format("{0:s}", DateTime.Now);
    }

    private static T Load<T>(string fileName) where T : class
    {
        var path = Path.Combine(Application.persistentDataPath, fileName);
        // A missing file gives null, which Awake replaces with defaults.
        return File.Exists(path) ? JsonReader.Deserialize<T>(File.ReadAllText(path)) : null;
    }

    private static void Store(string fileName, object value)
    {
        // Each call overwrites the whole file with the value's JSON.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), JsonWriter.Serialize(value));
    }

    public static string GetLevelName(int number)
    {
        return "Level" + number;
    }

    /// <summary>
    /// "Level12" is 12; a star level such as "Level5*" gives the number of its normal level, 5.
    /// </summary>
    public static int GetLevelNumber(string levelName)
    {
        return GetOnlyNumber(levelName);
    }

    public static int GetOnlyNumber(string levelName)
    {
        // A name with no digits after "Level" makes int.Parse throw FormatException.
        return int.Parse(GetDisplayLevelName(levelName).TrimEnd('*'));
    }

    /// <summary>
    /// "Level12" shows as "12", "Level5*" as "5*".
    /// </summary>
    public static string GetDisplayLevelName(string levelName)
    {
        // Replace removes every "Level" in the name, not only the leading one.
        return levelName.Replace("Level", string.Empty);
    }

    /// <summary>
    /// 1, 2 and 3 stars at 60%, 80% and 100% of the level's scoreGoal, as the star bars fill.
    /// </summary>
    public int GetStars(string levelName)
    {
        // A level with no save entry or no level data gives 0 stars.
        if (save.levels == null || !save.levels.ContainsKey(levelName) || !puzzles.ContainsKey(levelName))
            return 0;
        // Float division: a high score of 800 against a scoreGoal of 1000 gives 0.8 and so 2
        // stars, while 599 gives 0.599 and 0 stars. A scoreGoal of 0 gives 3 stars for any
        // positive score and 0 stars for a score of 0, because 0/0 is NaN and fails every
        // comparison.
        var share = (float)save.levels[levelName].highScore / puzzles[levelName].Settings.scoreGoal;
        return share >= 1f ? 3 : share >= 0.8f ? 2 : share >= 0.6f ? 1 : 0;
    }

    public void CheckLifes(int number, Action onEnough, Action onNotEnough)
    {
        // Only reads the count; nothing is spent or saved.
        if (save.lifeNumber >= number)
            onEnough();
        else
            onNotEnough();
    }

    /// <summary>
    /// Spending from full lives starts the refill clock.
    /// </summary>
    public void TryToSpendLife(int number, Action onSpent, Action onNotEnough)
    {
        // Either callback may be null here, unlike in TryToSpendCoins.
        if (save.lifeNumber < number)
        {
            if (onNotEnough != null) onNotEnough();
            return;
        }
        // The refill time is reset only from full lives, so spending again while a refill is
        // pending keeps the earlier time. With 5 lives and a spend of 1, newLifeTime becomes now
        // plus 30 minutes and 4 lives remain.
        if (save.lifeNumber >= MAX_LIFES)
            save.newLifeTime = string.Format("{0:s}", DateTime.Now.AddMinutes(LIFE_REFILL_MINUTES));
        save.lifeNumber -= number;
        SaveGame();
        if (onSpent != null) onSpent();
    }

    public void TryToSpendCoins(int price, Action onSpent, Action onNotEnough)
    {
        // Both callbacks are called without a null check.
        if (save.coins < price)
        {
            onNotEnough();
            return;
        }
        save.coins -= price;
        SaveGame();
        onSpent();
    }

    public void AddLife(int number)
    {
        // Capped at MAX_LIFES, so 4 lives plus 3 gives 5.
        save.lifeNumber = Math.Min(MAX_LIFES, save.lifeNumber + number);
        SaveGame();
    }

    public void AddWin()
    {
        // Wins are kept in the settings file, not in the save, so SaveGame's post to the server
        // does not carry them.
        settings.wins++;
        SaveSettings();
    }

    public bool checkEndLevelsCondition(int nextLevelNumber)
    {
        // With 40 levels, 41 is past the end and 40 is not.
        return nextLevelNumber > LEVELS_COUNT;
    }

    public void ApplyInAppProduct(string productId)
    {
        // An unknown product id throws here, before any coins change.
        save.coins += skusValues[productId];
        SaveGame();
    }

    /// <summary>
    /// Keeps the save on this device and, with post, sends it to the game's server.
    /// </summary>
    public void SaveGame(bool post = true)
    {
        // The local file is written first, whether or not post is set.
        Store(SAVE_FILE, save);
        if (post)
            BackdropAPIController.instance.Post(save);
    }

    /// <summary>
    /// Takes the volumes from the settings screen, applies them and keeps the settings.
    /// </summary>
    public void SaveSettings()
    {
        // The settings view is the source of the volumes, so a value set directly on
        // settings.musicVolume is replaced by the view's value at the next save.
        settings.musicVolume = ViewModel.UI.SettingsView.MusicVolume;
        settings.soundVolume = ViewModel.UI.SettingsView.SoundVolume;
        SoundManager.instance.ApplyVolumes();
        Store(SETTINGS_FILE, settings);
    }

    public void SocialNetworkLogout()
    {
        socialNetwork.signOut();
        lastFriendsResponse = null;
        SaveSettings();
        // The save is written locally without posting it after sign-out.
        SaveGame(false);
    }

    private void OnFacebookSessionOpened()
    {
        // The profile fills settings and save only on success; an error goes to OnSignInFailed and
        // leaves both unchanged.
        Facebook.instance.getMe((error, me) =>
        {
            if (error != null)
            {
                OnSignInFailed(error);
                return;
            }
            settings.isLinkedToFacebook = true;
            settings.fbClientAccessToken = FacebookAndroid.getAccessToken();
            settings.fbFirstName = me.first_name;
            settings.fbId = me.id;
            save.fbPlayerId = me.id;
            OnSignedIn();
        });
    }

    /// <summary>
    /// Sent by the Android plug-in as "userId:accessToken" once VK has authorized the player.
    /// </summary>
    private void OnVKAuthorized(string result)
    {
        // Splitting "12345:abc" on ':' gives user id "12345" and token "abc". A token that holds a
        // ':' keeps only its first part, and a result with no ':' makes parts[1] throw
        // IndexOutOfRangeException.
        var parts = result.Split(':');
        settings.isLinkedToVK = true;
        settings.vkUserId = parts[0];
        settings.vkClientAccessToken = parts[1];
        save.vkPlayerId = parts[0];
        OnSignedIn();
    }

    private void OnVKAuthorizationFailed(string error)
    {
        OnSignInFailed(error);
    }

    private void OnSignInFailed(string error)
    {
        // A failure is only logged; settings and save keep their earlier values.
        Debug.Log("Sign-in failed: " + error);
    }

    private void OnSignedIn()
    {
        // The settings with the new ids are stored first, then the save with the new player id is
        // stored and posted; if the settings view is visible, Open is called on it again.
        SaveSettings();
        SaveGame();
        if (ViewModel.UI.SettingsView.IsVisible)
            ViewModel.UI.SettingsView.Open();
    }

    public void runAfterDelay(Action action, float delay)
    {
        StartCoroutine(RunAfterDelay(action, delay));
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, and the coroutine stops if this component's object is
    /// destroyed or deactivated, in which case the action never runs.
    /// </summary>
    private IEnumerator RunAfterDelay(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// Shows a message in the modal message view.
    /// </summary>
    public void showMessage(string title, string message)
    {
        // The title and the message are joined by a line break into one modal text.
        TutorialUtils.ShowModalMessage(title + "\n" + message);
    }
}
