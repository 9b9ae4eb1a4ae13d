/*
 * Two-way boolean binding for a UISprite's enabled flag. Bound values show or hide the sprite, and
 * Update reports changes made elsewhere back to the bound property.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("NGUI/NData/Enable Sprite Binding")]
internal class NguiEnableSpriteBinding : NguiBooleanBinding
{
    private UISprite _sprite;
    /// <summary>
    /// Starts as false, so a sprite that is already enabled is reported on the first Update.
    /// </summary>
    private bool _prevState;
    bool _ignoreChanges;

    public override void Awake()
    {
        base.Awake();

        this._sprite = this.gameObject.GetComponent<UISprite>();
    }

    void Update()
    {
        if (this._sprite != null && this._prevState != this._sprite.enabled)
        {
            // Our state changed, update everything to match
            this._prevState = this._sprite.enabled;

            // The flag makes ApplyNewValue skip the value being reported here, which avoids
            // writing it back to the sprite.
            _ignoreChanges = true;
            this.ApplyInputValue(this._sprite.enabled);
            _ignoreChanges = false;
        }
    }

    protected override void ApplyNewValue(bool newValue)
    {
        if (_ignoreChanges) return;
        
        if (this._sprite != null)
        {
            this._sprite.enabled = newValue;
        }
    }
}
