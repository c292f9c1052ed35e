// Stand-in for LeanTween: move/scale/value tweens run over the engine's frames with the named easing.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    /// <summary>
    /// Only eight of LeanTween's easing types are defined in this stub; the real LeanTweenType has
    /// many more, such as easeInCubic and easeOutElastic, which code built against this stub cannot
    /// name.
    /// </summary>
    linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine, easeOutBack
}

public class LTDescr
{
    internal GameObject target;
    internal int kind;                  // 0 moveLocal, 1 move, 2 scale, 3 value
    internal Vector3 from, to;
    internal bool fromSet;
    internal float time, delay, passed;
    internal float direction = 1f;
    internal int loopCount;             // ping-pong legs left (-1 forever); 0 plays once
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action onComplete, onStart;
    internal Action<float> onUpdate;
    internal bool done;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr setOnComplete(Action onCompleteAction) { onComplete = onCompleteAction; return this; }
    public LTDescr setOnStart(Action onStartAction) { onStart = onStartAction; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdateAction) { onUpdate = onUpdateAction; return this; }
    public LTDescr setLoopPingPong() { loopCount = -1; return this; }

    // loops there-and-back trips, then onComplete.
    public LTDescr setLoopPingPong(int loops) { loopCount = loops == -1 ? -1 : loops * 2; return this; }

    Vector3 Current()
    {
        Transform t = target.transform;
        return kind == 0 ? t.localPosition : kind == 1 ? t.position : kind == 2 ? t.localScale : from;
    }

    void Apply(float ratio)
    {
        Vector3 v = Vector3.LerpUnclamped(from, to, LeanTween.Ease(ease, ratio));
        if (kind == 0)
            target.transform.localPosition = v;
        else if (kind == 1)
            target.transform.position = v;
        else if (kind == 2)
            target.transform.localScale = v;
        if (onUpdate != null)
            onUpdate(v.x);
    }

    internal void Update(float dt)
    {
        if (target == null)
        {
            done = true;
            return;
        }
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f)
                return;
            dt = -delay;
        }
        if (!fromSet)
        {
            fromSet = true;
            from = Current();
            if (onStart != null)
                onStart();
        }
        passed += dt * direction;
        bool legDone = direction > 0f ? passed >= time : passed <= 0f;
        passed = Mathf.Clamp(passed, 0f, time);
        Apply(time > 0f ? passed / time : (direction > 0f ? 1f : 0f));
        if (!legDone)
            return;
        if (loopCount == 0 || loopCount == 1)
        {
            done = true;
            if (onComplete != null)
                onComplete();
            return;
        }
        if (loopCount > 1)
            loopCount--;
        direction = -direction;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(GameObject go, int kind, Vector3 from, Vector3 to, float time, bool fromSet)
    {
        var d = new LTDescr { target = go, kind = kind, from = from, to = to, time = time, fromSet = fromSet };
        tweens.Add(d);
        return d;
    }

    /// <summary>
    /// Only moveLocal, scale and value are offered here, unlike LeanTween, which also has move,
    /// rotate, alpha and many others; kind 1 (world move) is handled by LTDescr but no method here
    /// creates it.
    /// </summary>
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, 0, Vector3.zero, to, time, false); }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, 2, Vector3.zero, to, time, false); }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Add(gameObject, 3, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time, true).setOnUpdate(callOnUpdate);
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr d in tweens)
            if (ReferenceEquals(d.target, gameObject))
                d.done = true;
    }

    internal static void UpdateAll(float dt)
    {
        foreach (LTDescr d in tweens.ToArray())
            if (!d.done)
                try
                {
                    d.Update(dt);
                }
                catch (Exception e)
                {
                    d.done = true;
                    Debug.LogException(e);
                }
        tweens.RemoveAll(d => d.done);
    }

    internal static void Clear() { tweens.Clear(); }

    internal static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return -t * (t - 2f);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case LeanTweenType.easeOutBack:
                float s = 1.70158f, u = t - 1f;
                return u * u * ((s + 1f) * u + s) + 1f;
            default: return t;
        }
    }
}
