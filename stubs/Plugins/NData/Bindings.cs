// Stand-in for NData's NGUI side: the root context component and the bindings the game uses.
using System.Collections.Generic;
using EZData;
using UnityEngine;

public class NguiRootContext : MonoBehaviour
{
    public IContext context { get; private set; }

    public void SetContext(IContext newContext)
    {
        context = newContext;
        foreach (var binding in GetComponentsInChildren<IBinding>())
            binding.OnContextChange();
    }
}

/// <summary>Binds a bool at Path under the root context: a change in the model reaches the view
/// through ApplyNewValue, and the view writes its own changes back with ApplyInputValue.</summary>
public abstract class NguiBooleanBinding : MonoBehaviour, IBinding
{
    public string Path;
    NguiRootContext root;
    Property<bool> property;

    public IList<string> ReferencedPaths { get { return new[] { Path }; } }

    public virtual void Awake()
    {
        root = FindObjectOfType<NguiRootContext>();
    }

    void Start()
    {
        OnContextChange();
    }

    public void OnContextChange()
    {
        if (property != null) property.OnChange -= OnModelChange;
        property = root == null || root.context == null ? null : root.context.FindProperty<bool>(Path, this);
        if (property == null) return;
        property.OnChange += OnModelChange;
        OnModelChange();
    }

    void OnModelChange()
    {
        ApplyNewValue(property.GetValue());
    }

    protected void ApplyInputValue(bool value)
    {
        if (property != null) property.SetValue(value);
    }

    protected abstract void ApplyNewValue(bool newValue);
}

/// <summary>A slider's binding; the game sets its Path to the float the slider shows.</summary>
public class NguiSliderBinding : MonoBehaviour
{
    public string Path;
}
