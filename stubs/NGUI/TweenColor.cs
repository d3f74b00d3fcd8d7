// Replacement for the NGUI UI kit: TweenColor (tints the widget it sits on).
using UnityEngine;

public partial class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    /// <summary>
    /// Only a child UIWidget is tinted here; NGUI's TweenColor also tints a Light or material.
    /// </summary>
    public Color color
    {
        get
        {
            UIWidget widget = GetComponentInChildren<UIWidget>();
            return widget != null ? widget.color : Color.black;
        }
        set
        {
            UIWidget widget = GetComponentInChildren<UIWidget>();
            if (widget != null)
            {
                widget.color = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        color = Color.Lerp(from, to, factor);
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        return Begin<TweenColor>(go, duration, comp =>
        {
            comp.from = comp.color;
            comp.to = color;
        });
    }
}
