/*
 * Renders one currency offer tile in the store grid from a StoreCurrencyUI.PurchaseOption.
 * Assigning purchaseOption runs Refresh, which resets the tile's widgets, fills the quantity,
 * price, bonus and name labels, chooses which badge to show, and starts icon loads through
 * TexturePoolManager. The loaded textures come back through OnTextureLoaded and
 * OnSaleTextureLoaded. OnDestroy releases the icon and any sale chevron named in Refresh.
 */
using UnityEngine;
using EB.Localization;

public class StoreCurrencyItem : MonoBehaviour
{
    /// <summary>
    /// The setter rebuilds the tile, so assigning an option is enough to redraw it.
    /// </summary>
    public StoreCurrencyUI.PurchaseOption purchaseOption
    {
        get
        {
            return _purchaseOption;
        }

        set
        {
            _purchaseOption = value;

            Refresh();
        }
    }

    /// <summary>
    /// Expects purchaseOption and its offer to be set, since both are read without null checks.
    /// Widgets are switched off first so the tile starts from a known state before the sale-bonus
    /// or normal branch fills it.
    /// </summary>
    public void Refresh()
    {
        GameObject quantityContainer = EB.Util.GetObjectExactMatch(gameObject, "Quantity");
        GameObject scratchPanel = EB.Util.GetObjectExactMatch(quantityContainer, "ScratchPanel");
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "bonus_price_bg"), false);
        
        // initialize the values        
        EB.UIUtils.SetLabelContents(gameObject, "LabelItemTotalQuantity", "");    
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "CostSale"), false);

        if (scratchPanel != null)
        {
            NGUITools.SetActive(scratchPanel, false);
        }

        // A non-empty saleBonus, which comes from the salebonus metadata, selects the boosted
        // layout. In that layout saleBase goes in LabelItemQuantity under the scratch panel, and
        // the full quantity goes in LabelItemTotalQuantity.
        bool boostBonus = !string.IsNullOrEmpty(purchaseOption.saleBonus);

        if (boostBonus)
        {
            EB.UIUtils.SetLabelContents(gameObject, "LabelItemQuantity", EB.Localizer.FormatNumber(purchaseOption.saleBase, true));

            if (scratchPanel != null)
            {
                // Scales the scratch panel width with the digit count of saleBase. For example,
                // 500 has 3 digits and gives 1.25, while 1000 has 4 digits and gives about 1.67.
                int digit = purchaseOption.saleBase.ToString().Length;
                float size = 1.25f * digit / 3.0f;
                scratchPanel.transform.localScale = new Vector3(size, 1, 1);
                NGUITools.SetActive(scratchPanel, true);
            }

            string quantity = purchaseOption.quantity.ToString();

            EB.UIUtils.SetLabelContents(gameObject, "LabelItemTotalQuantity", quantity);

            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Bonus"), true);

            GameObject extraBonusObj = EB.Util.GetObjectExactMatch(gameObject, "ExtraBonus");
            UIWidget extraBonusWidget = EB.Util.GetObjectExactMatch(extraBonusObj, "bg").GetComponent<UIWidget>();
            // The Bonus background takes the ExtraBonus background's colour, and the bonus
            // description and quantity labels are hidden in this layout.
            Color saleColor = extraBonusWidget.color;
            EB.Debug.LogWarning("saleColor is " + saleColor.ToString());

            GameObject bonus = EB.Util.GetObjectExactMatch(gameObject, "Bonus");
            UIWidget bonusWidget = EB.Util.GetObjectExactMatch(bonus, "bg").GetComponent<UIWidget>();
            bonusWidget.color = saleColor;

            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "bonus_price_bg"), true);
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Bonus"), true);

            NGUITools.SetActive(EB.Util.GetObjectExactMatch(bonus, "LabelItemBonusDesc"), false);
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(bonus, "LabelItemBonusQuantity"), false);
        }
        else
        {
            bool hasSaleOff = !string.IsNullOrEmpty(purchaseOption.saleOff);
            // if it has a sale we show the cost before the sale
            if (hasSaleOff && purchaseOption.offerSaleRef != null)
            {
                NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "LabelItemCostCurrency"), false);
                NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "CostSale"), true);

                EB.UIUtils.SetLabelContents(gameObject, "LabelItemSaleCostCurrency", purchaseOption.price);
                EB.UIUtils.SetLabelContents(gameObject, "LabelItemOriginalCostCurrency", purchaseOption.offerSaleRef.localizedCost);
            }

            // Quantity is the amount the user receives, no need to strip out bonus.
            EB.UIUtils.SetLabelContents(gameObject, "LabelItemQuantity", EB.Localizer.FormatNumber(purchaseOption.quantity, true));

            string bonus = string.Empty;
            int bonusValue = _purchaseOption.offer.bonusCurrency;
            if (bonusValue > 0)
            {
                // Percent mode treats quantity as purchased plus bonus tokens. For example,
                // quantity 120 with bonus 20 gives 20 / 100 = 0.2, shown as 20.
                if (Tuning.Instance.StoreCurrencyBonusInPercentage)
                {
                    // B = amount of bonus token
                    // P = amount of purchased token
                    // @see: TSD - Store -> Elements -> "Bonus Token" 
                    float bonusFactor = (float)bonusValue / (purchaseOption.quantity - bonusValue);
                    int bonusPercent = Mathf.RoundToInt(bonusFactor * 100);
                    bonus = EB.Localizer.Format("ID_UI_CURRENCY_STORE_BONUS_PERCENT", bonusPercent);
                }
                else
                {
                    bonus = EB.Localizer.Format("ID_UI_CURRENCY_STORE_BONUS_NUMBER", bonusValue);
                }
            }
            // if the server's bonusCurrency is 0, show nothing
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Bonus"), (bonusValue > 0));
            EB.UIUtils.SetLabelContents(gameObject, "LabelItemBonusQuantity", bonus);
        }

        EB.UIUtils.SetLabelContents(gameObject, "LabelItemCostCurrency", purchaseOption.price);
        EB.UIUtils.SetLabelContents(gameObject, "LabelName", _purchaseOption.name);

        bool hasSaleBonus = (!string.IsNullOrEmpty(purchaseOption.saleOff) || !string.IsNullOrEmpty(purchaseOption.saleBonus));        
        // generalNote is fixed at false here, so the note label is cleared and hidden, and it
        // never suppresses the badges below.
        bool generalNote = false;        
    
         EB.UIUtils.SetLabelContents(gameObject, "LabelItemGeneralNote", ""); 
        EB.Util.GetObjectExactMatch(gameObject, "GeneralNote").SetActive(generalNote);         
        
        bool saleOff = !string.IsNullOrEmpty(purchaseOption.saleOff);     
        // A saleOff hides both ranking badges. Best value wins over popular when both flags are
        // set, and popular shows only when it is the sole flag.
        bool bestOffer = (!generalNote && purchaseOption.isBestOffer && !saleOff);
        bool mostPopular = (!generalNote && purchaseOption.isPopular && !purchaseOption.isBestOffer && !saleOff);
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "BestValue"), bestOffer);
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Popular"), mostPopular);
               
        bool extraBonus = !string.IsNullOrEmpty(purchaseOption.saleBonus);
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "ExtraBonus"), extraBonus);
        if (extraBonus)
        {
            EB.UIUtils.SetLabelContents(gameObject, "LabelItemBonusPercent", purchaseOption.saleBonus);
        }

        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Sale"), saleOff);
        // Only the label of the one visible badge is written; the others keep whatever text they
        // had.
        if (saleOff)
        {
            EB.UIUtils.SetLabelContents(gameObject, "LabelItemSale", purchaseOption.saleOff);
        }
        else if (bestOffer)
        {
            EB.UIUtils.SetLabelContents(gameObject, "LabelItemBestValue", "ID_UI_CURRENCY_STORE_BEST_VALUE");
        }
        else if (mostPopular)
        {
            EB.UIUtils.SetLabelContents(gameObject, "LabelItemPopular", "ID_UI_CURRENCY_STORE_POPULAR");
        }

        // The chevron is requested only when the offer includes a bonus and the wallet manager
        // reports a sale with a chevron name. That name is stored so OnDestroy can release it.
        if (_purchaseOption.offer.includesBonus)
        {
            EB.Sparx.WalletManager hub = EB.Sparx.Hub.Instance.WalletManager;
            if (hub != null && hub.Sale != null)
            {
                _chevronName = hub.Sale.Chevron;
                if (!string.IsNullOrEmpty(_chevronName))
                {
                    TexturePoolManager.Instance.LoadTexture(_chevronName, this, new EB.Action<Texture2D>(this.OnSaleTextureLoaded));                   
                }
            }
        }

        // The icon load is started last and completes in OnTextureLoaded.
        TexturePoolManager.Instance.LoadTexture(_purchaseOption.iconName, this, new EB.Action<Texture2D>(this.OnTextureLoaded));
    }

    void OnTextureLoaded(Texture2D tex)
    {
        if (tex != null)
        {
            EB.Debug.Log("OnTextureLoaded: " + tex.name);
            // Looks up the Texture child by name on each load; a null texture leaves the current
            // icon in place.
            UITexture icon = EB.Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
            icon.mainTexture = tex;

            // TexturePool only loads texture, here we take a "relay" role that fades it from black.
            TextureFade fade = EB.Util.FindComponent<TextureFade>(EB.Util.GetObjectExactMatch(gameObject, "Texture"));
            fade.SetTexture(icon);
        }
    }
    void OnSaleTextureLoaded(Texture2D tex)
    {
        if (tex != null)
        {            
            UITexture icon = EB.Util.GetObjectExactMatch(gameObject, "TextureSaleFlag").GetComponent<UITexture>();
            icon.mainTexture = tex;
            // Sizes the flag widget to the chevron's pixel size.
            icon.MakePixelPerfect();
        }

    }
    void OnDestroy()
    {
        // Releases by the current option's iconName, which pairs it with the load made by the last
        // Refresh. The chevron is released only if one was named.
        TexturePoolManager.Instance.ReleaseTexture(_purchaseOption.iconName);
        if (!string.IsNullOrEmpty(_chevronName))
        {
            TexturePoolManager.Instance.ReleaseTexture(_chevronName);
        }
    }

    StoreCurrencyUI.PurchaseOption _purchaseOption;
    string _chevronName = string.Empty;
}
