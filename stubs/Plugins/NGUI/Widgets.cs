// Stand-in for NGUI's widgets, root, camera, scroll view and UICenterOnChild: they hold the values
// that the game's scripts set; nothing is drawn.
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [SerializeField] float mAlpha = 1f;
    public Color color = Color.white;

    public virtual float alpha
    {
        get { return mAlpha; }
        set { mAlpha = value; }
    }

    public virtual void MakePixelPerfect()
    {
    }
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UILabel : UIWidget
{
    public string text;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;

    /// <summary>Sizes the widget to its texture.</summary>
    public override void MakePixelPerfect()
    {
        if (mainTexture != null) transform.localScale = new Vector3(mainTexture.width, mainTexture.height, 1);
    }
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 1280;
}

public class UICamera : MonoBehaviour
{
}

public class UIScrollView : MonoBehaviour
{
    /// <summary>Keeps the content within the panel; the stand-in's content never leaves it.</summary>
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        return false;
    }
}

/// <summary>Centres the scroll view on a child; the stand-in's spring arrives at once.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public Action onFinished;

    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target)
    {
        centeredObject = target.gameObject;
        if (onFinished != null) onFinished();
    }
}
