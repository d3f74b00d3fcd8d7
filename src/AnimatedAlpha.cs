using UnityEngine;

/// <summary>
/// Fades the widgets of its object from one alpha to another after a delay, each time it is
/// enabled, and then switches itself off.
/// </summary>
public class AnimatedAlpha : MonoBehaviour
{
    public float _fromAlpha = 1f;
    public float _toAlpha = 0f;
    public float _duration = 1f;
    public float _startDelay = 0f;

    float _elapsed;

    void OnEnable()
    {
        _elapsed = 0f;
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        float t = _duration > 0f ? Mathf.Clamp01((_elapsed - _startDelay) / _duration) : (_elapsed >= _startDelay ? 1f : 0f);
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
        {
            widget.alpha = Mathf.Lerp(_fromAlpha, _toAlpha, t);
        }
        if (t >= 1f)
        {
            enabled = false;
        }
    }
}
