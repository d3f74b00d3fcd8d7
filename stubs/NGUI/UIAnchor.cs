// Replacement for the NGUI UI kit: UIAnchor (keeps its settings; there is no screen to pin to).
using UnityEngine;

public partial class UIAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        TopLeft,
        TopRight,
        Center,
    }

    public Camera uiCamera;
    public UIWidget widgetContainer;
    public UIPanel panelContainer;
    public Side side = Side.Center;
    public Vector2 relativeOffset = Vector2.zero;
}
