/*
 * Fills a sale message card: after the shared setup it writes the upper-cased subject and banner
 * text and two plain description lines. It then loads the card image only when the card has a
 * texture widget and the template gives a non-empty image URL.
 */
using UnityEngine;
using EB.Sparx;

public class MotdSale : MotdPopupItem {

    // Use this for initialization
    public override void Init(MOTDTemplate template, MotdPopupUI parent)
    {
        base.Init(template, parent);   
        InitLabel("LabelSubject", "subject", true);
        InitLabel("LabelBanner", "bannerText", true);
        InitLabel("LabelDesc1", "descriptionLine1", false);       
        InitLabel("LabelDesc2", "descriptionLine2", false);        
        if (_texture != null) {
            _imageUrl = template.GetParamAsImage("imageURL");
            if (!string.IsNullOrEmpty(_imageUrl)) {
                TexturePoolManager.Instance.LoadTexture(_imageUrl, this, OnTextureLoaded);
            }
        }
    }
}
