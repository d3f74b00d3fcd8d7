// Replacement for the NGUI UI kit: UITexture.
using UnityEngine;

public partial class UITexture : UIWidget
{
    [SerializeField] Texture _mainTexture;

    public Texture mainTexture
    {
        get { return _mainTexture; }
        set
        {
            _mainTexture = value;
            MarkAsChanged();
        }
    }
}
