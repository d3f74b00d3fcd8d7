/*
 * Places the visible widgets in a centred row. A first pass measures each shown widget's bounds in
 * this object's space and sums widths plus paddings. A second pass moves each widget so its left
 * edge sits at a running x, which starts at minus half that total.
 */
using UnityEngine;

/// <summary>
/// Lines up widgets left to right, each followed by its padding, with the row centred on this object.
/// Hidden widgets take no room.
/// </summary>
public class AlignUIElements : MonoBehaviour
{
    [System.Serializable]
    public class AlignedObject
    {
        public UIWidget widget;
        public float padding;
    }

    public AlignedObject[] alignedObjects = new AlignedObject[0];

    public void Reposition()
    {
        Bounds[] bounds = new Bounds[alignedObjects.Length];
        float total = 0f;
        for (int i = 0; i < alignedObjects.Length; i++)
        {
            if (Shown(alignedObjects[i]))
            {
                bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(transform, alignedObjects[i].widget.cachedTransform);
                total += bounds[i].size.x + alignedObjects[i].padding;
            }
        }
        float x = -total * 0.5f;
        for (int i = 0; i < alignedObjects.Length; i++)
        {
            if (Shown(alignedObjects[i]))
            {
                Transform t = alignedObjects[i].widget.cachedTransform;
                // Shifting by x minus bounds.min.x puts the widget's left edge at x whatever its
                // pivot. For example, with min.x 5 and x -60 the widget moves by -65.
                t.localPosition += new Vector3(x - bounds[i].min.x, 0f, 0f);
                x += bounds[i].size.x + alignedObjects[i].padding;
            }
        }
    }

    static bool Shown(AlignedObject entry)
    {
        return entry.widget != null && entry.widget.gameObject.activeInHierarchy;
    }
}
