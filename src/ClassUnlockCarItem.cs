/*
 * A thumbnail item for class-unlock display. Init loads the car's thumbnail from
 * TexturePoolManager by its internal name, the callback assigns it to the child texture, and
 * OnDestroy releases the same path. Awake also caches the frame sprite and its starting color.
 */
using UnityEngine;

public class ClassUnlockCarItem : MonoBehaviour
{
    private MyCarsUI parent;

    private UITexture _thumbnailTexture; // is a raw image so that it renders without the frameregular, and can be sized independently.
    private string _curTexturePath;
    private UISprite _bgSprite;
    private Color _originalColor;
    void Awake()
    {
        _thumbnailTexture = EB.Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
        GameObject bgObj = EB.Util.GetObjectExactMatch(gameObject, "frameRegular");
        // The frame child and its sprite are optional; without them _bgSprite stays null and
        // _originalColor keeps its default.
        if (bgObj != null)
        {
            _bgSprite = bgObj.GetComponent<UISprite>();
            if (_bgSprite != null)
            {
                _originalColor = _bgSprite.color;
            }
        }
    }

    public void Init(CarDB.CarMetaData metaData)
    {
        UpdateCarThumbnail(metaData);
    }

    private void UpdateCarThumbnail(CarDB.CarMetaData metaData)
    {
        _curTexturePath = "ui_thumbnails/" + metaData.name;
        TexturePoolManager.Instance.LoadTexture(_curTexturePath, this, OnTextureLoaded);
    }

    public void OnTextureLoaded(Texture2D texture)
    {
        if (texture == null)
        {
            EB.Debug.LogWarning("failed to load thumbnail: " + _curTexturePath);    
            return;
        }

        _thumbnailTexture.mainTexture = texture;
    }

    private void ReleaseTexture()
    {
        TexturePoolManager.Instance.ReleaseTexture(_curTexturePath);
    }

    void OnDestroy()
    {        
        ReleaseTexture();
    }
}
