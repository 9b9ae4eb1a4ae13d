/*
 * Runs one level of a board game in which the player drags chains of same-coloured neighbouring
 * cats to pop them. The board comes either from a stored puzzle or from editor sizes. Two views of
 * the same board are kept in step by SetCat and RemoveCat: the cats grid and catsMap, keyed
 * "col:row". A press starts a chain, drags extend it, and release sends it through
 * RemoveLinkedCats, Puff, PopCat and RemoveCatObject. The puff callbacks then drive CatsFall and
 * CreateSuperCats. When CatsFall finds the board settled, it checks the win or out-of-moves state
 * and runs the one-shot onCatFallFinished. In editor mode, presses paint cat and cell types
 * instead, and OnGUI can save the puzzle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Assets.Scripts;
using Assets.Scripts.Domain;
using Assets.Scripts.Domain.Tutorial;
using Assets.Scripts.Gui;
using Assets.Scripts.Json;
using Assets.Scripts.Utils;
using UnityEngine;
using Vectrosity;
using Random = UnityEngine.Random;

public class GameboardController : MonoBehaviour
{
	/// <summary>
	/// Pool name used both to warm the pool and to spawn a fresh cat when catCache is empty.
	/// </summary>
	private const string CAT_PREFAB_NAME = "CatObject";

	/// <summary>
	/// Assigned as the material of every newly built chain line; FixedUpdate scrolls the texture of
	/// the most recently built one.
	/// </summary>
	public Material testMaterial; 
	public Animation levelCompleteAnimation;
	public Animation purrpriseAnimation;
	public Animation winViewAnim;
	public Animation outOfMovesAnim;
	/// <summary>
	/// Scroll speed of the line texture in texture units per second, subtracted each fixed step.
	/// </summary>
	public float testTextureOffset;
	/// <summary>
	/// Cell size in local units; GetPosition places cell (col,row) at (col*side, -row*side), so
	/// (2,3) sits at (240,-360).
	/// </summary>
	public int side = 120;
	/// <summary>
	/// Seconds of fall per cell: a cat dropping three cells with slideSpeed 1 tweens for 3 seconds.
	/// </summary>
	public float slideSpeed = 1;
	/// <summary>
	/// Duration of one super cat flight across the board, independent of board size.
	/// </summary>
	public float superSpeed = 1;
	/// <summary>
	/// Delay between consecutive Puff calls, so a chain pops one cat at a time.
	/// </summary>
	public float puffDelay;
	
    /// <summary>
    /// Key used both into ServiceController puzzles and into the saved per-level stats.
    /// </summary>
    public string levelName { get; set; }

	private PuzzleJson puzzle = new PuzzleJson();

	/// <summary>
	/// Gates pointer input, FixedUpdate and the win check; cleared on finish and pause, set again
	/// on resume or AddMoves.
	/// </summary>
	private bool isRunning = false;
	/// <summary>
	/// One-shot callback that CatsFall runs once the board has stopped moving; PopAllSuperCats uses
	/// it to continue the win sequence.
	/// </summary>
	private Action onCatFallFinished;
    /// <summary>
    /// Runs when the last super effect tween lands; SpendMovesToSupers sets it to continue its
    /// loop.
    /// </summary>
    private Action onSupersCreated;
    private Action onCatShakeFinished;

    /// <summary>
    /// Number of super effect tweens still flying; onSupersCreated fires when it drops back to
    /// zero.
    /// </summary>
    private int supersCreating = 0;
    /// <summary>
    /// Row that the next ShakeCatRow tick animates; RunShake resets it to zero.
    /// </summary>
    private int shakeRow = 0;

    /// <summary>
    /// Filled only in Start, from the keys of the loaded puzzle collection.
    /// </summary>
    public string[] levelsInFile_ReadOnly;
    private int cols = 5;
	private int rows = 7;

	int _scores = 0;
	/// <summary>
	/// Every assignment restarts the animated score display and the objective bar, so even adding
	/// zero refreshes the UI.
	/// </summary>
	private int scores
	{
		get
		{
            return _scores;
		}
		set
		{
			_scores = value;
			
			SetScore();
			SetObjectiveValue();
		}
	}

	int _moves = 0;
	/// <summary>
	/// The moves bar shows remaining moves, settings.moves minus this count: with 20 allowed and 5
	/// used it shows 15.
	/// </summary>
	private int moves
	{
		get
		{
            return _moves;
		}
		set
		{
			_moves = value;

		    var view = ViewModel.UI.GameboardUIView;
            if (puzzle == null || puzzle.Settings == null)
			{
				return;
            }
		    view.Moves = puzzle.Settings.moves - _moves;
		}
	}

	int _obstaclesRemoved = 0;
	/// <summary>
	/// Counts obstacles popped directly or knocked out next to a popped cat; the setter refreshes
	/// the objective bar.
	/// </summary>
	private int obstaclesRemoved
	{
		get
		{
            return _obstaclesRemoved;
		}
		set
		{
			_obstaclesRemoved = value;
			SetObjectiveValue();
		}
	}

	int _slimesRemoved = 0;
	/// <summary>
	/// Counts slime cells cleaned by PopCat; drives the RemoveDirt objective.
	/// </summary>
	private int slimesRemoved
	{
		get
		{
            return _slimesRemoved;
		}
		set
		{

			_slimesRemoved = value;
			SetObjectiveValue();
		}
	}

	int _treasuresDown = 0;
	/// <summary>
	/// Counts treasures popped; it is both the PutDownTreasure objective and part of the
	/// owed-treasure sum in GetZeroCat.
	/// </summary>
	private int treasuresDown
	{
		get
		{
            return _treasuresDown;
		}
		set
		{

			_treasuresDown = value;
			SetObjectiveValue();
		}
	}

	/// <summary>
	/// Plain field with no setter, so PopCat calls SetObjectiveValue itself after incrementing it.
	/// </summary>
	private int boxesRemoved = 0;
	private float timer = 0f;
	/// <summary>
	/// Horizontal offset that centres the board; computed in StartGame.
	/// </summary>
	private float boardShiftX;

	private VectorLine testLine;
	/// <summary>
	/// Board cats indexed (col,row) with row 0 at the top; a null slot is a gap for the fall logic
	/// to fill.
	/// </summary>
	private Array2D<CatController> cats;
	private Array2D<Cell> cells;
	
	/// <summary>
	/// Mirror of the cats grid keyed by GetKey; chain and puff code works with keys and reads cats
	/// through this map.
	/// </summary>
	private Dictionary<string, CatController> catsMap = new Dictionary<string, CatController>();
	private Dictionary<string, Cell> cellsMap = new Dictionary<string, Cell>();
	
	/// <summary>
	/// Chain line objects shown for the current chain, keyed by CreateUniqueDirectionName.
	/// </summary>
	private Dictionary<string, GameObject> lines;
	private bool isCatsFalling;

	public AbstractTutorial Tutorial
	{
		get
		{
            return _tutorial;
		}
	}

	public string facebookFriendsCount { get; set; }

	public int coins { get; set; }

	int startCol, startRow, endCol, endRow;
	/// <summary>
	/// Grid position of the chain tail; new links must be adjacent to it.
	/// </summary>
	private int lastMarkedCol;
	private int lastMarkedRow;
	/// <summary>
	/// Keys in the current chain, for membership tests; linkedCats holds the same keys in drag
	/// order.
	/// </summary>
	private HashSet<string> markedCats = new HashSet<string>();
	/// <summary>
	/// One set per column of destination keys of cats still tweening; the board counts as settled
	/// only when every set is empty.
	/// </summary>
	private HashSet<string>[] catsInMotion;
    /// <summary>
    /// Supers whose line has already been expanded during shading, which stops DrawSuperLine
    /// recursing through the same super twice.
    /// </summary>
    private HashSet<string> shadedSuperCats = new HashSet<string>();
	private LinkedList<string> linkedCats = new LinkedList<string>();
	/// <summary>
	/// Keys waiting to pop, in the order Puff handles them; a key may appear more than once.
	/// </summary>
	private Queue<string> puffQueue = new Queue<string>();
    /// <summary>
    /// Entries of the form "type,index", e.g. "SuperCatHorizontal,3" for row 3; the set stops the
    /// same line from flying twice.
    /// </summary>
    private HashSet<string> superReadyToFlight = new HashSet<string>();
    private HashSet<string> puffingCats = new HashSet<string>();
	/// <summary>
	/// Line objects kept by key after being hidden, so SetLine reactivates them instead of building
	/// new ones.
	/// </summary>
	private Dictionary<string, GameObject> linesPool = new Dictionary<string, GameObject>();
	private Dictionary<string, VectorLine> vectorLinesPool = new Dictionary<string, VectorLine>();
	private int lastDiagFallAdder = 1;
	/// <summary>
	/// Editor brushes that OnPress paints with; chosen through the OnGUI buttons.
	/// </summary>
	private CatBlockType drawType;
	private CellType cellDrawType;
    /// <summary>
    /// Cats made in advance by RemoveLinkedCats, one per pending pop, and taken by GetZeroCat when
    /// refilling the top row.
    /// </summary>
    private Queue<CatController> zeroCats = new Queue<CatController>();
	/// <summary>
	/// Pending super effects keyed by the chain cat that earned them; CreateSuperCats turns each
	/// one into a super cat.
	/// </summary>
	private Dictionary<string, GameObject> superFxs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Recycled cat objects parked off-board; GenerateCat takes from here before spawning.
    /// </summary>
    private Stack<CatController> catCache = new Stack<CatController>(); 
    /// <summary>
    /// Starts as a NullTutorial so tutorial calls need no null checks; replaced in StartGame and
    /// reset in ReleaseResources.
    /// </summary>
    private AbstractTutorial _tutorial = new NullTutorial();
    /// <summary>
    /// Factories keyed by the puzzle's tutorial setting; a setting that is not a key here makes the
    /// lookup in StartGame throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, Func<AbstractTutorial>> tutorials = new Dictionary<string, Func<AbstractTutorial>>
        {
            { "tutorial1", () => new Tutorial1() },
            { "tutorial2", () => new Tutorial2() },
            { "tutorial3", () => new Tutorial3() },
            { "tutorial4", () => new Tutorial4() },
            { "tutorial1A", () => new Tutorial1A() },
            { "tutorial5", () => new Tutorial5() },
            { "tutorial6", () => new Tutorial6() },
            { typeof(TutorialTreasure).Name, () => new TutorialTreasure() }
        };

	private static GameboardController mInstance;
	public static GameboardController instance
	{
		get
		{
			// Looks up the scene object once and caches it; later calls return the cached
			// reference.
			return mInstance ?? (mInstance = FindObjectOfType(typeof(GameboardController)) as GameboardController);
		}
	}

	void Start()
	{
		// In editor auto-run mode the level starts straight away with the editor's file name.
		if (EditorController.instance.isRunOnStart)
		{
		    levelsInFile_ReadOnly = ServiceController.instance.puzzles.Keys.ToArray();
			StartGame(EditorController.instance.loadFileName);
		}
	}

	internal void StartGame(string levelName)
	{

		// Outside editor auto-run, starting costs one life; the last callback ends the run and
		// sends the player home.
		if (!EditorController.instance.isRunOnStart)
		{
		    ServiceController.instance.TryToSpendLife(1, null, () =>
		    {
                OnFinish();
                ViewModel.UI.PauseView.GoHome();
		    });
			
		}

	    var view = ViewModel.UI.GameboardUIView;
        view.IsUpBarVisible = true;
	    view.IsMovesBarVisible = true;

        this.levelName = levelName;
		isRunning = true;
		puzzle = new PuzzleJson();
        // From a stored puzzle the board size, cats and cells come from the file; otherwise the
        // empty PuzzleJson and the editor's sizes are used.
        if (isGetSizeFromFile)
		{
			puzzle = ServiceController.instance.puzzles[levelName];
            
			EditorController.instance.PuzzleSettings = puzzle.Settings;
		}

		if (isGetSizeFromFile && !string.IsNullOrEmpty(puzzle.Settings.tutorial))
		{
			_tutorial = tutorials[puzzle.Settings.tutorial]();
        }

		// Writing the sizes back keeps the editor's grid size equal to the loaded puzzle.
		cols = isGetSizeFromFile ? puzzle.Array2D._width : EditorController.instance.editorCols;
		rows = isGetSizeFromFile ? puzzle.Array2D._height : EditorController.instance.editorRows;
		EditorController.instance.editorCols = cols;
		EditorController.instance.editorRows = rows;
		
		// Runs before the grids are built, so the counters and UI start from zero for this run.
		ResetValues();
        // A 5 by 7 board caches 55 cats; the 35 board cats below are popped from this cache,
        // leaving 20 spare.
        PrepareCatCache(cols*rows + 20);
		lines = new Dictionary<string, GameObject>();
		cats = new Array2D<CatController>(cols, rows);
		cells = new Array2D<Cell>(cols, rows);
		// One motion set per column, indexed by column in SlideDown and CatOnPosition.
		catsInMotion = new HashSet<string>[cols];

		for (int col = 0; col < cols; col++)
		{
			catsInMotion[col] = new HashSet<string>();
			for (int row = 0; row < rows; row++)
			{
                CatController cat = null;

                // A stored value containing "null" leaves the slot empty; any other value is
                // parsed by enum name, and an unknown name throws.
                if (!isGetSizeFromFile || !puzzle.Array2D.Get(col, row).Contains("null"))
					cat = GenerateCat(!isGetSizeFromFile ? 0 : (CatBlockType)Enum.Parse(typeof(CatBlockType),puzzle.Array2D.Get(col, row)));

				// With no stored cell layout every cell is Normal; otherwise the cell type is
				// parsed from its stored name.
				Cell cell = puzzle.CellArray2D == null ? GenerateBoardCell(CellType.Normal) : 
				                                GenerateBoardCell(!isGetSizeFromFile ? 0 : (CellType)Enum.Parse(typeof(CellType), puzzle.CellArray2D.Get(col, row)));

				SetCatPosition(cat, col, row);
				SetCellPosition(cell, col, row);

				SetCat(col, row, cat);
				SetCell(col, row, cell);
			}
		}

		// Guarantees at least one group of three poppable cats before play starts.
		EnforceMinColorGroup();
		UpdateCellBorders();

		// Centres the board: with 5 columns and side 120, boardShiftX is -300+60 = -240, so
		// columns span -240 to 240; the vertical offset is 120*3.5-100 = 320 for 7 rows.
		boardShiftX = -side * (cols / 2f) + side / 2f;
		transform.localPosition = new Vector3(boardShiftX, side* (rows/ 2f) - 100);

		_tutorial.Init(cats);

		// These name-based repeats keep running until CancelInvoke in ReleaseResources.
		InvokeRepeating("Twitching", 5, 5);
		InvokeRepeating("Blink", 1, 4);
		InvokeRepeating("Look", 2, 8);
		InvokeRepeating("Look2", 2, 15);

        SetStaticUI();
	}

	private void ResetValues()
	{
		// Setting scores to zero also starts SetScore and SetObjectiveValue before the view values
		// are zeroed.
		scores = 0;

        ViewModel.UI.GameboardUIView.Set();
		ViewModel.UI.GameboardUIView.Score = 0;
		ViewModel.UI.GameboardUIView.ObjectiveValue = 0;

		obstaclesRemoved = 0;
		boxesRemoved = 0;
        slimesRemoved = 0;
        treasuresDown = 0;
		moves = 0;
		// Stale callbacks and effects from a previous run are dropped so they cannot fire into the
		// new board.
		superFxs.Clear();
        onCatFallFinished = null;
        onSupersCreated = null;
	}

	void OnClick()
	{
        // Any click on the board closes the tutorial modal.
        ViewModel.UI.TutorialModalView.CloseIt();
	}

	public void PreparePools()
	{
		// Spawning and despawning one of each prefab makes the pool create them ahead of play.
		PoolManager.Instance.Despawn(PoolManager.Instance.Spawn("SuperCatObject", transform));
		PoolManager.Instance.Despawn(PoolManager.Instance.Spawn(CAT_PREFAB_NAME, transform));
	}

    /// <summary>
    /// All cats are generated first and cached afterwards; caching inside the loop would let
    /// GenerateCat pop the same cat straight back.
    /// </summary>
    private void PrepareCatCache(int number)
    {
        List<CatController> list = new List<CatController>();

        for (int i = 0; i < number; i++)
            list.Add(GenerateCat(CatBlockType.Cat));

        list.ForEach(AddCatToCache);
    }

	private void SetStaticUI()
	{
		var view = ViewModel.UI.GameboardUIView;
		// Without settings the objective icon and moves bar are left as they are.
		if (puzzle.Settings == null)
			return;

		view.ObjectiveSpriteName = GetSpriteNameByType(puzzle.Settings.type);
	    // A moves setting of zero or below means no limit, so the bar is hidden.
	    view.IsMovesBarVisible = puzzle.Settings.moves > 0;
    }

	private string GetSpriteNameByType(PuzzleType type)
	{
		switch (type)
		{
			case PuzzleType.GetScore:
				return "ObjectiveReachPoints";
			case PuzzleType.RemoveBoxes:
				return "ObjectiveReachPoints";
			case PuzzleType.RemoveObstacles:
				return "Clew";
			case PuzzleType.RemoveDirt:
				return "ObjectiveRemoveDirt";
			case PuzzleType.PutDownTreasure:
				return "KittenGold";
			default:
				throw new ArgumentOutOfRangeException("type");
		}
	}

	/// <summary>
	/// A star fires only on the tick its fill crosses from below 1 to 1 or more, so each star plays
	/// once per climb.
	/// </summary>
	void TryToEmitStars(float[] prevValues, float[] currValues)
	{
		for (int i = 0; i < 3; i++)
		{
			if (prevValues[i] < 1 && currValues[i] >= 1)
				EmitStars(i);
		}
	}

	void EmitStars(int starNumber)
	{
        SoundManager.instance.PlaySound("get_star", 0.5f, 1f);
        ViewModel.UI.GameboardUIView.StarAnimations[starNumber].Play("StarComplete");
	}

	/// <summary>
	/// Counts the displayed score up 15 points every 0.05 s until it reaches scores, then snaps to
	/// it: showing 90 for 100 gives 105, then the next tick clamps to 100. With scoreGoal 1000 the
	/// stars fill at 600, 800 and 1000, so a score of 700 gives fills of 1.17, 0.5 and -0.5.
	/// </summary>
	public void SetScore()
	{
        var view = ViewModel.UI.GameboardUIView;
		if (view.Score >= scores)
		{
			view.Score = scores;
			return;
		}

		view.Score += 15;
		float firstStarValue = puzzle.Settings.scoreGoal * 0.6f;
		float otherStarValue = puzzle.Settings.scoreGoal * 0.2f;

		float[] prevValues = { view.Star1Value, view.Star2Value, view.Star3Value };



		view.Star1Value = view.Score / firstStarValue;
		view.Star2Value = (view.Score - firstStarValue) / otherStarValue;
		view.Star3Value = (view.Score - firstStarValue - otherStarValue) / otherStarValue;

        TryToEmitStars(prevValues, new[] { view.Star1Value, view.Star2Value, view.Star3Value });

        Invoke("SetScore", 0.05f);
	}

	/// <summary>
	/// Moves the objective bar 0.01 every 0.1 s toward the achieved fraction: 3 of 10 obstacles
	/// gives 0.3, reached after 30 ticks, about 3 s. Without settings nothing is shown.
	/// </summary>
	public void SetObjectiveValue()
	{
		if (puzzle == null || puzzle.Settings == null)
			return;

        var view = ViewModel.UI.GameboardUIView;
		int valueByType = GetValueByType(puzzle.Settings.type);
		float goal = puzzle.Settings.goal;

		view.GoalText = GoalTextFormat(valueByType, goal);
		// Score puzzles show only the target, not the "value/goal" text.
		if (puzzle.Settings.type == PuzzleType.GetScore)
			view.GoalText = goal.ToString();

		if (view.ObjectiveValue >= valueByType / goal)
		    return;

		view.ObjectiveValue += 0.01f;
		Invoke("SetObjectiveValue", 0.1f);
	}

	static string GoalTextFormat(int valueByType, float goal)
	{
		return valueByType + "/" + goal;
	}
   
    /// <summary>
    /// True in normal play; in editor auto-run mode only when a file name is set to load from.
    /// </summary>
    protected bool isGetSizeFromFile
    {
        get { return !EditorController.instance.isRunOnStart || !string.IsNullOrEmpty(EditorController.instance.loadFileName); }
    }

	public void Twitching()
	{
		// Picks any slot, so an empty slot simply skips this tick.
		var cat = GetCat(Random.Range(0, cols), Random.Range(0, rows));
		if (cat != null)
			cat.EarTwitching();
	}
	public void Blink()
	{
		// Blink and the two Look methods animate only cats in the current chain, and do nothing
		// when there is none.
		if (linkedCats.Count <= 0) return;
		var cat = GetCat(linkedCats.ToArray()[Random.Range(0, linkedCats.Count)]);
		if (cat != null)
			cat.RandomEyesBlinkAnimation();
	}
	public void Look()
	{
		if (linkedCats.Count <= 0) return;
		var cat = GetCat(linkedCats.ToArray()[Random.Range(0, linkedCats.Count)]);
		if (cat != null)
			cat.RandomEyesLookAnimation();
	}
	public void Look2()
	{
		if (linkedCats.Count <= 0) return;
		var cat = GetCat(linkedCats.ToArray()[Random.Range(0, linkedCats.Count)]);
		if (cat != null)
		    cat.RandomEyesLook2Animation();
    }

	/// <summary>
	/// Paints a checkerboard, GreenCell2 where col+row is even and GreenCell1 where it is odd, then
	/// rebuilds the borders. Each non-empty cell gets a side border toward an empty or off-grid
	/// neighbour. It gets an outer corner where two bordered sides meet. It gets an inner corner
	/// where neither side is bordered but the diagonal neighbour is empty or off-grid.
	/// </summary>
	private void UpdateCellBorders()
	{
		cells.ForEach((cell, col, row) =>
            {
                if (row % 2 == 0) {
                    if (col % 2 == 0)
                        cell.SetGreenCell2();
                    else
                        cell.SetGreenCell1();
                }
                else {
                    if (col % 2 != 0)
                        cell.SetGreenCell2();
                    else
                        cell.SetGreenCell1();
                }

                cell.DisableBorders();
                // Empty cells get colour but no borders of their own.
                if (cell.CellType == CellType.Empty) return;
                bool borderUp = SetBorder(col, row - 1, cell, BorderType.Up);
                bool borderDown = SetBorder(col, row + 1, cell, BorderType.Down);
                bool borderLeft = SetBorder(col - 1, row, cell, BorderType.Left);
                bool borderRight = SetBorder(col + 1, row, cell, BorderType.Right);

                // Corner SetBorder calls are made only for their side effect; their return value
                // is ignored.
                if (borderLeft && borderUp)
                    SetBorder(col - 1, row - 1, cell, BorderType.LeftUpOut);

                if (borderRight && borderDown)
                    SetBorder(col + 1, row + 1, cell, BorderType.RightDownOut);

                if (borderLeft && borderDown)
                    SetBorder(col - 1, row + 1, cell, BorderType.LeftDownOut);

                if (borderRight && borderUp)
                    SetBorder(col + 1, row - 1, cell, BorderType.RightUpOut);

                if (!borderLeft && !borderUp)
                    SetBorder(col - 1, row - 1, cell, BorderType.LeftUpIn);

                if (!borderRight && !borderDown)
                    SetBorder(col + 1, row + 1, cell, BorderType.RightDownIn);

                if (!borderLeft && !borderDown)
                    SetBorder(col - 1, row + 1, cell, BorderType.LeftDownIn);

                if (!borderRight && !borderUp)
                    SetBorder(col + 1, row - 1, cell, BorderType.RightUpIn);
            }
		);
	}

	/// <summary>
	/// Enables the border and returns true when the neighbour at (col,row) is off-grid or Empty;
	/// otherwise it leaves the cell unchanged.
	/// </summary>
	private bool SetBorder(int col, int row, Cell cell, BorderType type)
	{
        var c = IsOnGrid(col, row) ? GetCell(col, row) : null;
        if (c == null || c.CellType == CellType.Empty)
		{
			cell.EnableBorder(type);
			return true;
		}
		return false;
	}

	void OnGUI()
	{
		// The whole debug overlay appears only in editor mode.
		if (!EditorController.instance.isEditor)
		{
			return;
		}
		GUI.Label(new Rect(10, 10, 150, 20), "Scores: " + scores);
		GUI.Label(new Rect(10, 30, 150, 20), "Moves: " + moves);
		GUI.Label(new Rect(10, 50, 150, 20), "Obst. removed: " + obstaclesRemoved);
		GUI.Label(new Rect(10, 70, 150, 20), "Boxes removed: " + boxesRemoved);
		GUI.Label(new Rect(10, 90, 150, 20), "Slimes removed: " + slimesRemoved);
		GUI.Label(new Rect(10, 130, 1000, 20), "FB friends count: " + facebookFriendsCount);
		GUI.Label(new Rect(10, 150, 1000, 20), "VK friends count: " + facebookFriendsCount);
		GUI.Label(new Rect(10, 170, 1000, 20), "Coins: " + coins);

		// On Android it also draws test buttons for social login and logout, a purchase, a friends
		// request and quitting.
		if (Application.platform == RuntimePlatform.Android)
		{
            if (GUI.Button(new Rect(Screen.width - 150, 50, 150, 50), "FB Logout"))
		    {
		        ServiceController.instance.SocialNetworkLogout();
		    }
			if (GUI.Button(new Rect(Screen.width - 150, 150, 150, 50), "FB Login"))
		    {
				FacebookAndroid.login ();
		    }
			if (GUI.Button(new Rect(Screen.width - 150, 250, 150, 50), "Buy 140 coins"))
		    {
				GoogleIAB.purchaseProduct ("com.meldefen.catdream.140coins");
		    }
			if (GUI.Button(new Rect(Screen.width - 150, 350, 150, 50), "VK Login"))
		    {
				AndroidJavaClass jc = new AndroidJavaClass("com.example.Prime31ActivitySharing.UnityPlayerActivityProxy");
				jc.CallStatic("authorizeVK");
		    }
			if (GUI.Button(new Rect(Screen.width - 150, 450, 150, 50), "VK Login"))
		    {
				AndroidJavaClass jc = new AndroidJavaClass("com.example.Prime31ActivitySharing.UnityPlayerActivityProxy");
				jc.CallStatic<string>("getFriends");
		    }
			if (GUI.Button(new Rect(Screen.width - 150, 550, 150, 50), "Quit"))
		    {
				Application.Quit();
		    }

		}

		// The brush and save panels need both the Unity editor and editor mode.
		if (!Application.isEditor)
			return;

		if (!EditorController.instance.isEditor)
			return;

		const int margin = 10;

		// Panels sit 10 units above the bottom edge; with a screen height of 800 their top is at
		// 670.
		int panelY = Screen.height - 10 - 120;
			GUI.Box(new Rect(10, panelY, 175, 120), drawType.ToString() + " - " + cellDrawType);
		if (GUI.Button(new Rect(margin + 10, panelY + 20, 80, 20), "Cats"))
			drawType = CatBlockType.Cat;
		if (GUI.Button(new Rect(margin + 10 + 90, panelY + 20, 80, 20), "Obstacle"))
			drawType = CatBlockType.Obstacle;
		if (GUI.Button(new Rect(margin + 10, panelY + 40, 80, 20), "Bg Empty"))
		{
			cellDrawType = CellType.Empty;
			drawType = CatBlockType.Cat;
		}
		if (GUI.Button(new Rect(margin + 10 + 90, panelY + 40, 80, 20), "CatInBox"))
			drawType = CatBlockType.CatInBox;
		if (GUI.Button(new Rect(margin + 10, panelY + 20 + 40, 80, 20), "Bg Slime"))
			cellDrawType = CellType.Slime;
		if (GUI.Button(new Rect(margin + 10 + 90, panelY + 20 + 40, 80, 20), "Bg Normal"))
			cellDrawType = CellType.Normal;
		if (GUI.Button(new Rect(margin + 10, panelY + 20 + 60, 80, 20), "CatNone"))
			drawType = CatBlockType.None;
		if (GUI.Button(new Rect(margin + 10 + 90, panelY + 20 + 60, 80, 20), "CatTreasure"))
			drawType = CatBlockType.Treasure;

        GUI.Box(new Rect(Screen.width - 175 - 10, panelY, 175, 120), EditorController.instance.PuzzleSettings.name + " ");
        GUI.Label(new Rect(Screen.width - 175, panelY + 20, 175, 20), "Type: " + EditorController.instance.PuzzleSettings.type.ToString());
        GUI.Label(new Rect(Screen.width - 175, panelY + 40, 175, 20), "Goal: " + EditorController.instance.PuzzleSettings.goal);
        GUI.Label(new Rect(Screen.width - 175, panelY + 60, 80, 175), "Moves: " + EditorController.instance.PuzzleSettings.moves);
        
	    // The button reads Update when the puzzle name already exists in the loaded collection.
	    var saveText = ServiceController.instance.puzzles.ContainsKey(EditorController.instance.PuzzleSettings.name) ? "Update" : "Save";
		if (GUI.Button(new Rect(Screen.width - 175, panelY + 90, 80, 20), saveText))
		{
			if (SavePuzzle())
			{
				Debug.Log("\"" + EditorController.instance.PuzzleSettings.name + "\" is saved.");
			}
		}
	}

	/// <summary>
	/// Snapshots the current cats, cells and editor settings under the settings name, replacing any
	/// entry with that name, then writes the whole collection out. An empty name saves nothing and
	/// returns false.
	/// </summary>
	private bool SavePuzzle()
	{
		if (string.IsNullOrEmpty(EditorController.instance.PuzzleSettings.name))
		{
			Debug.Log("Can't save. File name is empty!");
			return false;
		}

		var saveJson = new PuzzleJson(cats, cells, EditorController.instance.PuzzleSettings);

		if (ServiceController.instance.puzzles.ContainsKey(EditorController.instance.PuzzleSettings.name))
		{
			Debug.Log("Puzzle " + EditorController.instance.PuzzleSettings.name + " updated");
            ServiceController.instance.puzzles.Remove(EditorController.instance.PuzzleSettings.name);
		}
        ServiceController.instance.puzzles.Add(EditorController.instance.PuzzleSettings.name, saveJson);
	    Assets.Scripts.IO.IOUtils.SaveSettings(ServiceController.instance.puzzles);

		return true;
	}

	private void SetCatPosition(CatController cat, int col, int row)
	{
		// A null cat, an empty slot, is skipped so callers need no check.
		if (cat == null) return;
		cat.gameObject.transform.localPosition = GetPosition(col, row);
	}

	private void SetCellPosition(Cell cell, int col, int row)
	{
		var pos = GetPosition(col, row);
		// Cells take z 1, while cats keep the z of 0 that GetPosition gives.
		cell.GameObject.transform.localPosition = new Vector3(pos.x, pos.y, 1);
	}

	Cell GenerateBoardCell(CellType type)
	{
		// Cells come from the pool at the local origin; SetCellPosition moves them into place.
		var cell = new Cell(PoolManager.Instance.SpawnAndSet("BoardCellGreen", transform, new Vector3(0,0)), type);
		cell.UpdateView();
		return cell;
	}

	/// <summary>
	/// Reuses a cached cat when there is one, otherwise spawns a new one at x -1000. Either way the
	/// type is reset and a fresh colour is drawn from the puzzle's colour weights, so cached cats
	/// never keep their old colour.
	/// </summary>
	CatController GenerateCat(CatBlockType type)
	{
        var cat = catCache.Count > 0
            ? catCache.Pop()
            : PoolManager.Instance.SpawnAndSet(CAT_PREFAB_NAME, transform, new Vector3(-1000, 0, 0)).GetComponent<CatController>();

        cat.InitCatController(type, RandomUtils.Random(CatController.COLOR_LIST, EditorController.instance.PuzzleSettings.GetColorWeight));
		cat.UpdateView();
		return cat;
	}

	public Vector3 GetPosition(int col, int row)
	{
		return new Vector3( col * side , -row * side );
	}

	/// <summary>
	/// Same position as the (col,row) overload, using coordinates parsed from a "col:row" key.
	/// </summary>
	public Vector3 GetPosition(string key)
	{
		return new Vector3(GetColByKey(key) * side, -GetRowByKey(key) * side);
	}

	/// <summary>
	/// Shows the chain segment between two cats, reusing a pooled line with the same key if one
	/// exists. Otherwise it builds a 3D vector line and finds its object by the name "Vector
	/// SetLine3D" to reparent it under "Lines", so that name must be unique at that moment. Width
	/// is 36 in the editor, else 5.625% of screen height, 60.75 at 1080 pixels.
	/// </summary>
	void SetLine(Vector3 posA, Vector3 posB, int aCol, int aRow, int bCol, int bRow)
	{
		string lineKey = CreateUniqueDirectionName(aCol, aRow, bCol, bRow);
		if (linesPool.ContainsKey(lineKey))
		{
			linesPool[lineKey].SetActive(true);
			lines.Add(lineKey, linesPool[lineKey]);
			return;
		}

		VectorLine line = VectorLine.SetLine3D(Color.green, posA, posB);
		line.material = testMaterial;
		line.lineWidth = Application.isEditor ? 36 : 0.05625f * Screen.height;
		testLine = line;
		vectorLinesPool.Add(lineKey, line);

		var lineObj = GameObject.Find("Vector SetLine3D");
		lineObj.transform.parent = GameObject.Find("Lines").transform;
		lineObj.layer = 8;
		var oldPos = lineObj.transform.localPosition;
		lineObj.transform.localPosition = new Vector3(oldPos.x, oldPos.y, 0);

		// Renaming to the key frees the default name for the next new line and lets RemoveLine
		// find segments by key.
		lineObj.name = lineKey;
		lineObj.tag = "Line";
		lines.Add(lineObj.name, lineObj);
		linesPool.Add(lineObj.name, lineObj);
	}

	/// <summary>
	/// Builds a direction-sensitive key: linking (1,2) to (2,3) gives "1:2-2:3", which differs from
	/// the reverse "2:3-1:2".
	/// </summary>
	private static string CreateUniqueDirectionName(int aCol, int aRow, int bCol, int bRow)
	{
		var A = new Vector3(aCol, aRow);
		var B = new Vector3(bCol, bRow);

		return A.x + ":" + A.y + "-" + B.x + ":" + B.y;
	}

	/// <summary>
	/// Outside editor mode a press on the grid starts a chain at the pressed cat, and any release
	/// ends the chain through RemoveLinkedCats, on or off the grid. In editor mode a press paints
	/// the brush types instead.
	/// </summary>
	void OnPress(bool isDown)
	{
		if (!isRunning) return;
		var col = GetCol();
		var row = GetRow();

		if (EditorController.instance.isEditor && isDown)
		{
			if (!IsOnGrid(col, row)) return;
			ChangeCatType(col, row, drawType, cellDrawType);
			return;
		}

		if (EditorController.instance.isEditor) return;

		if (isDown)
		{
			if (!IsOnGrid(col, row)) return;

			startCol = GetCol();
			startRow = GetRow();
			SetLastMarked(startCol, startRow);
		}
		else
		{
			endCol = GetCol();
			endRow = GetRow();

			RemoveLinkedCats();
		}
	}

    /// <summary>
    /// Shows the helper when its controller allows it for this level and move count.
    /// </summary>
    private void tryToShowDrWalrus()
    {
        if (DrWalrusController.canIShow(levelName, moves))
            DrWalrusController.instance.show();
    }

	/// <summary>
	/// Editor paint: an empty slot first gets a new cat so the brush has something to change. The
	/// None brush unmaps the cat from the grid, leaving its object in the scene. An Empty cell
	/// forces the cat to None and rebuilds the borders. Goals are recounted after every stroke.
	/// </summary>
	private void ChangeCatType(int col, int row, CatBlockType catBlockType, CellType cellType)
	{
		var cat = GetCat(col, row);
		if (cat == null)
		{
			cat = GenerateCat(CatBlockType.Cat);
			SetCatPosition(cat, col, row);
			SetCat(col, row, cat);
		}
		cat.CatBlockType = catBlockType;
		cat.UpdateView();

		if (catBlockType == CatBlockType.None)
			RemoveCat(col, row);

		var cell = GetCell(col, row);
		cell.CellType = cellType;
		cell.UpdateView();

		if (cellType == CellType.Empty)
		{
			cat.CatBlockType = CatBlockType.None;
			cat.UpdateView();
			UpdateCellBorders();
		}

		UpdateEditorGoals();
	}

	/// <summary>
	/// Recounts goals only for count-based puzzle types; score and box goals stay as set, and
	/// disableAutoCount turns recounting off.
	/// </summary>
	private void UpdateEditorGoals()
	{
		if (EditorController.instance.disableAutoCount)
			return;

		switch (EditorController.instance.PuzzleSettings.type)
		{
			case PuzzleType.GetScore:
				break;
			case PuzzleType.RemoveBoxes:
				break;
			case PuzzleType.PutDownTreasure:
				EditorController.instance.PuzzleSettings.goal = CountCats(CatBlockType.Treasure);
				break;
			case PuzzleType.RemoveObstacles:
				EditorController.instance.PuzzleSettings.goal = CountCats(CatBlockType.Obstacle);
				break;
			case PuzzleType.RemoveDirt:
				EditorController.instance.PuzzleSettings.goal = CountCells(CellType.Slime);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	private int CountCells(CellType cellType)
	{
		int count = 0;
		cells.ForEach((cell, col, row) => count = cell.CellType == cellType ? count + 1 : count);
		return count;
	}

	private int CountCellsInCol(CellType cellType, int column)
	{
		int count = 0;
		// Counts matching cells in one column only, used to keep treasures out of columns with
		// empty cells.
		cells.ForEach((cell, col, row) => count = col == column && cell.CellType == cellType ? count + 1 : count);
		return count;
	}

	/// <summary>
	/// Null slots are skipped, so gaps never count as any type.
	/// </summary>
	private int CountCats(CatBlockType catType)
	{
		int count = 0;
		cats.ForEach((cat, col, row) =>
		{
			if (cat == null)
				return;
			count = cat.CatBlockType == catType ? count + 1 : count;
		});
		return count;
	}

	/// <summary>
	/// Drives settling. Every column first falls straight down; a column where nothing moved tries
	/// a diagonal slide. Once no column moved and no tween is running, the board has settled. Only
	/// then do the tutorial events, the minimum-group check, the treasure pop or win check, and the
	/// one-shot callback run.
	/// </summary>
	void CatsFall()
	{
		var cols = new HashSet<int>();
		for (int col = 0; col < this.cols; col++)
		{
			if (CatsFallColumn(col))
				cols.Add(col);
		}
		if (cols.Count == 0 && !AreThereCatsInMotion())
		{
			_tutorial.onPop();
            _tutorial.onTutorialEvent(TutorialEvent.Pop);
            EnforceMinColorGroup();
			// A popped treasure starts another fall, so the win check waits until that fall
			// settles.
			if (!TryToPopTreasure())
				CheckWinState();
            // The callback runs once; it may set the next one.
            var onFinished = onCatFallFinished;
            onCatFallFinished = null;
            if (onFinished != null)
                onFinished();
		}

		for (int col = 0; col < this.cols; col++)
		{
			if (cols.Contains(col))
				continue;
			CatsBatchDiagFall(col);
		}
	}

	/// <summary>
	/// The first pass looks for any three same-colour normal cats linked through their eight
	/// neighbours. If none exists, the second pass finds two linked same-colour cats and recolours
	/// a normal neighbour of the second to match, so play can always continue.
	/// </summary>
	private void EnforceMinColorGroup()
	{
		bool hasColorToPop = false;
		cats.ForEach((cat, col, row) =>
		{
			if (hasColorToPop || !IsItNormalCat(cat, GetCell(col, row)))
				return;
			var usedCats = new HashSet<CatController>{cat};
			hasColorToPop = CheckCat(new Vector2(col, row), cat.Color, usedCats) || hasColorToPop;
		});

		if (!hasColorToPop)
		{
			cats.ForEach((cat, col, row) =>
			{
				if (hasColorToPop || !IsItNormalCat(cat, GetCell(col, row)))
					return;
				var usedCats = new HashSet<CatController> { cat };
				hasColorToPop = CheckCatToAdd(new Vector2(col, row), cat.Color, usedCats);
			});
		}

	}

	/// <summary>
	/// Walks from pos and grows usedCats, which holds the start cat, by one matching neighbour per
	/// step. It returns true at three: red at (0,0), (1,1) and (2,1) succeeds. Only the first
	/// matching neighbour is followed at each step, with no backtracking.
	/// </summary>
	private bool CheckCat(Vector2 pos, CatColor color, HashSet<CatController> usedCats)
	{
		var checkArea = GetNeighbours(pos);
		foreach (var vector2 in checkArea)
		{
			var neighbourCat = GetCat(vector2);
			var neighbourCell = GetCell(vector2);
			if (CheckCatConnect(neighbourCat, neighbourCell, usedCats, color))
			{
				if (usedCats.Count == 3)
					return true;
				return CheckCat(vector2, color, usedCats);
			}
		}

		return false;
	}

	/// <summary>
	/// Works like CheckCat, but when the walk reaches its second cat it asks AddOneMore to recolour
	/// a third; without one it continues the walk from that cat.
	/// </summary>
	private bool CheckCatToAdd(Vector2 pos, CatColor color, HashSet<CatController> usedCats)
	{
		var checkArea = GetNeighbours(pos);
		foreach (var vector2 in checkArea)
		{
			var neighbourCat = GetCat(vector2);
			var neighbourCell = GetCell(vector2);

			if (CheckCatConnect(neighbourCat, neighbourCell, usedCats, color))
			{
				if (usedCats.Count == 2 && AddOneMore(vector2, color, usedCats))
					return true;
				return CheckCatToAdd(vector2, color, usedCats);
			}
		}
		return false;
	}

	/// <summary>
	/// Recolours the first normal neighbour of pos that is not already in usedCats, whatever its
	/// colour, and returns whether one was found.
	/// </summary>
	private bool AddOneMore(Vector2 pos, CatColor color, HashSet<CatController> usedCats)
	{
		var checkArea = GetNeighbours(pos);
		foreach (var vector2 in checkArea)
		{
			var neighbourCat = GetCat(vector2);
			var neighbourCell = GetCell(vector2);
			if (IsItNormalCat(neighbourCat, neighbourCell) && !usedCats.Contains(neighbourCat))
			{
				neighbourCat.Color = color;
				neighbourCat.UpdateView();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns all eight surrounding positions, including off-grid ones; GetCat and GetCell return
	/// null for those.
	/// </summary>
	private static IEnumerable<Vector2> GetNeighbours(Vector2 pos)
	{
		var topLeft = new Vector2(pos.x - 1, pos.y - 1);
		var topMiddle = new Vector2(pos.x, pos.y - 1);
		var topRight = new Vector2(pos.x + 1, pos.y - 1);
		var middleRight = new Vector2(pos.x + 1, pos.y);
		var bottomRight = new Vector2(pos.x + 1, pos.y + 1);
		var bottomMiddle = new Vector2(pos.x, pos.y + 1);
		var bottomLeft = new Vector2(pos.x - 1, pos.y + 1);
		var middleLeft = new Vector2(pos.x - 1, pos.y);
		Vector2[] checkArea = {topLeft, topMiddle, topRight, middleRight, bottomRight, bottomMiddle, bottomLeft, middleLeft};
		return checkArea;
	}

	/// <summary>
	/// A match is added to usedCats as a side effect, so each check also claims the cat for the
	/// walk.
	/// </summary>
	private bool CheckCatConnect(CatController cat, Cell cell, HashSet<CatController> usedCats, CatColor color)
	{
		if (IsItNormalCat(cat, cell) && !usedCats.Contains(cat) && cat.Color == color)
		{
			usedCats.Add(cat);
			return true;
		}
		return false;
	}

	static bool IsItNormalCat(CatController cat, Cell cell)
	{
		// A cat is normal when it exists, can be linked, and is not static on its cell.
		return cat != null && cat.IsCanBeLinked() && !cat.IsStatic(cell);
	}

	/// <summary>
	/// Only for treasure puzzles: each treasure in the bottom row is popped on its own without
	/// costing a move. Returns true when any was popped.
	/// </summary>
	private bool TryToPopTreasure()
	{
		if (puzzle.Settings.type != PuzzleType.PutDownTreasure)
			return false;
		bool foundTreasure = false;
		cats.ForEach((cat, col, row) =>
		{
			if (row == rows - 1 && cat != null && cat.CatBlockType == CatBlockType.Treasure)
			{
				linkedCats.AddLast(GetKey(col, row));
				RemoveLinkedCats(false);
				foundTreasure = true;
			}
		});
		return foundTreasure;
	}

	private void CheckWinState()
	{
		if (!isRunning)
			return;
		// Reaching the goal wins even when the last move has just been used.
		var valueByType = GetValueByType(puzzle.Settings.type);

		if (valueByType >= puzzle.Settings.goal)
		{
			OnWin();
			return;
		}

		// A negative moves setting means unlimited moves, so running out is not checked.
		if (puzzle.Settings.moves < 0)
			return;

		if (ViewModel.UI.GameboardUIView.Moves <= 0)
		{
			OnOutOfMoves();
		}
	}

	private void OnOutOfMoves()
	{
		OnFinish();
		ViewModel.UI.OutOfMovesView.Open();
		outOfMovesAnim.Play("OutOfMovesPopup");
	}

	void OnFinish()
	{
		isRunning = false;
        ViewModel.UI.TutorialView.CloseIt();
	}

    public void OnPause()
    {
        isRunning = false;
        ViewModel.UI.PauseView.Open();
    }

    public void OnResume()
    {
        isRunning = true;
        ViewModel.UI.PauseView.CloseIt();
    }

	void OnWin()
	{
		OnFinish();

        // Plays the row shake first; the level-complete sequence starts only when the shake
        // reaches the last row.
        RunShake(StartLevelCompleteAnimation);
    }

    /// <summary>
    /// ShakeCatRow animates row 0 at once and schedules the rest, so for any board with rows the
    /// callback is stored before it is read.
    /// </summary>
    private void RunShake(Action onFinished)
    {
        shakeRow = 0;
        SoundManager.instance.PlaySound("level_complete", 1f, 1f);
        ShakeCatRow();
        onCatShakeFinished = onFinished;
    }

    /// <summary>
    /// Every 0.1 s it picks three distinct random columns and makes the cats there in the current
    /// row jump; 7 rows take about 0.7 s. Picking three distinct columns needs a board at least
    /// three columns wide.
    /// </summary>
    void ShakeCatRow()
    {
        if (shakeRow >= rows)
        {
            if (onCatShakeFinished != null) onCatShakeFinished();
            return;
        }
        var randomNumbers = new HashSet<int>();
        while (randomNumbers.Count < 3)
        {
            var i = Random.Range(0, cols);
            if (!randomNumbers.Contains(i))
                randomNumbers.Add(i);
        }
		cats.ForEach((cat, col, row) =>
			{
				if (row == shakeRow && cat != null && randomNumbers.Contains(col))
				{
		            cat.Animation.Play("CatJumps");
				}
			}
		);
		shakeRow++;
		Invoke("ShakeCatRow", 0.1f);
	}

	/// <summary>
	/// Chains the win sequence: level-complete animation, pop every super on the board, then either
	/// the bonus animation that turns leftover moves into supers, or the win view straight away.
	/// </summary>
	void StartLevelCompleteAnimation()
	{
		levelCompleteAnimation.gameObject.SetActive(true);
		levelCompleteAnimation.Play("LevelCompleteViewAnim");

		LevelCompleteController.instance.onFinished = () =>
		{
			PopAllSuperCats(() =>
			{
				movesLeft = puzzle.Settings.moves - moves;
				if (movesLeft > 0)
				{
					purrpriseAnimation.gameObject.SetActive(true);
					purrpriseAnimation.Play("PurrrpriseAnim");
					PurrpriseController.instance.onFinished = () => PopAllSuperCats(SpendMovesToSupers);
				}
				else
				    OpenWinView(TryToUpdateHighScore());
			});
		};
	}

	/// <summary>
	/// Creates the save entries if needed and stores the score only when it beats the old best. It
	/// saves in either case and returns whether it was a new best.
	/// </summary>
	private bool TryToUpdateHighScore()
	{
		var save = ServiceController.instance.save;
		if (save.levels == null)
			save.levels = new Dictionary<string, LevelStats>();
		if (!save.levels.ContainsKey(levelName))
			save.levels.Add(levelName, new LevelStats());
		var levelStat = save.levels[levelName];
		var isHighscore = levelStat.highScore < scores;
		levelStat.highScore = isHighscore ? scores : levelStat.highScore;
        ServiceController.instance.SaveGame(true);
		return isHighscore;
	}

	/// <summary>
	/// Moves still to be turned into supers during the win sequence; set once the board's supers
	/// are popped.
	/// </summary>
	int movesLeft;
	/// <summary>
	/// Spends leftover moves in rounds of at most three supers: 7 moves give rounds of 3, 3 and 1,
	/// then the win view. Each round's effects start at the moves bar and fly to random cats. When
	/// they land, the moves are charged, the supers are popped, and the method calls itself again.
	/// </summary>
	private void SpendMovesToSupers()
	{
		if (movesLeft > 0)
		{
		    var superCount = movesLeft > 3 ? 3 : movesLeft;
			for (var i = 0; i < superCount; i++)
			{
			    // Keys (0,0), (1,0) and (2,0) serve only as distinct effect keys and starting
			    // cats; CreateSuperCats picks the real targets.
			    AddSuperFX(GetKey(i, 0), MovesBarController.instance.transform.position);
			}
			CreateSuperCats();
            onSupersCreated = () =>
            {
                movesLeft -= superCount;
                // Charging the moves here makes the moves bar count down as each round lands.
                moves += superCount;
                PopAllSuperCats(SpendMovesToSupers);
            };
		}
		else
		    OpenWinView(TryToUpdateHighScore());
	}

	/// <summary>
	/// Queues every cell in every super's row or column and pops them without costing a move. The
	/// callback runs at once when there are no supers, otherwise after the fall settles.
	/// </summary>
	private void PopAllSuperCats(Action onFinished)
	{
		linkedCats.Clear();
		AddSuperAffectedToLinked(GetAllSuperCats());
	    if (linkedCats.Count == 0)
	    {
	        onFinished();
            return;
	    }
        RemoveLinkedCats(false);
		onCatFallFinished = onFinished;
	}
	/// <summary>
	/// A horizontal super claims every non-empty cell in its row and a vertical one every non-empty
	/// cell in its column; cells already linked are skipped. Each super also records a flight entry
	/// for RemoveLinkedCats.
	/// </summary>
	private void AddSuperAffectedToLinked(List<string> supers)
	{
	    supers.ForEach((key) =>
	    {
            var superCat = GetCat(key);
	        cats.ForEach((cat, col, row) =>
	        {
				if(cat == null)
					return;
	            if (GetCell(col, row).CellType == CellType.Empty)
	                return;
	            if (linkedCats.Contains(GetKey(col, row)))
	                return;

	            if ((superCat.CatBlockType == CatBlockType.SuperCatHorizontal && row == GetRowByKey(key)))
	                linkedCats.AddLast(GetKey(col, row));
	            if ((superCat.CatBlockType == CatBlockType.SuperCatVertical && col == GetColByKey(key)))
	                linkedCats.AddLast(GetKey(col, row));
	        });
            // For a vertical super at (2,5) this adds "SuperCatVertical,2"; for a horizontal one
            // it adds "SuperCatHorizontal,5".
            superReadyToFlight.Add(string.Join(",", new[]{ superCat.CatBlockType.ToString(), (superCat.CatBlockType == CatBlockType.SuperCatHorizontal ? GetRowByKey(key) : GetColByKey(key)).ToString()}));
	    });
	}

	private List<string> GetAllSuperCats()
	{
		List<string> supers = new List<string>();
		cats.ForEach((cat, col, row) =>
		{
		    if (cat != null && cat.IsSuper())
		        supers.Add(GetKey(col, row));
		});
	    return supers;
	}

	private void OpenWinView(bool isNewHighScore)
	{
		ViewModel.UI.WinView.Open(levelName, scores, isNewHighScore);
		winViewAnim.Play("WinViewAnim");
		WinViewController.instance.onFinished = () =>
		{
			winViewAnim.Play("WinViewCatCheersAnim");
		};
	}

	/// <summary>
	/// Maps each puzzle type to the counter its goal is measured against; score and box puzzles
	/// share an icon but not a counter.
	/// </summary>
	int GetValueByType(PuzzleType type)
	{
		switch (type) {
			case PuzzleType.GetScore:
				return scores;
			case PuzzleType.RemoveBoxes:
				return boxesRemoved;
			case PuzzleType.RemoveObstacles:
				return obstaclesRemoved;
			case PuzzleType.RemoveDirt:
				return slimesRemoved;
			case PuzzleType.PutDownTreasure:
				return treasuresDown;
			default:
				throw new ArgumentOutOfRangeException("type");
		}
	}

	bool AreThereCatsInMotion()
	{
		// True while any column still has a cat tweening.
		return catsInMotion.Count(set => set.Count != 0) > 0;
	}

	/// <summary>
	/// Scans a column top to bottom. Each gap pulls the cats between the last static cat and the
	/// gap down one row, so static cats hold up everything above them. The counter makes later
	/// refills start higher above the board: the first at visual row -1, the second at -2.
	/// </summary>
	bool CatsFallColumn(int col)
	{
		int zeroCatVisibleRowCounter = 0, topStatic = 0;
		bool fell = false;

		for (int row = 0; row < rows; row++)
		{
			if (GetCat(col, row) == null)
				fell = FallCatsAboveGap(col, topStatic, row, ++zeroCatVisibleRowCounter);
			else if (GetCat(col, row).IsStatic(GetCell(col, row)))
				topStatic = row + 1;
		}

		return fell;
	}

	/// <summary>
	/// Moves each non-static cat from row2-1 up to row1 down one slot, bottom first, so every cat
	/// lands in the slot just vacated. When row 0 empties, or the gap itself is row 0, a new cat
	/// enters at the top.
	/// </summary>
	private bool FallCatsAboveGap(int col, int row1, int row2, int count)
	{
		var didMove = false;
		if(row2 == 0)
			GenerateZeroCat(col, -1);
		for (int row = row2 - 1; row >= row1; row--)
		{
			var catController = GetCat(col, row);
			if (catController == null)
				continue;

			if (catController.IsStatic(GetCell(col, row)))
				continue;

			didMove = true;
			RemoveCat(col, row);
			SetCat(col, row + 1, catController);
			SlideDown(catController, col, row + 1);
			if (row == 0)
				GenerateZeroCat(col, -count);
		}
		return didMove;
	}

	/// <summary>
	/// The cat takes grid slot (col,0) at once but is drawn at visibleRow above the board, then
	/// tweens down.
	/// </summary>
	private void GenerateZeroCat(int col, int visibleRow)
	{
		var catController = GetZeroCat(col);
		SetCat(col, 0, catController);
		SetCatPosition(catController, col, visibleRow);
		SlideDown(catController, col, 0);
	}

	/// <summary>
	/// Uses a pre-made cat when available. In treasure puzzles the treasures owed are goal minus
	/// those on the board minus those already down: goal 3 with 1 down and none on the board owes
	/// 2, so the new cat becomes a treasure. With one treasure already on the board, a second
	/// appears only after more than half the moves are used, for example after 10 of 20. Columns
	/// with empty cells never get one.
	/// </summary>
	private CatController GetZeroCat(int col)
	{
		CatController cat = zeroCats.Count == 0 ? GenerateCat(CatBlockType.Cat) : zeroCats.Dequeue();
			
		if (puzzle.Settings.type == PuzzleType.PutDownTreasure)
		{
			var treasuresOnBoard = CountCats(CatBlockType.Treasure);
			var emptyCellsInCol = CountCellsInCol(CellType.Empty, col);
			var treasuresOwed = puzzle.Settings.goal - treasuresOnBoard - treasuresDown;

			if (treasuresOwed > 0 && treasuresOnBoard == 0 && emptyCellsInCol == 0)
			{
				cat.CatBlockType = CatBlockType.Treasure;
				cat.UpdateView();
			}
			else if (treasuresOwed > 0 && treasuresOnBoard == 1 && emptyCellsInCol == 0 && moves > puzzle.Settings.moves / 2)
			{
				cat.CatBlockType = CatBlockType.Treasure;
				cat.UpdateView();
			}
		}
		return cat;
	}

	/// <summary>
	/// Tween length follows drop distance: from y -120 to -480 is 3 cells, so 3*slideSpeed seconds.
	/// Clearing onFinished stops a reused tween firing the previous target's callback. The
	/// destination key marks the column as moving until the cat lands.
	/// </summary>
	private void SlideDown(CatController cat, int col, int row)
	{
		var tween = UITweener.Begin<TweenPosition>(cat.gameObject, 1);
		tween.from = cat.gameObject.transform.localPosition;
		tween.to = GetPosition(col, row);
		tween.duration = (tween.from.y - tween.to.y) / side * slideSpeed;
		tween.onFinished.Clear();
		tween.onFinished.Add(new EventDelegate(() => CatOnPosition(cat.gameObject, col, row)));
		catsInMotion[col].Add(GetKey(col, row));
	}

	/// <summary>
	/// Only the last cat landing in a column resumes diagonal sliding and the full fall; earlier
	/// landings just play the drop sound.
	/// </summary>
	private void CatOnPosition(GameObject catObject, int col, int row)
	{
		catsInMotion[col].Remove(GetKey(col, row));

		if (catsInMotion[col].Count != 0)
		{
			SoundManager.instance.PlaySound("cat_drop", 1f, 1f);
			return;
		}
		CatsBatchDiagFall(col);
		CatsFall();
	}

	void CatsBatchDiagFall(int col)
	{
		// A column outside the grid is ignored, so callers can pass col-1 freely.
		if (!IsOnGrid(col, 0))
			return;
		CatsDiagFall(col, -1);
		CatsDiagFall(col, 1);
	}

	/// <summary>
	/// Scans the column bottom up and slides the first eligible cat into the empty slot one row
	/// down and one column across. It then refalls the source column, retries the column to its
	/// left, and returns, so each call moves at most one cat. Static cats, treasures, and cats with
	/// a moving cat at the same or a lower row stay put.
	/// </summary>
	void CatsDiagFall(int col, int adder)
	{
		lastDiagFallAdder = adder;
		if (!IsOnGrid(col + adder, 0))
			return;
		for (int row = rows - 1; row >= 0; row--)
		{
			var catController = GetCat(col, row);
			if (catController == null) continue;
			if (catController.IsStatic(GetCell(col, row))) continue;
			if (catController.CatBlockType == CatBlockType.Treasure) continue;
			if (CatsInMotionHereOrHigher(col, row)) continue;

			var colWithShift = col + adder;
			var rowWithShift = row + 1;

			if (IsOnGrid(colWithShift, rowWithShift) && GetCat(colWithShift, rowWithShift) == null)
			{
				RemoveCat(col, row);
				SetCat(colWithShift, rowWithShift, catController);
				SlideDown(catController, colWithShift, rowWithShift);
				CatsFallColumn(col);
				CatsBatchDiagFall(col - 1);
				return;
			}
		}
	}

	private bool CatsInMotionHereOrHigher(int col, int testRow)
	{
		// True if any cat tweening in the column lands at testRow or at a greater row index,
		// further down the board.
		return catsInMotion[col].Aggregate(false, (current, key) => current | GetRowByKey(key) >= testRow);
	}

	private bool IsOnGrid(int col, int row)
	{
		return col >= 0 && row >= 0 && col < cols && row < rows;
	}

    /// <summary>
    /// Ends the current chain. A user chain pops only with at least three cats and tutorial
    /// approval, and then costs one move; chains started by code always pop. Chain cats score by
    /// position, 150, 150, 150, 200, 200 for five, while supers score 750. Cells shaded by supers
    /// add 500 for a super and 50 otherwise. Whether or not it pops, the chain is unhighlighted,
    /// unlined and cleared.
    /// </summary>
    private void RemoveLinkedCats(bool byUser = true)
    {
        if (GetCat(lastMarkedCol, lastMarkedRow) != null)
		    GetCat(lastMarkedCol, lastMarkedRow).Animation.Play("WiggleCat");

		var linkedCatsCount = linkedCats.Count;
        // Reads as !byUser || (count >= 3 && CanPop), since && binds tighter than ||.
        var puffCats = !byUser || linkedCatsCount >= 3 && _tutorial.CanPop(linkedCats);
        
		if (puffCats && byUser)
        {
            moves += 1;
            tryToShowDrWalrus();
        }

        int catOrder = 0;
        while (linkedCats.Count > 0)
        {
            catsMap[linkedCats.First.Value].SetHighlighted(false);
            if (puffCats)
            {
                AddPuffMember(linkedCats.First.Value, GetCat(linkedCats.First.Value).IsSuper() ? 750 : GetCatPrice(catOrder));
            }
            RemoveLine(linkedCats.First.Value);
            markedCats.Remove(linkedCats.First.Value);
            linkedCats.RemoveFirst();
            catOrder++;
        }
        if (puffCats)
        {
            cells.ForEach((cell, col, row) =>
            {
                if (cell.IsSuperAffected && cell.CellType != CellType.Empty)
                {
                    AddPuffMember(GetKey(col,row), GetCat(col,row).IsSuper() ? 500 : 50);
                }
            });
            supersFlying.Clear();
            foreach (var superKey in superReadyToFlight)
            {
                // Each entry such as "SuperCatVertical,2" becomes a flight along that line; the
                // last flight to land starts Puff.
                SuperFlightOn((CatBlockType)Enum.Parse(typeof(CatBlockType), superKey.Split(',')[0]), int.Parse(superKey.Split(',')[1]), Puff);
            }
            // Tops up the pre-made refill cats to one per queued pop: 8 queued with 3 ready makes
            // 5 more.
            var generateCount = puffQueue.Count - zeroCats.Count;
            for (int i = 0; i < generateCount; i++)
            {
                zeroCats.Enqueue(GenerateCat(CatBlockType.Cat));
            } 

            // With no flights, popping starts at once; otherwise it waits for the flights'
            // callback.
            if (superReadyToFlight.Count == 0)
            {
                Puff();
            }
        }
        UpdateSuperShades();
    }

	/// <summary>
	/// Every three cats in a chain raise the price by 50: positions 0-2 pay 150, 3-5 pay 200, 6-8
	/// pay 250.
	/// </summary>
	private int GetCatPrice(int number)
	{
		return (3 + number / 3) * 50;
	}

    private void AddPuffMember(string key, int cost)
    {
        // The score is credited when the cat is queued, before its pop animation plays.
        GetCat(key).Cost = cost;
        puffQueue.Enqueue(key);
		AddCatScore(cost);
    }

    /// <summary>
    /// Skips queued keys that are no longer on the board, so a key queued twice pops once. It pops
    /// one cat and schedules itself again while keys remain. The queue must hold at least one key
    /// on entry, since Dequeue throws on an empty queue.
    /// </summary>
    void Puff()
	{
        var key = puffQueue.Dequeue();
        while (!catsMap.ContainsKey(key) && puffQueue.Count > 0)
        {
            key = puffQueue.Dequeue();
        }

	    if (!catsMap.ContainsKey(key))
	        return;

            PopCat(key);
    
        if (puffQueue.Count == 0)
            return;
        Invoke("Puff", puffDelay);
	}

	void AddCatScore(int cost)
	{
		scores += cost;
	}

	/// <summary>
	/// Updates the counter for the popped type, cleans slime under it, and removes the cat. A
	/// popped non-obstacle also knocks out obstacles directly left, right, above and below it.
	/// </summary>
	void PopCat(string key)
	{
		if (!catsMap.ContainsKey(key))
		{
			Debug.Log("No such CatController: " + key);
			return;
		}

		var cat = catsMap[key];
		if (cat.CatBlockType == CatBlockType.CatInBox)
		{
			boxesRemoved++;
			SetObjectiveValue();
		}
		if (cat.CatBlockType == CatBlockType.Treasure)
			treasuresDown++;
		if (cat.CatBlockType == CatBlockType.Obstacle)
			obstaclesRemoved++;
        
        var cell = cellsMap[key];
		if (cell.CellType == CellType.Slime)
		{
            cell.CellType = CellType.Normal;
			cell.UpdateView();
			slimesRemoved++;
		}

        RemoveCatObject(key);

        if (cat.CatBlockType != CatBlockType.Obstacle)
			TryToPopObstacles(GetColByKey(key), GetRowByKey(key));
    }

    /// <summary>
    /// Number of pop animations still running; when the last one ends, the board falls and pending
    /// super effects become supers.
    /// </summary>
    int puffsPlaying;

    public int PuffsPlaying
    {
        // Synchronized accessors lock on the instance for each read and write.
        [MethodImpl(MethodImplOptions.Synchronized)]
        get { return puffsPlaying; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set { puffsPlaying = value; }
    }
    /// <summary>
    /// Frees the grid slot and map entry at once so the fall logic sees the gap. The object goes
    /// back to the cache only when its Puff animation calls back, and the last callback starts the
    /// fall.
    /// </summary>
    private void RemoveCatObject(string key)
	{
        var catController = catsMap[key];

        PuffsPlaying++;
        catController.Animation.Play("Puff");
        SoundManager.instance.PlaySound("cat_vanish", 1f, 1f);
	    catController.callback = () =>
	    {
            PuffsPlaying--;
            AddCatToCache(catController);
            if (PuffsPlaying == 0)
            {
                CatsFall();
                CreateSuperCats();
            }
        }; 
        catsMap.Remove(key);
        cats.Set(GetColByKey(key), GetRowByKey(key), null);
    }

    /// <summary>
    /// Sends each pending effect on a 0.5 s ease to a distinct random plain cat, which turns super
    /// when the effect lands. With nothing pending no tween starts and onSupersCreated is not
    /// called.
    /// </summary>
    private void CreateSuperCats()
    {
        var superCats = new HashSet<CatController>();
        while (superFxs.Count > 0)
        {
            var superKeyPair = superFxs.ToArray()[0];
            var key = CreateOneSuperCat(superCats);
            var superCat = GetCat(key);
                var fx = superKeyPair.Value;
                var tween = UITweener.Begin<TweenPosition>(fx, 0.5f);
            supersCreating++;
            tween.from = fx.transform.localPosition;
            tween.to = GetPosition(GetColByKey(key), GetRowByKey(key));
            tween.method = UITweener.Method.EaseInOut;
            tween.onFinished.Add(new EventDelegate(() =>
            {
                SetSuperView(superCat);
                PoolManager.Instance.Despawn(fx);
                supersCreating--;
                if (supersCreating == 0 && onSupersCreated != null)
                {
                    onSupersCreated();
                }
            }));
            superFxs.Remove(superKeyPair.Key);
        }
    }

    /// <summary>
    /// Draws random cells until one holds an unchosen plain Cat on a non-empty cell, so at least
    /// one such cat must exist.
    /// </summary>
    private string CreateOneSuperCat(HashSet<CatController> superCats)
    {
        var col = Random.Range(0, cols);
        var row = Random.Range(0, rows);
        var cat = GetCat(col, row);
        while (cat == null || superCats.Contains(cat) || (cat.CatBlockType != CatBlockType.Cat) ||
            GetCell(col,row).CellType == CellType.Empty)
        {
            col = Random.Range(0, cols);
            row = Random.Range(0, rows);
            cat = GetCat(col, row);
        }
        superCats.Add(cat);
        
        return GetKey(col, row);
    }

    private static void SetSuperView(CatController superCat)
    {
        // The super direction is drawn from the puzzle's direction weights.
        superCat.CatBlockType = RandomUtils.Random(CatController.SUPERS_LIST,
            EditorController.instance.PuzzleSettings.GetSuperDirectionWeight);
		superCat.UpdateView();
    }

	/// <summary>
	/// Obstacles removed here count toward the objective but add no score.
	/// </summary>
	private void TryToPopObstacles(int colCenter, int rowCenter)
	{
		// right
		TryToPopObstacle(colCenter + 1, rowCenter);
		// left
		TryToPopObstacle(colCenter - 1, rowCenter);
		// bottom
		TryToPopObstacle(colCenter, rowCenter + 1);
		// top
		TryToPopObstacle(colCenter, rowCenter - 1);
	}

	private void TryToPopObstacle(int col, int row)
	{
		// Only an obstacle in an on-grid slot is removed; anything else is left alone.
		if (!IsOnGrid(col, row))
			return;
		var catController = GetCat(col, row);
		if (catController == null)
			return;
		if (catController.CatBlockType != CatBlockType.Obstacle)
			return;

		string key = GetKey(col, row);
	    RemoveCatObject(key);
		obstaclesRemoved++;
	}

	/// <summary>
	/// Extends or trims the chain while dragging. The pointer must be inside the cell's inner
	/// circle, and the tail cell is ignored. Re-entering a chain cat at most two steps back trims
	/// the chain back to it: in A, B, C, D, returning to C drops D, returning to B drops C and D,
	/// and returning to A does nothing. A new cat must be an adjacent, linkable, non-static cat.
	/// </summary>
	private void ContinueLine(int col, int row, bool isInCircle)
	{
		if (col == lastMarkedCol && row == lastMarkedRow || !isInCircle)
			return;

		if (markedCats.Contains(GetKey(col, row)))
		{
			var tailPosition = GetLinkedCatTailPosition(GetKey(col, row));
			if (tailPosition > 2)
				return;
			lastMarkedCol = col;
			lastMarkedRow = row;
			GetCat(lastMarkedCol, lastMarkedRow).Animation.Play("SqueezeCat");

			//rollback to                                      
			while (linkedCats.Last.Value != GetKey(col, row))
			{
				RemoveLine(linkedCats.Last.Value);
				markedCats.Remove(linkedCats.Last.Value);
				catsMap[linkedCats.Last.Value].SetHighlighted(false);
				catsMap[linkedCats.Last.Value].Animation.Play("WiggleCat");
				TryToRemoveSuperFxs(linkedCats.Last.Value);
				linkedCats.RemoveLast();
			}
			
            UpdateSuperShades();
			return;
		}

		if (IsTooFar(lastMarkedCol, lastMarkedRow, col, row))
			return;

		var lastMarkedCat = GetCat(lastMarkedCol, lastMarkedRow);
		var catController = GetCat(col, row);
		if (lastMarkedCat == null || catController == null)
			return;

		if (!IsOnGrid(col, row))
			return;

		if (lastMarkedCat.IsDisabled || catController.IsDisabled)
			return;

		if (!catController.IsCanBeLinked() || !lastMarkedCat.IsCanBeLinked())
			return;

	    // Every new cat must match the colour of the first cat in the chain, not just the previous
	    // one; a press that started no chain links nothing.
	    if (linkedCats.Count == 0 || catController.Color != catsMap[linkedCats.First.Value].Color)
            return;

		if (lastMarkedCat.IsStatic(GetCell(lastMarkedCol, lastMarkedRow)) || catController.IsStatic(GetCell(col, row)))
			return;

		SetLine(lastMarkedCat.gameObject.transform.position,
			catController.gameObject.transform.position, lastMarkedCol, lastMarkedRow, col, row);

		SetLastMarked(col, row);

        UpdateSuperShades();
	    UpdateSuperFxs();
	}

	/// <summary>
	/// Drops a super effect earned by a cat that the rollback removes.
	/// </summary>
	private void TryToRemoveSuperFxs(string lastKey)
	{
	    if (!superFxs.ContainsKey(lastKey))
            return;
		PoolManager.Instance.Despawn(superFxs[lastKey]);
		superFxs.Remove(lastKey);
	}

	/// <summary>
	/// Chains earn up to three effects: on the 7th cat when none exist, the 13th with one and the
	/// 18th with two. A 13-cat chain holds effects on its 7th and 13th cats.
	/// </summary>
	private void UpdateSuperFxs()
	{
		ProcessSuperFX(7, 0);
		ProcessSuperFX(13, 1);
		ProcessSuperFX(18, 2);
	}

	private void ProcessSuperFX(int linkedCatsCount, int fxCount)
	{
		if (linkedCats.Count >= linkedCatsCount && superFxs.Count == fxCount)
			AddSuperFX(linkedCats.ToArray()[linkedCatsCount - 1]);
	}

    private void AddSuperFX(string key)
    {
        AddSuperFX(key, Vector3.zero);
    }
    /// <summary>
    /// The tutorial can block effects entirely. The effect spawns at the cat's board position
    /// unless a world position is given; Vector3.zero means no override.
    /// </summary>
    private void AddSuperFX(string key, Vector3 globalPosition)
    {
        if (!_tutorial.CanSuperEmit())
            return;
		CatController cat = GetCat(key);
		SoundManager.instance.PlaySound("cat_super", 0.67f, 1f);
		superFxs[key] = PoolManager.Instance.SpawnAndSet("SuperCatFx", transform, cat.transform.localPosition);
        if (globalPosition != Vector3.zero)
        {
            superFxs[key].transform.position = globalPosition;
        }
	}

	/// <summary>
	/// Rebuilds shading from scratch. With exactly one super in the chain, its line type is drawn
	/// through the chain tail, not through the super's own cell. With two or more, both the tail's
	/// row and column are shaded, and any super found on them is expanded. superReadyToFlight is
	/// rebuilt here for RemoveLinkedCats.
	/// </summary>
	private void UpdateSuperShades()
	{
		cells.ForEach((cell, col, row) =>
		{
			cell.IsSuperAffected = false;
			cell.UpdateView();
		});

		var superKeys = new HashSet<string>();
		superReadyToFlight.Clear();
        shadedSuperCats.Clear();
		foreach (var key in linkedCats)
		{
			var cat = GetCat(key);
			if (cat.IsSuper())
				superKeys.Add(key);
		}

		if (superKeys.Count == 1)
		{
			var superCat = GetCat(superKeys.ToList()[0]);
			ApplySuperShade(lastMarkedCol, lastMarkedRow);
			DrawSuperLine(superCat.CatBlockType, lastMarkedCol, lastMarkedRow);
        }

		if (superKeys.Count > 1)
		{
            superReadyToFlight.Add(string.Join(",", new[] { CatBlockType.SuperCatVertical.ToString(), lastMarkedCol.ToString() }));
            superReadyToFlight.Add(string.Join(",", new[] { CatBlockType.SuperCatHorizontal.ToString(), lastMarkedRow.ToString() }));
			cells.ForEach((cell, col, row) =>
			{
				if (row == lastMarkedRow || col == lastMarkedCol)
				{
					ApplySuperShade(lastMarkedCol, lastMarkedRow);
					ApplySuperShadeRecursively(col, row, row == lastMarkedRow ? CatBlockType.SuperCatHorizontal : CatBlockType.SuperCatVertical);
				}
			});
		}
	}

    /// <summary>
    /// One entry per flight in progress; RemoveAt(0) only counts landings, and the callback runs
    /// when the list empties.
    /// </summary>
    List<string> supersFlying = new List<string>();
    /// <summary>
    /// A non-horizontal line flies up its column from row rows, just below the board, to row -1,
    /// turned -90 degrees. A horizontal line flies left along its row from column cols to column
    /// -1.
    /// </summary>
    private void SuperFlightOn(CatBlockType type, int index, Action callback)
    {
		SoundManager.instance.PlaySound("cat_fly", 1f, 1f);
        var superKey = type.ToString() + index;
        supersFlying.Add(superKey);
		if (type != CatBlockType.SuperCatHorizontal)
		{
		    var col = index;
		    var row = -1;
			GameObject superCat = PoolManager.Instance.SpawnAndSet("SuperCatObject", transform, new Vector3());
			superCat.transform.localPosition = GetPosition(col, rows);
			superCat.transform.localEulerAngles = new Vector3(0, 0, -90);
			var tween = UITweener.Begin<TweenPosition>(superCat, 1);
			tween.from = superCat.transform.localPosition;
			tween.to = GetPosition(col, row);
			tween.duration = superSpeed;
			tween.onFinished.Clear();
			tween.onFinished.Add(new EventDelegate(() =>
			{
				PoolManager.Instance.Despawn(superCat);
                supersFlying.RemoveAt(0);
                if (supersFlying.Count == 0)
                    callback();
            }));
		}
		else
		{
			var col = -1;
			var row = index;
			GameObject superCat = PoolManager.Instance.SpawnAndSet("SuperCatObject", transform, new Vector3());
			superCat.transform.localPosition = GetPosition(cols, row);
			superCat.transform.localEulerAngles = new Vector3(0, 0, 0);
			var tween = UITweener.Begin<TweenPosition>(superCat, 1);
			tween.from = superCat.transform.localPosition;
			tween.to = GetPosition(col, row);
			tween.duration = superSpeed;
			tween.onFinished.Clear();
			tween.onFinished.Add(new EventDelegate(() =>
			{
				PoolManager.Instance.Despawn(superCat);
                supersFlying.RemoveAt(0);
                if (supersFlying.Count == 0)
                    callback();
            }));
		}
    }

    /// <summary>
    /// Records a flight for the line through (pCol,pRow) and shades every other cell on it. A super
    /// met on that line that is not in the chain is expanded perpendicular to this line, whatever
    /// its own type: a horizontal line on row 2 reaching a super at (4,2) shades column 4.
    /// </summary>
    private void DrawSuperLine(CatBlockType type, int pCol, int pRow)
    {
        shadedSuperCats.Add(GetKey(pCol, pRow));
        superReadyToFlight.Add(string.Join(",", new[]{ type.ToString(), (type == CatBlockType.SuperCatVertical ? pCol : pRow).ToString()}));
        cells.ForEach((cell, col, row) =>
		{
			if (type == CatBlockType.SuperCatHorizontal)
			{
				if (row == pRow && col != pCol)
					ApplySuperShadeRecursively(col, row, CatBlockType.SuperCatVertical);
			}
			else if (col == pCol && row != pRow)
				ApplySuperShadeRecursively(col, row, CatBlockType.SuperCatHorizontal);
        });
    }

	private void ApplySuperShadeRecursively(int col, int row, CatBlockType type)
	{
		var cat = GetCat(col, row);
		if (cat != null)
			ApplySuperShade(col, row);
		// Chain cats and supers already expanded stop the recursion, so chained supers cannot
		// loop.
		if (cat == null || linkedCats.Contains(GetKey(col, row)) || !cat.IsSuper() || shadedSuperCats.Contains(GetKey(col, row)))
			return;

		DrawSuperLine(type, col, row);
	}

	/// <summary>
	/// Treasures are never shaded, so super lines do not pop them; the slot must hold a cat.
	/// </summary>
	private void ApplySuperShade(int col, int row)
	{
		var cat = GetCat(col, row);
        if (cat.CatBlockType == CatBlockType.Treasure) return;
		var cell = GetCell(col, row);
		cell.IsSuperAffected = true;
		cell.UpdateView();
	}


	/// <summary>
	/// Uses Chebyshev distance, so all eight neighbours including diagonals count as adjacent.
	/// </summary>
	private bool IsTooFar(int originCol, int originRow, int col, int row)
	{
		return Math.Abs(originRow - row) > 1 || Math.Abs(originCol - col) > 1;
	}

	/// <summary>
	/// Counts steps back from the tail: the tail is 0 and the cat before it 1. The key must be in
	/// the chain, which the markedCats check ensures.
	/// </summary>
	private int GetLinkedCatTailPosition(string key)
	{
		int result = 0;
		for (var node = linkedCats.Last; node.Value != key; node = node.Previous)
		{
			result += 1;
		}

		return result;
	}

	private void RemoveLine(string pointKey)
	{
		// Hides every line named with the key, the segments on both sides of the cat, and keeps
		// them in linesPool for reuse.
		var allLines = GameObject.FindGameObjectsWithTag("Line");
		var linesToRemove = allLines.Where(line=>line.name.Contains(pointKey)).ToList();
		linesToRemove.ForEach(line =>
		{
			line.SetActive(false);
			lines.Remove(line.name);
		});
	}

	/// <summary>
	/// Appends (col,row) to the chain only if it holds an enabled, linkable, non-static cat. The
	/// aim sound rises 0.05 in pitch per link, 1.2 for a fourth cat.
	/// </summary>
	private void SetLastMarked(int col, int row)
	{
		var catController = GetCat(col, row);

		if (catController == null)
			return;
		if (catController.IsDisabled)
			return;

		if (catController.IsStatic(GetCell(col, row)))
			return;

		if (!catController.IsCanBeLinked())
			return;

		var prevMarkedCat = GetCat(lastMarkedCol, lastMarkedRow);
		if (prevMarkedCat != null && linkedCats.Count != 0)
			prevMarkedCat.Animation.Play("WiggleCat");
		lastMarkedCol = col;
		lastMarkedRow = row;
		markedCats.Add(GetKey(col, row));
		linkedCats.AddLast(GetKey(col, row));
		catController.Animation.Play("SqueezeCat");

		SoundManager.instance.PlaySound("cat_aim", 0.5f, (linkedCats.Count * 0.05f) + 1);

		UpdateHighlights();
	}

	void UpdateHighlights()
	{
		foreach (var key in linkedCats)
		{
			var catController = catsMap[key];
			catController.SetHighlighted(true);
		}
	}

	/// <summary>
	/// Keys are "col:row", e.g. (3,5) gives "3:5"; GetColByKey and GetRowByKey parse them back,
	/// including negative values.
	/// </summary>
	public static string GetKey(int col, int row)
	{
		return col + ":" + row;
	}

	int GetColByKey(string key)
	{
		return Convert.ToInt32(key.Split(':')[0]);
	}

	int GetRowByKey(string key)
	{
		return Convert.ToInt32(key.Split(':')[1]);
	}

	void OnDrag(Vector2 distance)
	{
		if (!isRunning) return;
		// Dragging does nothing in editor mode, where presses paint instead.
		if (EditorController.instance.isEditor) return;

		var row = GetRow();
		var col = GetCol();

		ContinueLine(col, row, IsInsideCircle(col, row));

	}

	void FixedUpdate()
	{
		if (!isRunning) return;

		if (testLine != null)
		{
			// Subtracting the scroll each fixed step and taking %1 keeps the x offset between -1
			// and 1.
			var currTextureOffset = testLine.material.GetTextureOffset("_MainTex").x - testTextureOffset * Time.fixedDeltaTime;
			testLine.material.SetTextureOffset("_MainTex", new Vector2(currTextureOffset % 1f ,  testLine.material.GetTextureOffset("_MainTex").y));
		}

	}

	/// <summary>
	/// Vector components are truncated to ints, so (2.0,3.0) reads slot (2,3).
	/// </summary>
	private CatController GetCat(Vector2 vector2)
	{
		return GetCat((int)vector2.x, (int)vector2.y);
	}
	private CatController GetCat(int col, int row)
	{
		// Off-grid positions return null rather than reading outside the grid.
		if (!IsOnGrid(col, row))
			return null;
		CatController c = null;
		try
		{
			c = cats.Get(col, row);
		}
		catch (IndexOutOfRangeException)
		{
		}
		return c;
	}

	/// <summary>
	/// Reads catsMap only, without consulting the grid, so the key should belong to a cat currently
	/// on the board.
	/// </summary>
	private CatController GetCat(string key)
	{
		CatController c = null;
		try
		{
			c = catsMap[key];
		}
		catch (IndexOutOfRangeException)
		{
		}
		return c;
	}

	private Cell GetCell(int col, int row)
	{
		if (!IsOnGrid(col, row))
			return null;
		Cell cell = null;
		try
		{
			cell = cells.Get(col, row);
		}
		catch (IndexOutOfRangeException)
		{
		}
		return cell;
	}

	private Cell GetCell(Vector2 vector2)
	{
		return GetCell((int) vector2.x, (int) vector2.y);
	}

	private Cell GetCell(string key)
	{
		Cell cell = null;
		try
		{
			cell = cellsMap[key];
		}
		catch (IndexOutOfRangeException)
		{
		}
		return cell;
	}

	/// <summary>
	/// A null cat is ignored. Dictionary.Add throws on a duplicate key, so a cat being moved must
	/// be removed from its old slot first, as the fall code does.
	/// </summary>
	private void SetCat(int col, int row, CatController cat)
	{
		if (cat == null) return;
		cats.Set(col, row, cat);
        catsMap.Add(GetKey(col,row), cat);
	}

	private void SetCell(int col, int row, Cell cell)
	{
		cells.Set(col, row, cell);
        // Keys must be new; cells are set only while building the board and cleared in
        // ReleaseResources.
        cellsMap.Add(GetKey(col, row), cell);
	}

    private void AddCatToCache(CatController cat)
    {
        // Parks the cat at x 2000, off the board, and stops its animation until GenerateCat
        // reinitialises it.
        cat.gameObject.transform.localPosition = new Vector3(2000, 0, 0);
        cat.Animation.Stop();
        catCache.Push(cat);
    }

	private void RemoveCat(int col, int row)
	{
        // Only unmaps the cat; its object stays in the scene.
        catsMap.Remove(GetKey(col, row));
        cats.Set(col, row, null);
	}

	/// <summary>
	/// True when the pointer lies within the circle inscribed in the cell. With side 120 the radius
	/// is 60 around (col*120+60, -row*120-60), so drags cutting across cell corners are ignored.
	/// </summary>
	private bool IsInsideCircle(int col, int row)
	{
		var mousePos = new Vector3(GetX(), GetY());
		var circleXCenter = col * side + side / 2;
		var circleYCenter = -row * side - side / 2;

		return (Math.Pow(mousePos.x - circleXCenter, 2) + Math.Pow(mousePos.y - circleYCenter, 2)) < Math.Pow(side / 2, 2);
	}

	private int GetCol()
	{
		// GetX adds half a cell so that column col spans [col*side, (col+1)*side): pointer x 130
		// gives 190, so column 1. Int casts truncate toward zero, so up to one cell left of the
		// board also gives 0.
		return (int)(GetX() / side);
	}

	private float GetX()
	{
		return GeometryUtils.instance.GetMousePosition(Input.mousePosition).x + side / 2;
	}

	private int GetRow()
	{
		// Pointer y -250 gives GetY -310; -(int)(-2.58) = 2, so row 2, whose cell centre is at
		// -240.
		return -(int)(GetY() / side);
	}

	private float GetY()
	{
		return GeometryUtils.instance.GetMousePosition(Input.mousePosition).y - side / 2;
	}

	/// <summary>
	/// Restarting through StartGame spends another life outside editor auto-run.
	/// </summary>
	public void Reset()
	{
		ReleaseResources();
		StartGame(levelName);
	}

	public void ReleaseResources()
	{

        // Returns early when no board has been built yet.
        if (cats == null || cells == null) return;
        // Stops every pending Invoke on this object, including the blink and look repeats and any
        // SetScore, Puff or shake ticks.
        CancelInvoke();
		catsMap.Clear();
		cellsMap.Clear();
		cells.ForEach((cell, col, row) => PoolManager.Instance.Despawn(cell.GameObject));
		cells = null;
	    cats.ForEach((cat, col, row) =>
	    {
            if (cat != null) PoolManager.Instance.Despawn(cat.gameObject);
	    });
	    cats = null;
        catCache.ToList().ForEach((cat) =>
        {
            if (cat != null) PoolManager.Instance.Despawn(cat.gameObject);
        });
	    catCache.Clear();
        zeroCats.ToList().ForEach(cat => PoolManager.Instance.Despawn(cat.gameObject));
        zeroCats.Clear();

		_tutorial = new NullTutorial();
        ViewModel.UI.TutorialView.CloseIt();
        ViewModel.UI.TutorialModalView.CloseIt();
		foreach (var vectorLine in vectorLinesPool.Values)
		{
		    var line = vectorLine;
		    VectorLine.Destroy(ref line);
		}

		linesPool.Clear();
		vectorLinesPool.Clear();
        PointerController.instance.Stop();
    }

    /// <summary>
    /// Lowers the used-move count to raise the remaining moves: with 20 allowed and all used,
    /// AddMoves(5) shows 5 remaining. It also resumes input.
    /// </summary>
    public void AddMoves(int number)
    {
        moves -= number;
        isRunning = true;
    }
}
