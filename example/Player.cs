// Plays the part of the player: runs a typed command against the scene, lets the game run until
// it settles, and tells what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Scripts.Domain;
using EZData;
using UnityEngine;

public static class Player
{
    /// <summary>Game time that a command may take at most before the screen is shown.</summary>
    public const float SettleSeconds = 5f;

    /// <summary>Game time that passes at least after a command, so that the game's repeating
    /// updates (the map's counters every half second) show in the print.</summary>
    public const float MinSeconds = 1f;

    static int shownLines;

    /// <summary>Runs one command; "show" and "quit" do nothing but the print.</summary>
    public static void Run(string command)
    {
        var parts = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        var argument = parts.Length > 1 ? parts[1] : null;
        switch (parts[0])
        {
            case "click":
                var target = FindObject(argument);
                if (target == null || !IsTouchable(target)) Debug.Log("Nothing to click at " + argument);
                else target.SendMessage("OnClick");
                break;
            case "do":
                var commandDelegate = ViewModel.UI.FindCommand(argument, null);
                if (commandDelegate == null) Debug.Log("No command " + argument);
                else Engine.Guard(() => commandDelegate.DynamicInvoke());
                break;
            case "set":
                Engine.Guard(() => Set(argument, parts.Length > 2 ? parts[2] : string.Empty));
                break;
            case "link":
                Link(parts.Skip(1).ToArray());
                break;
            case "tap":
                GameObject.Find("Gameboard").SendMessage("OnClick");
                break;
            case "wait":
                Engine.RunFor(float.Parse(argument, CultureInfo.InvariantCulture));
                return;
            case "show":
            case "quit":
                return;
            default:
                Debug.Log("Unknown command: " + parts[0]);
                return;
        }
        var start = Time.time;
        Engine.RunUntilSettled(SettleSeconds);
        Engine.RunFor(start + MinSeconds - Time.time);
    }

    /// <summary>Whether a touch could hit the object, as NGUI's ray hits only an enabled collider
    /// with a size.</summary>
    static bool IsTouchable(GameObject go)
    {
        var sphere = go.GetComponent<SphereCollider>();
        var box = go.GetComponent<BoxCollider>();
        return sphere != null && sphere.enabled && sphere.radius > 0
            || box != null && box.enabled && box.size != Vector3.zero;
    }

    /// <summary>An active object by its name, or by the end of its path such as "LotWrapper2/Lot".</summary>
    public static GameObject FindObject(string name)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .FirstOrDefault(go => go.name == name || PathOf(go).EndsWith("/" + name));
    }

    static string PathOf(GameObject go)
    {
        var parent = go.transform.parent;
        return (parent == null ? string.Empty : PathOf(parent.gameObject)) + "/" + go.name;
    }

    static void Set(string path, string value)
    {
        foreach (var type in new[] { typeof(float), typeof(int), typeof(bool), typeof(string) })
        {
            var property = typeof(Context).GetMethod("FindProperty").MakeGenericMethod(type).Invoke(ViewModel.UI, new object[] { path, null });
            if (property == null) continue;
            property.GetType().GetMethod("SetValue").Invoke(property, new[] { Convert.ChangeType(value, type, CultureInfo.InvariantCulture) });
            return;
        }
        Debug.Log("No property " + path);
    }

    /// <summary>Presses on the first cat, drags over the others and lets go, as NGUI reports a
    /// finger to the board.</summary>
    public static void Link(string[] keys)
    {
        var board = GameObject.Find("Gameboard");
        for (var i = 0; i < keys.Length; i++)
        {
            Input.mousePosition = ScreenPointOf(board, keys[i]);
            if (i == 0) board.SendMessage("OnPress", true);
            else board.SendMessage("OnDrag", Vector2.zero);
            Engine.Frame();
        }
        board.SendMessage("OnPress", false);
    }

    /// <summary>The screen point over a cat, inverting GeometryUtils' mapping of the pointer to
    /// the board.</summary>
    static Vector3 ScreenPointOf(GameObject board, string key)
    {
        var side = board.GetComponent<GameboardController>().side;
        var col = int.Parse(key.Split(':')[0]);
        var row = int.Parse(key.Split(':')[1]);
        float height = UnityEngine.Object.FindObjectOfType<UIRoot>().manualHeight;
        var width = height * Screen.width / Screen.height;
        var boardPosition = board.transform.localPosition;
        return new Vector3((col * side + boardPosition.x + width / 2) / width * Screen.width,
            (-row * side + boardPosition.y + height / 2) / height * Screen.height);
    }

    /// <summary>The log since the last look, the visible views with their values, and the map,
    /// the board or the shop when they show.</summary>
    public static string Show()
    {
        var text = new StringBuilder();
        foreach (var line in Debug.lines.Skip(shownLines)) text.AppendLine("log: " + line);
        shownLines = Debug.lines.Count;
        foreach (var view in typeof(UI).GetProperties().Where(p => typeof(ToggleVisibilityView).IsAssignableFrom(p.PropertyType)))
        {
            var value = (ToggleVisibilityView)view.GetValue(ViewModel.UI);
            if (!value.IsVisible) continue;
            text.AppendLine("[" + view.Name + "] " + Values(value));
            if (view.Name == "MapView") text.Append(Map());
            if (view.Name == "GameboardView") text.Append("  HUD: " + Values(ViewModel.UI.GameboardUIView) + "\n" + Board());
            if (view.Name == "AddCoinsView") text.Append(Shop());
            if (view.Name == "SocialBarView")
                foreach (var i in Enumerable.Range(0, ViewModel.UI.SocialBarView.Friends.Count))
                    text.AppendLine("  rank: " + Values(ViewModel.UI.SocialBarView.Friends.GetItem(i)));
        }
        if (GUI.drawn.Length > 0) text.AppendLine("GUI: " + string.Join(" | ", GUI.drawn));
        return text.ToString();
    }

    static string Values(object view)
    {
        var values = view.GetType().GetProperties()
            .Where(p => p.Name.EndsWith("Property") && p.Name != "IsVisibleProperty")
            .Select(p =>
            {
                var property = p.GetValue(view);
                var value = property.GetType().GetMethod("GetValue").Invoke(property, null);
                return p.Name.Replace("Property", string.Empty) + "=" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\n", " / ");
            }).ToList();
        var stars = view.GetType().GetProperty("StarsView");
        if (stars != null) values.Add("Stars=(" + Values(stars.GetValue(view)) + ")");
        return string.Join(", ", values);
    }

    /// <summary>Each level: open or locked (--), its stars, and the player's marker.</summary>
    static string Map()
    {
        var text = new StringBuilder();
        var player = PlayerOnMapController.instance.transform.localPosition;
        var buttons = UnityEngine.Object.FindObjectsOfType<MapButtonController>().OrderBy(b => b.transform.position.y).Select(button =>
        {
            var open = !button.transform.FindChild("Passive").gameObject.activeSelf;
            var stars = Enumerable.Range(1, 3).Count(i => button.transform.FindChild("Stars/Star" + i).GetComponent<UISprite>().spriteName == "LevelStarActive");
            return (button.name.Replace("Level", string.Empty) + (open ? " open" : " --") + new string('*', stars)
                + (button.transform.localPosition == player ? " @player" : string.Empty)).PadRight(16);
        }).ToList();
        for (var i = 0; i < buttons.Count; i += 6)
            text.AppendLine("  " + string.Concat(buttons.Skip(i).Take(6)).TrimEnd());
        for (var i = 0; i < ViewModel.UI.Dividers.Count; i++)
            text.AppendLine("  lock " + (i + 1) + ": " + (ViewModel.UI.MapView.WorldsOpened > i ? "open" : ViewModel.UI.Dividers.GetItem(i).Text));
        foreach (var friend in UnityEngine.Object.FindObjectsOfType<FriendOnMapController>())
        {
            var at = UnityEngine.Object.FindObjectsOfType<MapButtonController>().FirstOrDefault(b => b.transform.localPosition == friend.transform.localPosition);
            text.AppendLine("  friend at " + (at == null ? "?" : at.name));
        }
        return text.ToString();
    }

    static readonly FieldInfo CatsField = typeof(GameboardController).GetField("cats", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly FieldInfo CellsField = typeof(GameboardController).GetField("cells", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>The board as a grid, a column each: a cat's colour letter (b after it: in a box,
    /// h/v: super), O a clew, T treasure, - none; ~ slime, x an empty cell, ' a dimmed cat.</summary>
    public static string Board()
    {
        var cats = Cats();
        var cells = Cells();
        if (cats == null) return string.Empty;
        var save = ServiceController.instance.save;
        var text = new StringBuilder("  lives=" + save.lifeNumber + " coins=" + save.coins + "\n      " + string.Concat(Enumerable.Range(0, cats._width).Select(c => c.ToString().PadRight(5))) + "\n");
        for (var row = 0; row < cats._height; row++)
        {
            text.Append("  " + row.ToString().PadRight(4));
            for (var col = 0; col < cats._width; col++)
                text.Append(Token(cats.Get(col, row), cells.Get(col, row)).PadRight(5));
            text.Append("\n");
        }
        return text.ToString();
    }

    /// <summary>The board's cats, or null before a level starts.</summary>
    public static Array2D<CatController> Cats()
    {
        return (Array2D<CatController>)CatsField.GetValue(GameboardController.instance);
    }

    /// <summary>The board's cells, or null before a level starts.</summary>
    public static Array2D<Cell> Cells()
    {
        return (Array2D<Cell>)CellsField.GetValue(GameboardController.instance);
    }

    static string Token(CatController cat, Cell cell)
    {
        var token = cat == null || cat.CatBlockType == CatBlockType.None ? "-"
            : cat.CatBlockType == CatBlockType.Obstacle ? "O"
            : cat.CatBlockType == CatBlockType.Treasure ? "T"
            : cat.Color.ToString().Substring(0, 1) + (cat.CatBlockType == CatBlockType.CatInBox ? "b"
                : cat.CatBlockType == CatBlockType.SuperCatHorizontal ? "h"
                : cat.CatBlockType == CatBlockType.SuperCatVertical ? "v" : string.Empty);
        if (cell.CellType == CellType.Slime) token += "~";
        if (cell.CellType == CellType.Empty) token = "x";
        if (cat != null && cat.IsDisabled) token += "'";
        return token;
    }

    static string Shop()
    {
        return string.Concat(UnityEngine.Object.FindObjectsOfType<LotController>().Select(lot =>
            "  " + lot.productId + ": " + lot.title.text + " " + lot.price.text + " " + lot.discount.text + "\n"));
    }
}
