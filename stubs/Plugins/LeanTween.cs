// Replacement for the LeanTween plug-in: frame-driven tweens run from EngineHost.FrameCallbacks, with easing, delay, loops and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    linear,
    easeInOutQuad,
    easeInOutQuart,
    easeOutCubic,
    easeOutSine,
    easeInOutSine,
    easeInCirc,
    easeOutCirc,
    easeInBack,
    easeOutBack,
    easeOutBounce
}

public class LTDescr
{
    internal GameObject target;
    internal float time;
    internal float delay;
    internal float passed;
    internal bool started;
    internal bool cancelled;
    internal bool reversing;
    internal int loopsLeft;
    internal bool pingPong;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action init;
    internal Action<float> apply;
    internal Action<float> onUpdate;
    internal Action onStart;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    // Each loop runs to the end and back again; loops <= 0 repeats for ever.
    public LTDescr setLoopPingPong(int loops = -1)
    {
        pingPong = true;
        loopsLeft = loops > 0 ? loops : -1;
        return this;
    }

    // Restarts from the beginning for ever.
    public LTDescr setLoopClamp()
    {
        pingPong = false;
        loopsLeft = -1;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> callback)
    {
        onUpdate = callback;
        return this;
    }

    public LTDescr setOnStart(Action callback)
    {
        onStart = callback;
        return this;
    }

    public LTDescr setOnComplete(Action callback)
    {
        onComplete = callback;
        return this;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static readonly Action frameCallback = update;
    private static readonly Action resetCallback = () => tweens.Clear();

    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr tween in tweens)
        {
            if (ReferenceEquals(tween.target, gameObject))
            {
                tween.cancelled = true;
            }
        }
        tweens.RemoveAll(tween => tween.cancelled);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        LTDescr tween = add(gameObject, delayTime, null, null);
        tween.onComplete = callback;
        return tween;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr tween = null;
        tween = add(gameObject, time, null, e =>
        {
            if (tween.onUpdate != null)
            {
                tween.onUpdate(from + (to - from) * e);
            }
        });
        return tween;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        Vector3 from = Vector3.zero;
        return add(gameObject, time, () => from = transform.position, e => transform.position = from + (to - from) * e);
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        Vector2 from = Vector2.zero;
        Vector2 target = to;
        return add(rectTransform.gameObject, time, () => from = rectTransform.anchoredPosition, e => rectTransform.anchoredPosition = from + (target - from) * e);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        Vector3 from = Vector3.zero;
        return add(gameObject, time, () => from = transform.localPosition, e => transform.localPosition = from + (to - from) * e);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform transform = gameObject.transform;
        float from = 0;
        return add(gameObject, time, () => from = transform.localPosition.y, e =>
        {
            Vector3 position = transform.localPosition;
            position.y = from + (to - from) * e;
            transform.localPosition = position;
        });
    }

    public static LTDescr moveX(RectTransform rectTransform, float to, float time)
    {
        float from = 0;
        return add(rectTransform.gameObject, time, () => from = rectTransform.anchoredPosition.x, e =>
        {
            Vector2 position = rectTransform.anchoredPosition;
            position.x = from + (to - from) * e;
            rectTransform.anchoredPosition = position;
        });
    }

    public static LTDescr moveY(RectTransform rectTransform, float to, float time)
    {
        float from = 0;
        return add(rectTransform.gameObject, time, () => from = rectTransform.anchoredPosition.y, e =>
        {
            Vector2 position = rectTransform.anchoredPosition;
            position.y = from + (to - from) * e;
            rectTransform.anchoredPosition = position;
        });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        Vector3 from = Vector3.zero;
        return add(gameObject, time, () => from = transform.localScale, e => transform.localScale = from + (to - from) * e);
    }

    // Turns the UI element's z angle to the given angle.
    public static LTDescr rotate(RectTransform rectTransform, float to, float time)
    {
        Vector3 from = Vector3.zero;
        return add(rectTransform.gameObject, time, () => from = rectTransform.localEulerAngles, e => rectTransform.localEulerAngles = new Vector3(from.x, from.y, from.z + (to - from.z) * e));
    }

    // Adds the angle about a world axis.
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Transform transform = gameObject.transform;
        Quaternion from = Quaternion.identity;
        return LeanTween.add(gameObject, time, () => from = transform.rotation, e => transform.rotation = Quaternion.AngleAxis(add * e, axis) * from);
    }

    // Adds the angle about an axis of the object's own space.
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Transform transform = gameObject.transform;
        Quaternion from = Quaternion.identity;
        return LeanTween.add(gameObject, time, () => from = transform.localRotation, e => transform.localRotation = from * Quaternion.AngleAxis(add * e, axis));
    }

    // Fades the UI element's graphic to the given alpha.
    public static LTDescr alpha(RectTransform rectTransform, float to, float time)
    {
        Graphic graphic = rectTransform.GetComponent<Graphic>();
        float from = 0;
        return add(rectTransform.gameObject, time, () => from = graphic != null ? graphic.color.a : 0, e =>
        {
            if (graphic != null)
            {
                Color color = graphic.color;
                color.a = from + (to - from) * e;
                graphic.color = color;
            }
        });
    }

    private static LTDescr add(GameObject gameObject, float time, Action init, Action<float> apply)
    {
        if (!EngineHost.FrameCallbacks.Contains(frameCallback))
        {
            EngineHost.FrameCallbacks.Add(frameCallback);
        }
        if (!EngineHost.ResetCallbacks.Contains(resetCallback))
        {
            EngineHost.ResetCallbacks.Add(resetCallback);
        }
        LTDescr tween = new LTDescr { target = gameObject, time = time, init = init, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    private static void update()
    {
        float deltaTime = Time.deltaTime;
        foreach (LTDescr tween in tweens.ToArray())
        {
            try
            {
                step(tween, deltaTime);
            }
            catch (Exception exception)
            {
                tween.cancelled = true;
                Debug.LogException(exception);
            }
        }
        tweens.RemoveAll(tween => tween.cancelled);
    }

    private static void step(LTDescr tween, float deltaTime)
    {
        if (tween.cancelled)
        {
            return;
        }
        if (tween.target == null)
        {
            tween.cancelled = true;
            return;
        }
        if (tween.delay > 0)
        {
            tween.delay -= deltaTime;
            if (tween.delay > 0)
            {
                return;
            }
        }
        if (!tween.started)
        {
            tween.started = true;
            tween.init?.Invoke();
            tween.onStart?.Invoke();
        }
        else
        {
            tween.passed += deltaTime;
        }
        float ratio = tween.time > 0 ? Mathf.Clamp01(tween.passed / tween.time) : 1;
        float eased = ease(tween.ease, tween.reversing ? 1 - ratio : ratio);
        tween.apply?.Invoke(eased);
        if (ratio < 1 || tween.cancelled)
        {
            return;
        }
        if (tween.pingPong && !tween.reversing)
        {
            tween.reversing = true;
            tween.passed = 0;
            return;
        }
        tween.reversing = false;
        if (tween.loopsLeft != 0 && (tween.loopsLeft < 0 || --tween.loopsLeft > 0))
        {
            tween.passed = 0;
            return;
        }
        tween.cancelled = true;
        tween.onComplete?.Invoke();
    }

    private static float ease(LeanTweenType type, float t)
    {
        const float back = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
            case LeanTweenType.easeInOutQuart:
                return t < 0.5f ? 8 * t * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 4) / 2;
            case LeanTweenType.easeOutCubic:
                return 1 - Mathf.Pow(1 - t, 3);
            case LeanTweenType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2);
            case LeanTweenType.easeInOutSine:
                return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
            case LeanTweenType.easeInCirc:
                return 1 - Mathf.Sqrt(1 - t * t);
            case LeanTweenType.easeOutCirc:
                return Mathf.Sqrt(1 - (t - 1) * (t - 1));
            case LeanTweenType.easeInBack:
                return (back + 1) * t * t * t - back * t * t;
            case LeanTweenType.easeOutBack:
                return 1 + (back + 1) * Mathf.Pow(t - 1, 3) + back * Mathf.Pow(t - 1, 2);
            case LeanTweenType.easeOutBounce:
                if (t < 1 / 2.75f)
                {
                    return 7.5625f * t * t;
                }
                if (t < 2 / 2.75f)
                {
                    t -= 1.5f / 2.75f;
                    return 7.5625f * t * t + 0.75f;
                }
                if (t < 2.5f / 2.75f)
                {
                    t -= 2.25f / 2.75f;
                    return 7.5625f * t * t + 0.9375f;
                }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
            default:
                return t;
        }
    }
}
