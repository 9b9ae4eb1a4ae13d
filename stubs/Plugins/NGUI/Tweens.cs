// Stand-in for NGUI's tweens and EventDelegate: a tween moves its value over its duration, frame
// by frame on the engine's clock, then runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback callback;

    public EventDelegate(Callback call)
    {
        callback = call;
    }

    public void Execute()
    {
        if (callback != null) callback();
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (var d in list.ToArray()) d.Execute();
    }
}

public abstract class UITweener : MonoBehaviour, IPending
{
    public enum Style { Once, Loop, PingPong }

    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

    public Style style = Style.Once;
    public Method method = Method.Linear;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float elapsed;

    public bool pending { get { return style == Style.Once; } }

    /// <summary>Starts (or restarts) a tween of type T on the object, with no onFinished yet.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        var comp = go.GetComponent<T>() ?? go.AddComponent<T>();
        comp.style = Style.Once;
        comp.method = Method.Linear;
        comp.duration = duration;
        comp.elapsed = 0;
        comp.onFinished.Clear();
        comp.enabled = true;
        return comp;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        var factor = duration <= 0 ? 1f : Mathf.Clamp01(elapsed / duration);
        // EaseIn and EaseOut are sampled as Linear here and EaseInOut as a smoothstep, while NGUI
        // curves all three; a Loop or PingPong tween stops at its end value, where NGUI wraps or
        // reverses it.
        if (method == Method.EaseInOut) factor = factor * factor * (3f - 2f * factor);
        Sample(factor);
        if (factor < 1f || style != Style.Once) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    protected abstract void Sample(float factor);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Sample(float factor)
    {
        transform.localPosition = Vector3.Lerp(from, to, factor);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        var comp = Begin<TweenAlpha>(go, duration);
        var widget = go.GetComponent<UIWidget>();
        comp.from = widget != null ? widget.alpha : 1f;
        comp.to = alpha;
        return comp;
    }

    protected override void Sample(float factor)
    {
        var widget = GetComponent<UIWidget>();
        if (widget != null) widget.alpha = from + (to - from) * factor;
    }
}
