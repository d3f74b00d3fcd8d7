// Replacement for the NGUI UI kit: UIButtonColor (tints a widget while its button is pressed).
using UnityEngine;

public partial class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
    public Color pressed = Color.grey;
    public float duration = 0.2f;

    protected Color _defaultColor = Color.white;

    protected virtual void Awake()
    {
        if (tweenTarget == null)
        {
            tweenTarget = gameObject;
        }
        UIWidget widget = tweenTarget.GetComponent<UIWidget>();
        if (widget != null)
        {
            _defaultColor = widget.color;
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (enabled)
        {
            // Release always restores the default colour; NGUI's UIButtonColor uses hover while
            // still highlighted.
            TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : _defaultColor);
        }
    }
}
