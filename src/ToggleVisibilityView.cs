/*
 * Base for the panels: an EZData Context with a bindable IsVisible flag. OpenIt and CloseIt set
 * the flag, and every set also calls the overridable SetVisible hook, which is empty by default.
 */
using EZData;

public abstract class ToggleVisibilityView : Context
{
    private bool _haveToRaiseResume;
    private readonly Property<bool> _privateIsVisibleProperty = new Property<bool>();

    public Property<bool> IsVisibleProperty{get { return _privateIsVisibleProperty; }}
    public bool IsVisible{get { return IsVisibleProperty.GetValue(); } set { IsVisibleProperty.SetValue(value); SetVisible(value);}}

    public virtual void OpenIt()
    {
        IsVisible = true;
    }

    public virtual void CloseIt()
    {
        IsVisible = false;
    }

    public virtual void SetVisible(bool isVisible){}
}
