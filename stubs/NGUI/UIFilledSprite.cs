// Replacement for the NGUI UI kit: UIFilledSprite.
using UnityEngine;

public partial class UIFilledSprite : UISprite
{
    [SerializeField] float _fillAmount = 1f;
    [SerializeField] bool _invert;

    public float fillAmount
    {
        get { return _fillAmount; }
        set
        {
            _fillAmount = Mathf.Clamp01(value);
            MarkAsChanged();
        }
    }

    public bool invert
    {
        get { return _invert; }
        set
        {
            _invert = value;
            MarkAsChanged();
        }
    }
}
