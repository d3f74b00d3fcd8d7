// Replacement for the NGUI UI kit: TweenAlpha (fades the panel or the widget it sits on).
using UnityEngine;

public partial class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float alpha
    {
        get
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel != null)
            {
                return panel.alpha;
            }
            UIWidget widget = GetComponentInChildren<UIWidget>();
            return widget != null ? widget.alpha : 0f;
        }
        set
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.alpha = value;
                return;
            }
            UIWidget widget = GetComponentInChildren<UIWidget>();
            if (widget != null)
            {
                widget.alpha = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        alpha = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        return Begin<TweenAlpha>(go, duration, comp =>
        {
            comp.from = comp.alpha;
            comp.to = alpha;
        });
    }
}
