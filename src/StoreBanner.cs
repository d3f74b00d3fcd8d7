/*
 * Sale banner for the store screen. Besides the common widgets found by name, it loads the sale's
 * chevron image on Start and shows it on the "TextureSaleFlag" child.
 */
using UnityEngine;

public class StoreBanner : SaleBannerBase
{
    /// <summary>
    /// Uses the same child names as the car details banner; missing children leave null slots.
    /// </summary>
    protected override void InitializeWidgets()
    {
        _widgets.BeforeLoading = EB.Util.GetObjectExactMatch(gameObject, "BeforeLoading");
        GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "Backing");
        if (obj != null)
        {
            _widgets.Backing = obj.GetComponent<UISprite>();
        }

        obj = EB.Util.GetObjectExactMatch(gameObject, "LabelDescription");
        if (obj != null)
        {
            _widgets.LabelDescription = obj.GetComponent<UILabel>();
        }

        obj = EB.Util.GetObjectExactMatch(gameObject, "LabelTimer");
        if (obj != null)
        {
            _widgets.LabelTimer = obj.GetComponent<UILabel>();
        }

        obj = EB.Util.GetObjectExactMatch(gameObject, "Texture");
        if (obj != null)
        {
            _widgets.Texture = obj.GetComponent<UITexture>();
        }
    }

    /// <summary>
    /// Start runs the first time the object is active, so this waits until RefreshSaleInfo has
    /// shown the banner. The load goes through LoadTexture, so OnDestroy releases it.
    /// </summary>
    protected override void OnStart()
    {
        if (_wm.Sale != null)
        {
            EB.Sparx.PayoutSale.PayoutBanner banner = _wm.Sale.Banner;
            if (banner != null)
            {
                string textureName = banner.Chevron;
                LoadTexture(textureName, OnSaleTextureLoaded);
            }
        }
    }

    /// <summary>
    /// The flag child is looked up when the texture arrives; a null texture or a missing child or
    /// component leaves it unchanged.
    /// </summary>
    void OnSaleTextureLoaded(Texture2D tex)
    {
        if (tex != null)
        {
            GameObject saleFlagObj = EB.Util.GetObjectExactMatch(this.gameObject, "TextureSaleFlag");
            if (saleFlagObj != null)
            {
                UITexture saleFlagTexture = saleFlagObj.GetComponent<UITexture>();
                if (saleFlagTexture != null)
                {
                    saleFlagTexture.mainTexture = tex;
                    saleFlagTexture.MakePixelPerfect();
                }
            }
        }
    }
}
