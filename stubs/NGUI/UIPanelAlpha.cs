// Replacement for the NGUI UI kit: UIPanelAlpha (fades every widget under it by one factor).
using System.Collections.Generic;
using UnityEngine;

public partial class UIPanelAlpha : MonoBehaviour
{
    readonly Dictionary<UIWidget, float> _baseAlpha = new Dictionary<UIWidget, float>();
    float _alpha = 1f;

    public float alpha
    {
        get { return _alpha; }
        set
        {
            _alpha = Mathf.Clamp01(value);
            foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
            {
                if (!_baseAlpha.TryGetValue(w, out float a))
                {
                    _baseAlpha[w] = a = w.alpha;
                }
                w.alpha = a * _alpha;
            }
        }
    }
}
