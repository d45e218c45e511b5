// Stand-in for the LeanTween plug-in, not LeanTween itself: tweens of position, value, colour and
// button alpha, run in the stand-in's frame loop, each ending exactly on its target.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This stub has only six ease types; the LeanTween plug-in has many more, such as easeInOutQuad
/// and easeOutBounce.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeOutExpo,
    easeOutCubic,
    easeInCubic,
    easeOutQuad,
    easeInQuad
}

public class LTDescr
{
    internal GameObject target;
    internal float time, delay, passed;
    internal LeanTweenType ease;
    internal Action begin, onComplete;
    internal Action<float> apply;
    private bool begun;

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    // One frame of the tween; true once it has reached its target.
    internal bool step()
    {
        passed += Time.deltaTime;
        if (passed < delay)
            return false;
        if (!begun)
        {
            begun = true;
            if (begin != null)
                begin();
        }
        float t = Math.Min((passed - delay) / time, 1f);
        apply(t >= 1f ? 1f : eased(t));
        return t >= 1f;
    }

    private float eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
            case LeanTweenType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInQuad: return t * t;
        }
        return t;
    }
}

public static class LeanTween
{
    private static List<LTDescr> tweens = new List<LTDescr>();

    private static LTDescr add(GameObject target, float time, Action begin, Action<float> apply)
    {
        LTDescr d = new LTDescr { target = target, time = time, begin = begin, apply = apply };
        tweens.Add(d);
        return d;
    }

    private static float lerp(float from, float to, float t)
    {
        return t >= 1f ? to : from + (to - from) * t;
    }

    private static Vector3 lerp(Vector3 from, Vector3 to, float t)
    {
        return new Vector3(lerp(from.x, to.x, t), lerp(from.y, to.y, t), lerp(from.z, to.z, t));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = Vector3.zero;
        return add(gameObject, time, () => from = gameObject.transform.position, t => gameObject.transform.position = lerp(from, to, t));
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        return move(rectTransform.gameObject, to, time);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = Vector3.zero;
        return add(gameObject, time, () => from = gameObject.transform.localPosition, t => gameObject.transform.localPosition = lerp(from, to, t));
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return add(gameObject, time, null, t => callOnUpdate(lerp(from, to, t)));
    }

    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        Material m = gameObject.GetComponent<Renderer>().material;
        Color from = m.color;
        return add(gameObject, time, () => from = m.color, t => m.color = new Color(lerp(from.r, to.r, t), lerp(from.g, to.g, t), lerp(from.b, to.b, t), lerp(from.a, to.a, t)));
    }

    public static LTDescr alpha(RectTransform rectTransform, float to, float time)
    {
        Button b = rectTransform.GetComponent<Button>();
        float from = 0f;
        return add(rectTransform.gameObject, time, () => from = b.colors.normalColor.a, t => b.colors.normalColor.a = lerp(from, to, t));
    }

    public static void cancel(GameObject gameObject)
    {
        tweens.RemoveAll(d => d.target == gameObject);
    }

    internal static void update()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (tweens.Contains(d) && d.step())
            {
                tweens.Remove(d);
                if (d.onComplete != null)
                    d.onComplete();
            }
        }
    }

    internal static void reset()
    {
        tweens.Clear();
    }
}
