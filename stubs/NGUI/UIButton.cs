// Replacement for the NGUI UI kit: UIButton (a button is enabled while its collider is).
using UnityEngine;

public partial class UIButton : UIButtonColor
{
    public Color disabledColor = Color.grey;

    public bool isEnabled
    {
        get
        {
            Collider col = collider;
            return col != null && col.enabled;
        }
        set
        {
            Collider col = collider;
            if (col != null && col.enabled != value)
            {
                col.enabled = value;
                UpdateColor(value, false);
            }
        }
    }

    protected override void OnPress(bool isPressed)
    {
        if (isEnabled)
        {
            base.OnPress(isPressed);
        }
    }

    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        if (tweenTarget == null)
        {
            return;
        }
        Color c = shouldBeEnabled ? _defaultColor : disabledColor;
        // Immediate tweens zero seconds here; NGUI tweens 0.15 seconds, sets the color, then
        // disables the tween.
        TweenColor tc = TweenColor.Begin(tweenTarget, immediate ? 0f : 0.15f, c);
        if (immediate)
        {
            tc.color = c;
        }
    }
}
