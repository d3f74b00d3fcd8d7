/*
 * Fills an online list row with won, lost, currency and respect figures and a car icon, looking
 * its children up by name in Awake. The icon loads through a fallback chain: the user texture
 * first, then the older user texture if that fails, then a stock thumbnail, with each step started
 * by the previous callback. All three paths are released on destroy.
 */
using UnityEngine;

public class ScrollListItemOnline : MonoBehaviour {
	private UILabel _wonLabel;
    private UILabel _lostLabel;
    private UILabel _softCurLabel;
    private UILabel _respectLabel;
	
	private GameObject _separatorGameObj;
    private UITexture _iconTexture;

    private BoxCollider _boxCollider;

    private string _userTexturePath;
    private string _userOldTexturePath;
    private string _stockTexturePath;

	void Awake ()
	{
        _boxCollider = gameObject.GetComponent<BoxCollider>();
		_separatorGameObj = EB.Util.GetObjectExactMatch(gameObject, "Separator");
		_wonLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "IconWon"));
		_lostLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "IconLost"));
		_softCurLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "IconCurrency"));
        _respectLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "IconRespect"));
		_iconTexture = EB.Util.FindComponent<UITexture>(EB.Util.GetObjectExactMatch(gameObject, "carTexture"));

        UIPanel panel = gameObject.GetComponent<UIPanel>();
        // Any UIPanel on this row is removed.
        if (panel != null) { Destroy(panel); }
	}

    public Vector2 Size
    {
        get
        {
            // Size is read from the BoxCollider's x and y, so Awake must have run first.
            return new Vector2(_boxCollider.size.x, _boxCollider.size.y);
        }
    }
	
	public void ToggleSeparator(bool enable)
	{
		NGUITools.SetActive(_separatorGameObj, enable);
	}
	
	public void SetParameters(float won, float lost, float currencyReward, float respect, string userTexturePath, string userOldTexturePath, string textureName)
	{
        // The format rounds to a whole number, so 12.6 shows as 13.
        _wonLabel.text = string.Format("{0:0}", won);
        _lostLabel.text = string.Format("{0:0}", lost);
        _softCurLabel.text = string.Format("{0:0}", currencyReward);
        _respectLabel.text = string.Format("{0:0}", respect);

        _userTexturePath = userTexturePath;
        _userOldTexturePath = userOldTexturePath;
        // The stock path is built before any load starts so that the fallback chain can reach it.
        _stockTexturePath = "ui_thumbnails/" + textureName;

        TexturePoolManager.Instance.LoadTexture(_userTexturePath, this, OnUserTextureLoaded);
	}

    void OnUserTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _iconTexture.mainTexture = texture;
            // The icon's TextureFade component must exist for every successful load.
            _iconTexture.GetComponent<TextureFade>().SetTexture(_iconTexture);            
        }
        else
        {
            TexturePoolManager.Instance.LoadTexture(_userOldTexturePath, this, OnUserOldTextureLoaded);
        }
    }

    void OnUserOldTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _iconTexture.mainTexture = texture;
            _iconTexture.GetComponent<TextureFade>().SetTexture(_iconTexture);
        }
        else
        {
            TexturePoolManager.Instance.LoadTexture(_stockTexturePath, this, OnStockTextureLoaded);
        }
    }

    void OnStockTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _iconTexture.mainTexture = texture;
            // Only the stock thumbnail is made pixel-perfect; if that load also fails, the icon
            // keeps its previous texture.
            _iconTexture.MakePixelPerfect();    // make it look clearer
            _iconTexture.GetComponent<TextureFade>().SetTexture(_iconTexture);
        }
    }

    void OnDestroy()
    {
        // Each path is released whether or not the chain reached its load.
        TexturePoolManager.Instance.ReleaseTexture(_userTexturePath);
        TexturePoolManager.Instance.ReleaseTexture(_userOldTexturePath);
        TexturePoolManager.Instance.ReleaseTexture(_stockTexturePath);
    }
}
