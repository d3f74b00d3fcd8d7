/*
 * Drives one selectable entry in a language list. On wake it finds its child widgets, hides the
 * check mark and requests its flag icon from the texture pool; US English also loads a second
 * icon. Selecting it broadcasts its language from its parent downwards, so every sibling item,
 * this one included, receives OnLanguageItemClicked and either highlights or clears itself
 * depending on whether the language matches.
 */
using UnityEngine;

public class LanguageItem : MonoBehaviour
{
    /// <summary>
    /// Set per item in the scene; for every language except ENGLISH_US its enum name is appended to
    /// ui_languageicons/ to form the icon path.
    /// </summary>
    public EB.Language _language;
    private UISlicedSprite _background;
    private UISlicedSprite _background_dropShadow;
    private UITexture _iconTexture;
    private GameObject _curLanCheckMark;

    void Awake()
    {
        _background = EB.Util.GetObjectExactMatch(gameObject, "Background").GetComponent<UISlicedSprite>();
        _background_dropShadow = EB.Util.GetObjectExactMatch(gameObject, "BG_Dropshadow").GetComponent<UISlicedSprite>();
        _iconTexture = EB.Util.GetObjectExactMatch(gameObject, "Icon").GetComponent<UITexture>();
        _curLanCheckMark = EB.Util.GetObjectExactMatch(gameObject, "CurLanCheckMark");
        NGUITools.SetActive(_curLanCheckMark, false);

        // US English shows two icons: the US one goes into Icon through OnTextureLoaded, and the
        // UK one goes into Icon2 through OnSecondaryTextureLoaded.
        if (_language == EB.Language.ENGLISH_US)
        {
            TexturePoolManager.Instance.LoadTexture("ui_languageicons/English_US", this, OnTextureLoaded);
            TexturePoolManager.Instance.LoadTexture("ui_languageicons/English_UK", this, OnSecondaryTextureLoaded);
        }
        else
        {
            TexturePoolManager.Instance.LoadTexture("ui_languageicons/" + _language, this, OnTextureLoaded);
        }
    }

    public void Select()
    {
        OnClicked();
    }

    private void OnTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _iconTexture.mainTexture = texture;
            _iconTexture.MakePixelPerfect();

            _iconTexture.GetComponent<TextureFade>().SetTexture(_iconTexture);
        }
    }

    private void OnSecondaryTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            UITexture iconTexture2 = EB.Util.GetObjectExactMatch(gameObject, "Icon2").GetComponent<UITexture>();
            iconTexture2.mainTexture = texture;
            iconTexture2.MakePixelPerfect();

            iconTexture2.GetComponent<TextureFade>().SetTexture(_iconTexture);
        }
    }

    private void OnClicked()
    {
        // BroadcastMessage reaches the parent and all its descendants, which is how the other
        // items learn which one was chosen.
        base.gameObject.transform.parent.BroadcastMessage("OnLanguageItemClicked", _language);
    }

    private void OnLanguageItemClicked(EB.Language language)
    {
        // The selected look dims the background to alpha 0.15 and shows the drop shadow and check
        // mark; every other item returns to full alpha with both hidden.
        if (_language == language)
        {
            _background.color = new Color(1.0f, 1.0f, 1.0f, 0.15f);
            NGUITools.SetActive(_background_dropShadow.gameObject, true);
            NGUITools.SetActive(_curLanCheckMark, true);
        }
        else
        {
            _background.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            NGUITools.SetActive(_background_dropShadow.gameObject, false);
            NGUITools.SetActive(_curLanCheckMark, false);
        }
    }
}
