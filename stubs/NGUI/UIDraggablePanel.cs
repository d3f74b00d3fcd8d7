// Replacement for the NGUI UI kit: UIDraggablePanel (a clipped panel whose contents scroll).
using UnityEngine;

public partial class UIDraggablePanel : MonoBehaviour
{
    public Vector3 scale = new Vector3(1f, 0f, 0f);
    // Pixels moved per unit of Scroll().
    public float scrollWheelFactor = 100f;
    public bool disableDragIfFits;
    public bool repositionClipping;
    public Vector3 currentMomentum = Vector3.zero;

    Vector3 _startPosition;
    Vector4 _startClip;

    void Awake()
    {
        _startPosition = transform.localPosition;
        UIPanel panel = GetComponent<UIPanel>();
        _startClip = panel != null ? panel.clipRange : Vector4.zero;
    }

    public void Scroll(float delta)
    {
        if (enabled && gameObject.activeInHierarchy)
        {
            MoveRelative(scale * (delta * scrollWheelFactor));
        }
    }

    public void ResetPosition()
    {
        transform.localPosition = _startPosition;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.clipRange = _startClip;
        }
    }

    // The panel moves one way and its clip window the other, so the contents slide under a fixed window.
    public void MoveRelative(Vector3 offset)
    {
        transform.localPosition += offset;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector4 cr = panel.clipRange;
            panel.clipRange = new Vector4(cr.x - offset.x, cr.y - offset.y, cr.z, cr.w);
        }
    }
}
