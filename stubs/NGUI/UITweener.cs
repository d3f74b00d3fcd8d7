// Replacement for the NGUI UI kit: UITweener, the base of the Tween* components.
using UnityEngine;

public abstract partial class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
        BounceIn,
        BounceOut,
    }

    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    public GameObject eventReceiver;
    public string callWhenFinished;
    public EB.Action<UITweener> onFinished;

    bool _started;
    float _startTime;
    float _lastTime;
    float _factor;
    float _direction = 1f;

    float Now => ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;

    void Start()
    {
        Update();
    }

    void Update()
    {
        float now = Now;
        if (!_started)
        {
            _started = true;
            _startTime = now + delay;
            _lastTime = _startTime;
        }
        if (now < _startTime)
        {
            return;
        }
        float step = duration > 0f ? (now - _lastTime) / duration : 1000f;
        _lastTime = now;
        _factor += _direction * step;
        if (style == Style.Loop && _factor > 1f)
        {
            _factor -= Mathf.Floor(_factor);
        }
        else if (style == Style.PingPong && (_factor > 1f || _factor < 0f))
        {
            _factor = _factor > 1f ? 2f - _factor : -_factor;
            _direction = -_direction;
        }
        if (style == Style.Once && (_factor >= 1f || _factor <= 0f) && step > 0f)
        {
            _factor = Mathf.Clamp01(_factor);
            Sample(_factor, true);
            if (onFinished != null)
            {
                onFinished(this);
            }
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            {
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
            }
            if ((_factor == 1f && _direction > 0f) || (_factor == 0f && _direction < 0f))
            {
                enabled = false;
            }
        }
        else
        {
            Sample(_factor, false);
        }
    }

    public void Sample(float factor, bool isFinished)
    {
        float v = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn:
                v = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - v));
                break;
            case Method.EaseOut:
                v = Mathf.Sin(0.5f * Mathf.PI * v);
                break;
            case Method.EaseInOut:
                v -= Mathf.Sin(v * 2f * Mathf.PI) / (2f * Mathf.PI);
                break;
            case Method.BounceIn:
                v = Bounce(v);
                break;
            case Method.BounceOut:
                v = 1f - Bounce(1f - v);
                break;
        }
        // The eased value goes straight to OnUpdate here; NGUI's UITweener also runs it through
        // its animationCurve and steeperCurves settings, which this stub lacks.
        OnUpdate(v, isFinished);
    }

    static float Bounce(float v)
    {
        if (v < 0.363636f)
        {
            return 7.5625f * v * v;
        }
        if (v < 0.727272f)
        {
            v -= 0.545454f;
            return 7.5625f * v * v + 0.75f;
        }
        if (v < 0.909090f)
        {
            v -= 0.818181f;
            return 7.5625f * v * v + 0.9375f;
        }
        v -= 0.9545454f;
        return 7.5625f * v * v + 0.984375f;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward)
    {
        _direction = forward ? 1f : -1f;
        enabled = true;
    }

    public void Reset()
    {
        _started = false;
        _factor = _direction < 0f ? 1f : 0f;
        Sample(_factor, false);
    }

    public void Toggle()
    {
        _direction = _factor > 0f ? -1f : 1f;
        enabled = true;
    }

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        comp._started = false;
        comp._factor = 0f;
        comp._direction = 1f;
        comp.duration = duration;
        comp.style = Style.Once;
        comp.eventReceiver = null;
        comp.callWhenFinished = null;
        comp.onFinished = null;
        comp.enabled = true;
        return comp;
    }

    // Begin<T> for TweenAlpha and TweenColor: fromTo sets where the tween starts and ends; one of no duration is at
    // its end at once.
    protected static T Begin<T>(GameObject go, float duration, System.Action<T> fromTo) where T : UITweener
    {
        T comp = Begin<T>(go, duration);
        fromTo(comp);
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
