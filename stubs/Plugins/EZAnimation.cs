// Replacement for EZ GUI's animation helpers: EZAnimation, the base of AnimatePosition/AnimateScale/AnimateRotation,
// with its easing functions and their shared factories (EZAnimation<T>). Animations run on the simulated clock, driven
// by the EZAnimator object.
using System.Collections.Generic;
using UnityEngine;

public abstract partial class EZAnimation
{
    public enum ANIM_MODE
    {
        By,
        To,
        FromTo,
        From,
        RevertTo,
        ToAndFrom,
    }

    /// <summary>
    /// Empty here; EZ GUI's EASING_TYPE names each easing curve, such as the linear and quadratic
    /// ones.
    /// </summary>
    public enum EASING_TYPE
    {
    }

    public delegate float Interpolator(float time, float start, float delta, float duration);

    static readonly List<EZAnimation> _running = new List<EZAnimation>();

    GameObject _subject;
    ANIM_MODE _mode;
    bool _hasStart;
    Vector3 _start;
    Vector3 _dest;
    Vector3 _delta;
    Interpolator _interpolator;
    float _duration;
    float _wait;
    float _elapsed;
    bool _realTime;
    bool _begun;
    EB.Action<EZAnimation> _startDelegate;
    EB.Action<EZAnimation> _endDelegate;

    protected abstract Vector3 Value { get; set; }

    protected GameObject Subject => _subject;

    protected static T Run<T>(T anim, GameObject sub, ANIM_MODE mode, bool hasStart, Vector3 start, Vector3 dest, Interpolator interp,
        float duration, float delay, EB.Action<EZAnimation> startDel, EB.Action<EZAnimation> del, bool realTime) where T : EZAnimation
    {
        anim._subject = sub;
        anim._mode = mode;
        anim._hasStart = hasStart;
        anim._start = start;
        anim._dest = dest;
        anim._interpolator = interp ?? linear;
        anim._duration = duration;
        anim._wait = delay;
        anim._realTime = realTime;
        anim._startDelegate = startDel;
        anim._endDelegate = del;
        _running.Add(anim);
        EZAnimator.Ensure();
        return anim;
    }

    internal static void Tick()
    {
        foreach (EZAnimation anim in _running.ToArray())
        {
            if (_running.Contains(anim))
            {
                anim.Step(anim._realTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    void Step(float dt)
    {
        if (_subject == null)
        {
            _running.Remove(this);
            return;
        }
        _wait -= dt;
        if (_wait > 0f)
        {
            return;
        }
        if (!_begun)
        {
            Begin();
            dt = -_wait;
        }
        _elapsed += dt;
        if (_elapsed >= _duration)
        {
            End();
            return;
        }
        Value = new Vector3(
            _interpolator(_elapsed, _start.x, _delta.x, _duration),
            _interpolator(_elapsed, _start.y, _delta.y, _duration),
            _interpolator(_elapsed, _start.z, _delta.z, _duration));
    }

    // Start and end are taken when the delay has run out: from the current value unless a start was given.
    void Begin()
    {
        _begun = true;
        Vector3 current = Value;
        Vector3 start = _hasStart ? _start : current;
        Vector3 end = _dest;
        // Only By and From are handled specially, so RevertTo and ToAndFrom run as plain To here;
        // EZ GUI's ToAndFrom comes back to the start after reaching the destination.
        if (_mode == ANIM_MODE.By)
        {
            end = start + _dest;
        }
        else if (_mode == ANIM_MODE.From && !_hasStart)
        {
            start = _dest;
            end = current;
        }
        _start = start;
        _dest = end;
        _delta = end - start;
        Value = start;
        if (_startDelegate != null)
        {
            _startDelegate(this);
        }
    }

    // Jumps to the end value and reports completion.
    public void End()
    {
        if (!_running.Remove(this))
        {
            return;
        }
        if (_subject != null)
        {
            if (!_begun)
            {
                Begin();
            }
            Value = _dest;
        }
        if (_endDelegate != null)
        {
            _endDelegate(this);
        }
    }

    // Stops where it is, without reporting completion.
    public void Stop()
    {
        _running.Remove(this);
    }

    public static float linear(float t, float b, float c, float d)
    {
        return c * t / d + b;
    }

    public static float quadraticOut(float t, float b, float c, float d)
    {
        t /= d;
        return -c * t * (t - 2f) + b;
    }

    public static float quarticIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * t * t + b;
    }

    public static float quarticOut(float t, float b, float c, float d)
    {
        t = t / d - 1f;
        return -c * (t * t * t * t - 1f) + b;
    }

    public static float sinusIn(float t, float b, float c, float d)
    {
        return -c * Mathf.Cos(t / d * (Mathf.PI / 2f)) + c + b;
    }

    public static float sinusOut(float t, float b, float c, float d)
    {
        return c * Mathf.Sin(t / d * (Mathf.PI / 2f)) + b;
    }

    public static float sinusInOut(float t, float b, float c, float d)
    {
        return -c / 2f * (Mathf.Cos(Mathf.PI * t / d) - 1f) + b;
    }

    public static float expInOut(float t, float b, float c, float d)
    {
        if (t <= 0f)
        {
            return b;
        }
        if (t >= d)
        {
            return b + c;
        }
        t /= d / 2f;
        if (t < 1f)
        {
            return c / 2f * Mathf.Pow(2f, 10f * (t - 1f)) + b;
        }
        return c / 2f * (2f - Mathf.Pow(2f, -10f * (t - 1f))) + b;
    }

    const float Overshoot = 1.70158f;

    public static float backIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * ((Overshoot + 1f) * t - Overshoot) + b;
    }

    public static float backOut(float t, float b, float c, float d)
    {
        t = t / d - 1f;
        return c * (t * t * ((Overshoot + 1f) * t + Overshoot) + 1f) + b;
    }

    public static float bounceOut(float t, float b, float c, float d)
    {
        t /= d;
        if (t < 1f / 2.75f)
        {
            return c * (7.5625f * t * t) + b;
        }
        if (t < 2f / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return c * (7.5625f * t * t + 0.75f) + b;
        }
        if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return c * (7.5625f * t * t + 0.9375f) + b;
        }
        t -= 2.625f / 2.75f;
        return c * (7.5625f * t * t + 0.984375f) + b;
    }
}

// The factories AnimatePosition, AnimateScale and AnimateRotation share: Do runs on the game clock; DoRT on the real
// clock, so it runs on while the game is paused (timeScale 0).
public abstract class EZAnimation<T> : EZAnimation where T : EZAnimation<T>, new()
{
    public static T Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float duration, float delay = 0f,
        EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new T(), sub, mode, false, Vector3.zero, dest, interp, duration, delay, startDel, del, false);
    }

    public static T Do(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float duration,
        float delay = 0f, EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new T(), sub, mode, true, start, dest, interp, duration, delay, startDel, del, false);
    }

    public static T DoRT(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float duration, float delay = 0f,
        EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new T(), sub, mode, false, Vector3.zero, dest, interp, duration, delay, startDel, del, true);
    }

    public static T DoRT(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float duration,
        float delay = 0f, EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new T(), sub, mode, true, start, dest, interp, duration, delay, startDel, del, true);
    }
}
