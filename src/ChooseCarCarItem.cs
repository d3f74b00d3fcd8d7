/*
 * A list entry on a car selection screen. Awake caches its child widgets by exact name and starts
 * deselected. Init shows the car's PI over its default-class max PI, its name and logo, and
 * requests the checkmark and thumbnail textures from TexturePoolManager. The textures arrive
 * through callbacks, and OnDestroy releases both paths to pair with the loads made in Init.
 */
using UnityEngine;

public class ChooseCarCarItem : MonoBehaviour
{
    private GameObject _selectionHolder;
    private string _curTexturePath;
    private UITexture _thumbnailTexture; // is a raw image so that it renders without the frameregular, and can be sized independently.
    private UITexture _checkTexture;
    private UISprite _logoIcon;
    private UILabel _piLabel;
    private UILabel _maxPiLabel;
    private UILabel _nameLabel;
    private CarDB.CarMetaData _carMetaData;
    /// <summary>
    /// -1 is the value Init uses when no sale index is given.
    /// </summary>
    private int _saleIndex = -1;

    void Awake()
    {
        _thumbnailTexture = EB.Util.GetObjectExactMatch(gameObject, "ThumbnailTexture").GetComponent<UITexture>();
        _checkTexture = EB.Util.GetObjectExactMatch(gameObject, "CheckTexture").GetComponent<UITexture>();
        _piLabel = EB.Util.GetObjectExactMatch(gameObject, "LabelPI").GetComponent<UILabel>();
        _maxPiLabel = EB.Util.GetObjectExactMatch(gameObject, "LabelMaxPI").GetComponent<UILabel>();
        _nameLabel = EB.Util.GetObjectExactMatch(gameObject, "NameLabel").GetComponent<UILabel>();
        _logoIcon = EB.Util.GetObjectExactMatch(gameObject, "LogoIcon").GetComponent<UISprite>();
        _selectionHolder = EB.Util.GetObjectExactMatch(gameObject, "SelectionHolder");
        // Starts hidden, so only an explicit Select shows the highlight.
        Deselect();
    }

    public void Init(CarDB.CarMetaData metaData, int saleIndex = -1)
    {
        _carMetaData = metaData;
        _saleIndex = saleIndex;

        // The current PI comes from the recipe CarDB returns for this metadata, and the max uses
        // the car's own name with no prestige substitution.
        _piLabel.text = CarStatsDisplayHelper.Instance.GetPIFromRecipe(CarDB.GetRecipe(metaData)).ToString();
        _maxPiLabel.text = "/" + CarStatsDisplayHelper.Instance.GetMaxPiForDefaultClass(metaData).ToString();
        _nameLabel.text = metaData.friendlyName;
        _logoIcon.spriteName = metaData.logoSpriteName;
        _logoIcon.MakePixelPerfect();
        // MakePixelPerfect resets the sprite to its native size, so the 0.63 scale must be applied
        // after it.
        _logoIcon.transform.localScale *= 0.63f;
                
        TexturePoolManager.Instance.LoadTexture("ui_misc/checkmark", this, OnCheckmarkTextureLoaded);
        UpdateCarThumbnail(_carMetaData);
    }

    // Highlight, indicating to the user this is the selected car item.
    public void Select()
    {
        _selectionHolder.SetActive(true);
    }

    public void Deselect()
    {
        _selectionHolder.SetActive(false);
    }

    private void UpdateCarThumbnail(CarDB.CarMetaData metaData)
    {
        // Thumbnails are keyed by the car's internal name, and the path is stored so the failure
        // log and ReleaseTextures use the same key.
        _curTexturePath = "ui_thumbnails/" + metaData.name;
        TexturePoolManager.Instance.LoadTexture(_curTexturePath, this, OnThumbnailTextureLoaded);
    }

    public void OnThumbnailTextureLoaded(Texture2D texture)
    {
        // On a failed load the widget keeps its previous texture and only a warning is logged.
        if (texture == null)
        {
            EB.Debug.LogWarning("ChooseCarCarItem: failed to load thumbnail: " + _curTexturePath);    
            return;
        }

        _thumbnailTexture.mainTexture = texture;
    }

    public void OnCheckmarkTextureLoaded(Texture2D texture)
    {
        if (texture == null)
        {
            EB.Debug.LogWarning("ChooseCarCarItem: failed to load checkmark texture!");    
            return;
        }

        _checkTexture.mainTexture = texture;
    }

    public void OnTextureFadeInComplete(UITweener tweener)
    {
        // Destroys only the tween component and leaves the item's game object in place.
        Destroy(tweener);
    }

    private void ReleaseTextures()
    {
        // Both releases match the two LoadTexture calls made in Init.
        TexturePoolManager.Instance.ReleaseTexture(_curTexturePath);
        TexturePoolManager.Instance.ReleaseTexture("ui_misc/checkmark");
    }

    void OnDestroy()
    {        
        ReleaseTextures();
    }

    public CarDB.CarMetaData CarMetaData
    {
        get { return _carMetaData; }
    }

    public int SaleIndex
    {
        get { return _saleIndex; }
    }
}
