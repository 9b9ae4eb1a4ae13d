// Builds the objects that the game's scripts look up, as the game's Unity scene and prefabs hold
// them: UI root and camera, view model, services, pools and their prefabs, the map, the board with
// its animations, the shop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Domain;
using Assets.Scripts.Gui;
using UnityEngine;

public static class Scene
{
    /// <summary>
    /// The number of regular map buttons BuildMap makes, Level1 to Level40; the extra Level5*
    /// button is not counted.
    /// </summary>
    public const int Levels = 40;

    /// <summary>A fresh scene: every object and the game's singletons from before are gone.</summary>
    public static void Load(string playLevel = null)
    {
        Engine.Reset();
        // Every static field of a UnityEngine.Object type in the game's assembly is set to null,
        // such as a singleton's cached mInstance. The instance getters then look the new scene up
        // instead of returning objects from the last load. Readonly and const fields are skipped
        // because SetValue cannot assign them.
        foreach (var type in typeof(ServiceController).Assembly.GetTypes())
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!field.IsInitOnly && !field.IsLiteral && typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
                    field.SetValue(null, null);
        Engine.LoadScene(() => Build(playLevel));
    }

    static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        // The parent is set before the position, so the position is local to the parent. With no
        // parent it is a world position; z is always 0.
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        // The new child object is reachable through the returned component's gameObject.
        return Add<T>(Make(name, parent));
    }

    /// <summary>Adds a clip of the given length; its event, if any, comes at the end.</summary>
    static Animation Clip(GameObject go, string clipName, float length, string endEvent = null)
    {
        // An existing Animation is reused so that one object can hold several clips, as the clouds
        // do with CloudsGoAway and CloudsGoAway2.
        var animation = go.GetComponent<Animation>() ?? Add<Animation>(go);
        var clip = new AnimationClip { length = length };
        // The event's time equals the clip's length, so the named method is called as the clip
        // ends. A clip with no event just runs for its length.
        if (endEvent != null) clip.AddEvent(new AnimationEvent { time = length, functionName = endEvent });
        animation.AddClip(clip, clipName);
        return animation;
    }

    static void Build(string playLevel)
    {
        var root = Make("UI Root");
        // Player.ScreenPointOf reads this height to turn board positions into screen points.
        Add<UIRoot>(root).manualHeight = 1280;
        var camera = Make("Camera", root);
        Add<Camera>(camera);
        Add<UICamera>(camera);

        var viewModel = Make("ViewModel");
        var context = Add<NguiRootContext>(viewModel);
        Add<ViewModel>(viewModel).View = context;

        Add<ServiceController>(Make("ServiceController"));
        var editor = Add<EditorController>(Make("EditorController"));
        // For "--play Level3", isRunOnStart becomes true and loadFileName becomes "Level3". With
        // no level, the editor does not run on start.
        editor.isRunOnStart = playLevel != null;
        // Unity's inspector keeps strings empty, never null.
        editor.loadFileName = playLevel ?? string.Empty;
        editor.PuzzleSettings = new PuzzleSettings { name = string.Empty, tutorial = string.Empty };
        var sound = Add<SoundManager>(Make("SoundManager"));
        sound.bgMusicSrc = Child<AudioSource>(sound.gameObject, "BgMusic");
        sound.mapMusicSrc = Child<AudioSource>(sound.gameObject, "MapMusic");
        Add<BackdropAPIController>(Make("BackdropAPIController"));
        Add<MyGoogleIABEventListener>(Make("Billing"));
        BuildPools();
        var coinsIcon = Make("CoinsIcon", root);
        Add<UISprite>(coinsIcon);
        Add<NguiEnableSpriteBinding>(coinsIcon).Path = "MapView.IsCoinsVisible";
        var signOut = Make("SignOutButton", root);
        // The collider needs a nonzero size because Player.IsTouchable rejects a collider of zero
        // size. The binding below ties it to SettingsView.IsLinkedToFacebook.
        Add<BoxCollider>(signOut).size = new Vector3(300, 100, 0);
        Add<NguiEnableColliderBinding>(signOut).Path = "SettingsView.IsLinkedToFacebook";
        BuildMap();
        BuildBoard();
        BuildShop();
    }

    static void BuildPools()
    {
        var pools = Make("PoolManager");
        var manager = Add<PoolManager>(pools);
        manager.PoolParent = Make("Pool", pools);
        // The pool holds five prefabs (cat, super cat object, super cat fx, cell and friend), each
        // wrapped in its own PrefabPool. Pooled objects are parented under the "Pool" object.
        manager.PrefabPoolCollection = new[] { CatPrefab(), Prefab("SuperCatObject"), Prefab("SuperCatFx"), CellPrefab(), FriendPrefab() }
            .Select(p => new PrefabPool { Prefab = p }).ToList();
    }

    static PoolObject Prefab(string name)
    {
        // Each prefab's sprite name and PoolObject.PrefabName are both the name given here.
        var prefab = GameObject.CreatePrefab(name);
        Add<UISprite>(prefab).spriteName = name;
        var poolObject = Add<PoolObject>(prefab);
        poolObject.PrefabName = name;
        return poolObject;
    }

    static PoolObject CatPrefab()
    {
        var poolObject = Prefab("CatObject");
        var go = poolObject.gameObject;
        var cat = Add<CatController>(go);
        cat.Animation = Clip(go, "Puff", 0.3f, "OnPuffFinished");
        cat.cat = Make("Cat", go).transform;
        cat.sprite = Child<UISprite>(go, "Sprite");
        cat.puff = Child<UIWidget>(go, "Puff");
        cat.Label = Child<UILabel>(go, "Label");
        cat.box = Make("Box", go).transform;
        cat.hor = Make("Hor", go).transform;
        cat.ver = Make("Ver", go).transform;
        cat.msk = Make("Msk", go).transform;
        var colors = new Dictionary<CatColor, ColorController>();
        // Each CatColor value gets a ColorController child named after that colour. The five cat
        // fields then take theirs from the dictionary by colour.
        foreach (CatColor color in Enum.GetValues(typeof(CatColor)))
        {
            var colorController = Child<ColorController>(go, color.ToString());
            colorController.eyes = Make("Eyes", colorController.gameObject).transform;
            colorController.highlight = Child<UISprite>(colorController.gameObject, "Highlight").transform;
            colorController.earsAnimation = Child<Animation>(colorController.gameObject, "Ears");
            colorController.eyesAnimation = Child<Animation>(colorController.gameObject, "EyesAnimation");
            colorController.colorEyesSprites = new[] { Add<UISprite>(colorController.eyes.gameObject) };
            colors[color] = colorController;
        }
        cat.yellow = colors[CatColor.Yellow];
        cat.red = colors[CatColor.Red];
        cat.green = colors[CatColor.Green];
        cat.blue = colors[CatColor.Blue];
        cat.purple = colors[CatColor.Purple];
        return poolObject;
    }

    static PoolObject CellPrefab()
    {
        var poolObject = Prefab("BoardCellGreen");
        Child<UISprite>(poolObject.gameObject, "Slime");
        Child<UISprite>(poolObject.gameObject, "Empty");
        var borders = Make("Borders", poolObject.gameObject);
        // Each BorderType value gets one sprite under Borders, named after that value.
        foreach (BorderType border in Enum.GetValues(typeof(BorderType)))
            Child<UISprite>(borders, border.ToString());
        return poolObject;
    }

    static PoolObject FriendPrefab()
    {
        var poolObject = Prefab("FriendOnMap");
        Add<FriendOnMapController>(poolObject.gameObject).picture = Add<UITexture>(poolObject.gameObject);
        return poolObject;
    }

    /// <summary>Map buttons go up the map, 150 apart; the star level sits between Level5 and Level6.</summary>
    static void BuildMap()
    {
        var map = Make("Map");
        var levels = Add<LevelsController>(map);
        Add<UICenterOnChild>(map);
        levels.scrollView = Add<UIScrollView>(map);
        levels.defaultPicture = new Texture2D(100, 100) { name = "DefaultPicture" };
        MapButtonController level5 = null;
        for (var n = 1; n <= Levels; n++)
        {
            // Odd levels sit at x = -100 and even levels at x = 100, each 150 higher than the
            // last. For example, Level1 is at (-100, 150), Level2 at (100, 300) and Level40 at
            // (100, 6000). Player.Map orders buttons by y, so it lists them from the bottom up.
            var button = MapButton(map, "Level" + n, n % 2 == 0 ? 100 : -100, n * 150);
            if (n == 5) level5 = button;
        }
        // Level5* sits at (250, 825), halfway between Level5 at 750 and Level6 at 900, and links
        // back to Level5's button. Player.Map prints it as "5*".
        MapButton(map, "Level5*", 250, 5 * 150 + 75).nextNormalLevel = level5;
        levels.dividerAnimations = new[] { 1, 2 }.Select(i =>
        {
            // Divider i is placed at y = (20i + 0.5) × 150. Divider1 lands at 3075, between
            // Level20 (3000) and Level21 (3150). Divider2 lands at 6075, just above Level40.
            var divider = Make("Divider" + i, map, 0, (20 * i + 0.5f) * 150);
            Add<AnimationController>(divider);
            Make("Lock", divider);
            return Clip(divider, "RemoveLock", 1f, "OnAnimationFinished");
        }).ToArray();
        // Player.Map marks a button "@player" when the button's localPosition equals this marker's
        // localPosition.
        var player = Make("Player", map);
        Add<PlayerOnMapController>(player);
        Child<UITexture>(player, "Picture");

        var clouds = Make("Clouds");
        Add<CloudViewController>(clouds).levelTitle = Child<UILabel>(clouds, "Title");
        Clip(clouds, "CloudsGoAway", 1.5f, "OnAnimationFinished");
        Clip(clouds, "CloudsGoAway2", 1f, "OnAnimationFinished");
        foreach (var icon in new[] { "StartLevelIcon", "WinIcon" })
        {
            var go = Make(icon);
            Add<StartLevelViewIconController>(go).picture = Add<UITexture>(go);
        }
    }

    static MapButtonController MapButton(GameObject map, string name, float x, float y)
    {
        var go = Make(name, map, x, y);
        var button = Add<MapButtonController>(go);
        // A nonzero radius lets Player's click command accept the button.
        Add<SphereCollider>(go).radius = 90;
        Clip(go, "NewLevelOpens", 1f, "OnNewLevelAnimationFinished");
        Child<UISprite>(go, "Active");
        // Player.Map reads a level as open when Passive is inactive. It counts stars by Star1 to
        // Star3 having the sprite "LevelStarActive".
        Child<UISprite>(go, "Passive");
        var stars = Make("Stars", go);
        for (var i = 1; i <= 3; i++) Child<UISprite>(stars, "Star" + i);
        Child<UILabel>(go, "Label");
        return button;
    }

    static void BuildBoard()
    {
        var go = Make("Gameboard");
        // Player's "tap" and "link" commands send their messages to this object by the name
        // Gameboard.
        Add<BoxCollider>(go).size = new Vector3(720, 1280, 0);
        var board = Add<GameboardController>(go);
        board.testMaterial = new Material();
        board.testTextureOffset = 1f;
        // Side is the cell pitch Player.ScreenPointOf uses. With the board at the origin and a
        // 720×1280 screen, the width is 1280 × 720 / 1280 = 720. Cat 2:3 then maps to x = (240 +
        // 360) / 720 × 720 = 600 and y = (-360 + 640) / 1280 × 1280 = 280.
        board.side = 120;
        board.slideSpeed = 0.1f;
        board.superSpeed = 0.4f;
        board.puffDelay = 0.02f;
        Make("Lines");
        Add<MovesBarController>(Make("MovesBar", null, 0, 560));
        board.levelCompleteAnimation = Animated<LevelCompleteController>("LevelComplete", "LevelCompleteViewAnim", "OnAnimationFinished");
        board.purrpriseAnimation = Animated<PurrpriseController>("Purrprise", "PurrrpriseAnim", "OnAnimationFinished");
        // LevelComplete and Purrprise start inactive; the win view and OutOfMoves stay active.
        board.levelCompleteAnimation.gameObject.SetActive(false);
        board.purrpriseAnimation.gameObject.SetActive(false);
        board.winViewAnim = Animated<WinViewController>("WinViewAnim", "WinViewAnim", "OnWinViewAnimationFinished");
        // The win view's second clip has no end event.
        Clip(board.winViewAnim.gameObject, "WinViewCatCheersAnim", 1f);
        board.outOfMovesAnim = Animated<OutOfMovesViewController>("OutOfMoves", "OutOfMovesPopup", "OnAnimationFinished");
        Add<UIPanel>(board.outOfMovesAnim.gameObject);
        StarBars("WinStars", false);
        StarBars("HudStars", true);

        var pointer = Make("Pointer");
        Add<UISprite>(pointer);
        var pointerController = Add<PointerController>(pointer);
        pointerController.fingerDown = Make("FingerDown", pointer);
        pointerController.fingerUp = Make("FingerUp", pointer);
        Add<GeometryUtils>(Make("GeometryUtils"));
        Add<DrWalrusController>(Make("DrWalrus"));
    }

    static Animation Animated<T>(string name, string clip, string endEvent) where T : Component
    {
        // The object is created at the scene root and gets a 1 s clip. The Animation is returned,
        // so callers reach the object through its gameObject.
        var go = Make(name);
        Add<T>(go);
        return Clip(go, clip, 1f, endEvent);
    }

    static void StarBars(string name, bool isGameboardUI)
    {
        var go = Make(name);
        for (var i = 1; i <= 3; i++)
            Clip(Child<NguiSliderBinding>(go, "Star" + i).gameObject, "StarComplete", 0.5f);
        // isGameboardUI is true for the HUD's stars and false for the win view's.
        Add<WinViewStarsController>(go).isGameboardUI = isGameboardUI;
    }

    static void BuildShop()
    {
        var shop = Make("Shop");
        var coins = Add<AddCoinsController>(shop);
        coins.particles = new[] { Child<ParticleSystem>(shop, "Shine1"), Child<ParticleSystem>(shop, "Shine2") };
        var grid = Make("Grid", shop);
        for (var i = 1; i <= 5; i++)
        {
            // Each lot sits at Grid/LotWrapperi/Lot. Player.FindObject can therefore pick one by
            // path end, such as "LotWrapper2/Lot". The bare name "Lot" would match whichever lot
            // is found first.
            var lot = Make("Lot", Make("LotWrapper" + i, grid));
            // The collider makes the lot clickable. Player.Shop prints each lot's title, price and
            // discount labels.
            Add<BoxCollider>(lot).size = new Vector3(500, 120, 0);
            var controller = Add<LotController>(lot);
            controller.title = Child<UILabel>(lot, "Title");
            controller.price = Child<UILabel>(lot, "Price");
            controller.discount = Child<UILabel>(lot, "Discount");
        }
    }
}
