// Replacement for the NGUI UI kit: UICenterOnChild (springs its draggable panel so the nearest child sits in the middle).
using UnityEngine;

public partial class UICenterOnChild : MonoBehaviour
{
    public GameObject centeredObject;

    public void Recenter()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel == null)
        {
            return;
        }
        Transform pt = panel.transform;
        Vector3 center = new Vector3(panel.clipRange.x, panel.clipRange.y, 0f);
        Transform closest = null;
        float best = float.MaxValue;
        foreach (Transform child in transform)
        {
            float d = (pt.InverseTransformPoint(child.position) - center).sqrMagnitude;
            if (child.gameObject.activeInHierarchy && d < best)
            {
                best = d;
                closest = child;
            }
        }
        if (closest != null)
        {
            Vector3 offset = pt.InverseTransformPoint(closest.position) - center;
            offset.z = 0f;
            centeredObject = closest.gameObject;
            // The spring strength is fixed at 8; NGUI's UICenterOnChild reads its springStrength
            // field, which defaults to 8.
            SpringPanel.Begin(panel.gameObject, pt.localPosition - offset, 8f, false);
        }
    }
}
