/*
 * Modal tutorial panel with bindable text and a host sprite name; closing it hides the panel and
 * then reports a CloseModalView event to GameboardController's Tutorial.
 */
using EZData;

namespace Assets.Scripts.NData
{
    public class TutorialModalView : ToggleVisibilityView
    {
        private readonly Property<string> _privateTextProperty = new Property<string>();
        private readonly Property<string> _privateHostSpriteNameProperty = new Property<string>();

        public Property<string> TextProperty { get { return _privateTextProperty; } }
        public string Text { get { return TextProperty.GetValue(); } set { TextProperty.SetValue(value); } }

        public Property<string> HostSpriteNameProperty { get { return _privateHostSpriteNameProperty; } }
        public string HostSpriteName { get { return HostSpriteNameProperty.GetValue(); } set { HostSpriteNameProperty.SetValue(value); } }

        /// <summary>
        /// The event is sent after CloseIt, so IsVisible is already false when the tutorial handles
        /// it.
        /// </summary>
        public void Close()
        {
            CloseIt();
            GameboardController.instance.Tutorial.onTutorialEvent(Domain.Tutorial.TutorialEvent.CloseModalView);
        }
    }
}
