/*
 * Sale banner used in the garage rotation. SaleBannerBase handles sale data, textures and
 * visibility, while this class supplies widgets found under a "BeginnerSale" child and implements
 * IGarageBanner for GarageBannerManager.
 */
using UnityEngine;

public class GarageSaleBanner : SaleBannerBase, GarageBannerManager.IGarageBanner
{
    GameObject _tabContainer;

    /// <summary>
    /// The base call runs InitializeWidgets and the first RefreshSaleInfo before the tab container
    /// is cached.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        _tabContainer = EB.Util.GetObjectExactMatch(gameObject, "Tabs");
    }

	protected override void InitializeWidgets()
	{
        _widgets.BeforeLoading = EB.Util.GetObjectExactMatch(gameObject, "BeforeLoading");
        GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "Backing");
        if (obj != null)
        {
            _widgets.Backing = obj.GetComponent<UISprite>();
        }

        // The description and timer labels are searched under this container, while the backing
        // and texture are searched on the whole banner.
        GameObject saleContainer = EB.Util.GetObjectExactMatch(this.gameObject, "BeginnerSale");

        obj = EB.Util.GetObjectExactMatch(saleContainer, "LabelDescription");
        if (obj != null)
        {
            _widgets.LabelDescription = obj.GetComponent<UILabel>();
        }

        obj = EB.Util.GetObjectExactMatch(saleContainer, "LabelTimer");
        if (obj != null)
        {
            _widgets.LabelTimer = obj.GetComponent<UILabel>();
        }

        obj = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder");
        if (obj != null)
        {
            _widgets.Texture = obj.GetComponent<UITexture>();
        }
	}

    /// <summary>
    /// Delegates to the base Enable, which sets the object's active state.
    /// </summary>
    public void EnableBanner(bool enabled)
    {
        Enable(enabled);
    }

    public void EnableCollider(bool enabled)
    {
        this.collider.enabled = enabled;
    }

    public void EnableTabs(bool enabled)
    { 
        if (_tabContainer != null)
        {
            NGUITools.SetActive(_tabContainer, enabled);
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
