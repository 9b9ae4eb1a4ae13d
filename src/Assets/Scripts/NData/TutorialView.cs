/*
 * Non-modal tutorial panel holding only bindable text and a host sprite name; it adds no methods,
 * so showing and hiding go through the inherited OpenIt and CloseIt.
 */
using Assets.Scripts.Domain;
using EZData;

namespace Assets.Scripts.NData
{
    public class TutorialView : ToggleVisibilityView
    {
        private readonly Property<string> _privateTextProperty = new Property<string>();
        private readonly Property<string> _privateHostSpriteNameProperty = new Property<string>();

        public Property<string> TextProperty { get { return _privateTextProperty; } }
        public string Text { get { return TextProperty.GetValue(); } set { TextProperty.SetValue(value); } }

        public Property<string> HostSpriteNameProperty { get { return _privateHostSpriteNameProperty; } }
        public string HostSpriteName { get { return HostSpriteNameProperty.GetValue(); } set { HostSpriteNameProperty.SetValue(value); } }


    }
}
