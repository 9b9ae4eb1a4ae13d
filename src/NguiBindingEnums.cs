/// <summary>
/// Chooses a binding's data-flow direction and which side supplies its initial value.
/// </summary>
public enum NguiBindingDirection
{
    TwoWay = 0,
    ModelToViewOnly = 1,
    ViewToModelOnly = 2
}

public enum NguiBindingInitialValue
{
    TakeFromModel = 0,
    TakeFromView = 1
}
