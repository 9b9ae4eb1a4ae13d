/// <summary>
/// Exposes overall, object and component visibility flags plus a parent invalidation call.
/// </summary>
public interface IVisibilityBinding
{
    bool Visible { get; }
    bool ObjectVisible { get; }
    bool ComponentVisible { get; }

    void InvalidateParent();
}
