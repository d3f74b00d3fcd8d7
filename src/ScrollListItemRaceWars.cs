/*
 * SetParameters stores the stock thumbnail path and asks the texture pool for the user's picture.
 * If that comes back null, a second load fetches the stock thumbnail.
 */
using UnityEngine;

// A race wars row: a car's picture, the player's own shot of it when there is one, else the stock
// thumbnail.
public class ScrollListItemRaceWars : MonoBehaviour
{
    public enum ITEM_TYPE
    {
        CAR
    }

    UITexture _iconTexture;
    BoxCollider _boxCollider;
    /// <summary>
    /// This is kept for the fallback load, which starts only after the user texture comes back
    /// empty.
    /// </summary>
    string _stockTexturePath;

    public Vector2 Size
    {
        // This reads the collider found in Awake, so it is valid only after Awake.
        get { return new Vector2(_boxCollider.size.x, _boxCollider.size.y); }
    }

    void Awake()
    {
        _boxCollider = gameObject.GetComponent<BoxCollider>();
        _iconTexture = EB.Util.FindComponent<UITexture>(EB.Util.GetObjectExactMatch(gameObject, "carTexture"));
    }

    public void SetParameters(ITEM_TYPE itemType, string userTexturePath, string textureName)
    {
        _stockTexturePath = "ui_thumbnails/" + textureName;
        TexturePoolManager.Instance.LoadTexture(userTexturePath, this, OnUserTextureLoaded);
    }

    void OnUserTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _iconTexture.mainTexture = texture;
        }
        else
        {
            TexturePoolManager.Instance.LoadTexture(_stockTexturePath, this, OnStockTextureLoaded);
        }
    }

    void OnStockTextureLoaded(Texture2D texture)
    {
        _iconTexture.mainTexture = texture;
    }
}
