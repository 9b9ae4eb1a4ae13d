/*
 * Two-way boolean binding for a BoxCollider's enabled flag. Bound values switch the collider on or
 * off, and Update pushes changes made elsewhere back to the bound property.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("NGUI/NData/Enable Collider Binding")]
internal class NguiEnableColliderBinding : NguiBooleanBinding
{
    BoxCollider _collider;
    /// <summary>
    /// Starts as false, so a collider that is enabled at start is reported on the first Update.
    /// </summary>
    private bool _prevState;
    bool _ignoreChanges;

    public override void Awake()
    {
        base.Awake();

        _collider = this.gameObject.GetComponent<BoxCollider>();
    }

    void Update()
    {
        if (_collider != null && this._prevState != _collider.enabled)
        {
            // Our state changed, update everything to match
            this._prevState = _collider.enabled;

            // While the flag is set, ApplyNewValue ignores anything that arrives as the collider's
            // own state is reported, so that value is not written back.
            _ignoreChanges = true;
            this.ApplyInputValue(_collider.enabled);
            _ignoreChanges = false;
        }
    }

    protected override void ApplyNewValue(bool newValue)
    {
        if (_ignoreChanges) return;
        
        if (_collider != null)
        {
            _collider.enabled = newValue;
        }
    }
}
