/*
 * Holds the in-game bar's bindable state: goal, goal text, moves, score, three star values, an
 * objective value and sprite name, and two bar-visibility flags, each kept in an EZData
 * Property<T> that bound widgets observe. Callers write through the plain wrapper properties,
 * which forward to SetValue so bound listeners update. Pause hands control to the shared
 * GameboardController, and Set zeroes the three star values; the class holds no game logic of its
 * own.
 */
using EZData;
using UnityEngine;

namespace Assets.Scripts.NData
{
    public class GameboardUIView : ToggleVisibilityView
    {
        /// <summary>
        /// Every backing Property is created once and is readonly, so bindings taken from the
        /// *Property getters stay attached for the view's whole lifetime; replacing one would
        /// detach the widgets bound to it.
        /// </summary>
        private readonly Property<int> _privateGoalProperty = new Property<int>();
        private readonly Property<string> _privateGoalTextProperty = new Property<string>();
        private readonly Property<int> _privateMovesProperty = new Property<int>();
        private readonly Property<int> _privateScoreProperty = new Property<int>();
        private readonly Property<float> _privateStar1ValueProperty = new Property<float>();
        private readonly Property<float> _privateStar2ValueProperty = new Property<float>();
        private readonly Property<float> _privateStar3ValueProperty = new Property<float>();
        private readonly Property<float> _privateObjectiveValueProperty = new Property<float>();
        private readonly Property<string> _privateObjectiveSpriteNameProperty = new Property<string>();
        private readonly Property<bool> _privateIsUpBarVisibleProperty = new Property<bool>();
        private readonly Property<bool> _privateIsMovesBarVisibleProperty = new Property<bool>();

        /// <summary>
        /// Plain auto-property, not a Property&lt;T&gt;, so assigning it raises no binding
        /// notification; nothing shown here reads or plays these animations.
        /// </summary>
        public Animation[] StarAnimations { get; set; }

        /// <summary>
        /// Each pair follows one pattern: bindings attach to the Property getter, and the typed
        /// wrapper reads and writes its value, so setting Goal and calling GoalProperty.SetValue
        /// are the same change.
        /// </summary>
        public Property<int> GoalProperty { get { return _privateGoalProperty; } }
        public int Goal { get { return GoalProperty.GetValue(); } set { GoalProperty.SetValue(value); } }

        public Property<string> GoalTextProperty { get { return _privateGoalTextProperty; } }
        public string GoalText { get { return GoalTextProperty.GetValue(); } set { GoalTextProperty.SetValue(value); } }

        public Property<int> MovesProperty { get { return _privateMovesProperty; } }
        public int Moves { get { return MovesProperty.GetValue(); } set { MovesProperty.SetValue(value); } }

        public Property<int> ScoreProperty { get { return _privateScoreProperty; } }
        public int Score { get { return ScoreProperty.GetValue(); } set { ScoreProperty.SetValue(value); } }

        public Property<float> Star1ValueProperty { get { return _privateStar1ValueProperty; } }
        public float Star1Value { get { return Star1ValueProperty.GetValue(); } set { Star1ValueProperty.SetValue(value); } }

        public Property<float> Star2ValueProperty { get { return _privateStar2ValueProperty; } }
        public float Star2Value { get { return Star2ValueProperty.GetValue(); } set { Star2ValueProperty.SetValue(value); } }

        public Property<float> Star3ValueProperty { get { return _privateStar3ValueProperty; } }
        public float Star3Value { get { return Star3ValueProperty.GetValue(); } set { Star3ValueProperty.SetValue(value); } }

        public Property<float> ObjectiveValueProperty { get { return _privateObjectiveValueProperty; } }
        public float ObjectiveValue { get { return ObjectiveValueProperty.GetValue(); } set { ObjectiveValueProperty.SetValue(value); } }

        public Property<string> ObjectiveSpriteNameProperty { get { return _privateObjectiveSpriteNameProperty; } }
        public string ObjectiveSpriteName { get { return ObjectiveSpriteNameProperty.GetValue(); } set { ObjectiveSpriteNameProperty.SetValue(value); } }

        public Property<bool> IsUpBarVisibleProperty { get { return _privateIsUpBarVisibleProperty; } }
        public bool IsUpBarVisible { get { return IsUpBarVisibleProperty.GetValue(); } set { IsUpBarVisibleProperty.SetValue(value); } }
        public Property<bool> IsMovesBarVisibleProperty { get { return _privateIsMovesBarVisibleProperty; } }
        public bool IsMovesBarVisible { get { return IsMovesBarVisibleProperty.GetValue(); } set { IsMovesBarVisibleProperty.SetValue(value); } }

        /// <summary>
        /// Only forwards to GameboardController.instance.OnPause; the view keeps no paused flag of
        /// its own.
        /// </summary>
        public void Pause()
        {
            GameboardController.instance.OnPause();
        }

        /// <summary>
        /// Resets the three star values to zero through the wrappers, so bound star widgets are
        /// notified; score, moves and the other fields are left as they are.
        /// </summary>
        public void Set()
        {
            Star1Value = 0;
            Star2Value = 0;
            Star3Value = 0;
        }
    }
}
