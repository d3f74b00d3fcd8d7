// Replacement for the NGUI UI kit: UIPanel.
using UnityEngine;

public partial class UIPanel : MonoBehaviour
{
    [SerializeField] float _alpha = 1f;
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    public Vector4 clipRange = Vector4.zero;
    public bool widgetsAreStatic;

    public float alpha
    {
        get { return _alpha; }
        // Only stores the clamped value; NGUI's panel also marks its widgets for redraw.
        set { _alpha = Mathf.Clamp01(value); }
    }
}
