// Replacement for the NGUI UI kit: SpringPanel (eases an object, usually a clipped panel, to a target position).
using UnityEngine;

public partial class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool keepClipping;

    void Update()
    {
        Transform t = transform;
        Vector3 before = t.localPosition;
        // A plain Lerp by strength × deltaTime, clamped to 1, so the easing speed depends on frame
        // rate, unlike NGUI's frame-rate-independent spring step.
        Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.deltaTime));
        if ((after - target).sqrMagnitude < 0.0001f)
        {
            after = target;
            enabled = false;
        }
        t.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null && !keepClipping)
        {
            Vector3 moved = after - before;
            Vector4 cr = panel.clipRange;
            panel.clipRange = new Vector4(cr.x - moved.x, cr.y - moved.y, cr.z, cr.w);
        }
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength, bool keepClipping)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPanel>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.keepClipping = keepClipping;
        sp.enabled = true;
        return sp;
    }
}
