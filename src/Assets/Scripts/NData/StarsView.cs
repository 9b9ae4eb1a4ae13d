/*
 * Holds the sprite names of three big stars for binding, and SetStar turns a star count into
 * active or passive sprites.
 */
using EZData;

namespace Assets.Scripts.NData
{
    /// <summary>
    /// Not a ToggleVisibilityView: it has no visibility of its own and is owned by StartLevelView.
    /// </summary>
    public class StarsView
    {
         private readonly Property<string> _privateStar1SpriteNameProperty = new Property<string>();
         private readonly Property<string> _privateStar2SpriteNameProperty = new Property<string>();
         private readonly Property<string> _privateStar3SpriteNameProperty = new Property<string>();
        public Property<string> Star1SpriteNameProperty { get { return _privateStar1SpriteNameProperty; } }
        public string Star1SpriteName { get { return Star1SpriteNameProperty.GetValue(); } set { Star1SpriteNameProperty.SetValue(value); } }

        public Property<string> Star2SpriteNameProperty { get { return _privateStar2SpriteNameProperty; } }
        public string Star2SpriteName { get { return Star2SpriteNameProperty.GetValue(); } set { Star2SpriteNameProperty.SetValue(value); } }

        public Property<string> Star3SpriteNameProperty { get { return _privateStar3SpriteNameProperty; } }
        public string Star3SpriteName { get { return Star3SpriteNameProperty.GetValue(); } set { Star3SpriteNameProperty.SetValue(value); } }
        
        /// <summary>
        /// Each star becomes active once n passes its index: n = 2 gives Active, Active, Passive; n
        /// of 0 or less makes all three passive, and any n above 3 makes all three active.
        /// </summary>
        public void SetStar(int n)
        {
            Star1SpriteName = n > 0 ? "BigStarActive" : "BigStarPassive";
            Star2SpriteName = n > 1 ? "BigStarActive" : "BigStarPassive";
            Star3SpriteName = n > 2 ? "BigStarActive" : "BigStarPassive";
        }
    }
}
