/*
 * Fills a single-image message card: after the shared setup it writes the upper-cased subject and
 * the plain description, then loads the image only when the card has a texture widget.
 */
using UnityEngine;
using EB.Sparx;

public class Motd1Image : MotdPopupItem
{
    // Use this for initialization
    public override void Init(MOTDTemplate template, MotdPopupUI parent)
    {
        base.Init(template, parent);   
        InitLabel("LabelSubtitle", "subject", true);
        InitLabel("LabelDesc", "text", false);
        if (_texture != null)
        {
            _imageUrl = template.GetParamAsImage("imageURL");
            if (!string.IsNullOrEmpty(_imageUrl))
            {
                TexturePoolManager.Instance.LoadTexture(_imageUrl, this, OnTextureLoaded);
            }
        }
    }
}
