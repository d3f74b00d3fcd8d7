// Replacement for the NGUI UI kit: UIWidget.
using UnityEngine;

public partial class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    [SerializeField] Color _color = Color.white;
    [SerializeField] int _depth;
    [SerializeField] Pivot _pivot = Pivot.Center;
    int _changedFrame = -10;

    public Color color
    {
        get { return _color; }
        set
        {
            if (_color != value)
            {
                _color = value;
                MarkAsChanged();
            }
        }
    }

    public float alpha
    {
        get { return _color.a; }
        set
        {
            Color c = _color;
            c.a = value;
            color = c;
        }
    }

    public int depth
    {
        get { return _depth; }
        set
        {
            // Marks the widget changed even when the depth is the same, whereas NGUI's widget does
            // nothing for an unchanged depth.
            _depth = value;
            MarkAsChanged();
        }
    }

    public Pivot pivot
    {
        get { return _pivot; }
        set
        {
            // Only stored: NGUI's widget moves itself so that a new pivot leaves it drawn in
            // place.
            _pivot = value;
            MarkAsChanged();
        }
    }

    public Transform cachedTransform => transform;

    public virtual Vector2 relativeSize => Vector2.one;

    public Vector2 pivotOffset
    {
        get
        {
            Vector2 v = Vector2.zero;
            if (_pivot == Pivot.Top || _pivot == Pivot.Center || _pivot == Pivot.Bottom)
            {
                v.x = -0.5f;
            }
            else if (_pivot == Pivot.TopRight || _pivot == Pivot.Right || _pivot == Pivot.BottomRight)
            {
                v.x = -1f;
            }
            if (_pivot == Pivot.Left || _pivot == Pivot.Center || _pivot == Pivot.Right)
            {
                v.y = 0.5f;
            }
            else if (_pivot == Pivot.BottomLeft || _pivot == Pivot.Bottom || _pivot == Pivot.BottomRight)
            {
                v.y = 1f;
            }
            return v;
        }
    }

    public void MarkAsChanged()
    {
        _changedFrame = Time.frameCount;
    }

    // Changed this frame or the one before: the panel of real NGUI clears the flag once it has redrawn.
    public bool HasChanged()
    {
        return _changedFrame >= Time.frameCount - 1;
    }

    // Widgets snap to whole pixels (the art's pixel sizes are not known here, so the scale is kept).
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
        MarkAsChanged();
    }
}
