/*
 * Bindable context with a single string property for a divider's text. Text reads and writes the
 * value stored in TextProperty, so bound labels follow changes made through either member.
 */
using EZData;

namespace Assets.Scripts.NData
{
    public class DividerView : Context
    {
        private readonly Property<string> _privateTextProperty = new Property<string>();

        public DividerView()
            : base()
        {
        }

        public Property<string> TextProperty
        {
            get { return this._privateTextProperty; }
        }

        public string Text
        {
            get { return this.TextProperty.GetValue(); }
            set { this.TextProperty.SetValue(value); }
        }

    }
}
