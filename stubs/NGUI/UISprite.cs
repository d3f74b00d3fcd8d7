// Replacement for the NGUI UI kit: UISprite.
using UnityEngine;

public partial class UISprite : UIWidget
{
    [SerializeField] UIAtlas _atlas;
    [SerializeField] string _spriteName;

    public UIAtlas atlas
    {
        get { return _atlas; }
        set
        {
            // Only stored: unlike NGUI, no first sprite is taken from the atlas.
            _atlas = value;
            MarkAsChanged();
        }
    }

    public string spriteName
    {
        get { return _spriteName; }
        set
        {
            if (_spriteName != value)
            {
                _spriteName = value;
                MarkAsChanged();
            }
        }
    }
}
