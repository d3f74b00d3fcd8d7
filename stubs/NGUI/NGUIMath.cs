// Replacement for the NGUI UI kit: NGUIMath (widget bounds).
using UnityEngine;

public static partial class NGUIMath
{
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return Enclose(trans, null);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        return Enclose(child, root);
    }

    // Bounds of every widget under `trans`: world space, or the local space of `space` when given.
    static Bounds Enclose(Transform trans, Transform space)
    {
        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0)
        {
            return new Bounds(space == null ? trans.position : Vector3.zero, Vector3.zero);
        }
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = -min;
        foreach (UIWidget w in widgets)
        {
            Vector2 size = w.relativeSize;
            Vector2 offset = w.pivotOffset;
            float x = offset.x * size.x;
            float y = offset.y * size.y;
            for (int corner = 0; corner < 4; corner++)
            {
                Vector3 v = new Vector3(x + (corner & 1) * size.x, y - (corner >> 1) * size.y, 0f);
                v = w.cachedTransform.TransformPoint(v);
                if (space != null)
                {
                    v = space.InverseTransformPoint(v);
                }
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}
