/*
 * Drives the currency store popup. It registers as a wallet listener, asks the wallet manager for
 * offers and, when OnOffersFetched runs, builds one StoreCurrencyItem tile per visible offer from
 * its metadata. Tapping a tile sends its offer to PurchaseOffer and blocks further taps until one
 * of the three purchase outcome callbacks runs. Destroyed tiles linger until the end of the frame,
 * so a rebuild that finds old tiles destroys them and leaves a second pass to Update.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StoreCurrencyUI : MonoBehaviour, FastWalletListener
{
    private const string TitlePrefix = "ID_UI_CURRENCY_STORE_TITLE_";

    /// <summary>
    /// Display data for one tile, built in OnOffersFetched and read by StoreCurrencyItem.Refresh.
    /// saleOff and saleBonus stay unset unless the metadata gives nonzero values.
    /// </summary>
    [Serializable]
    public class PurchaseOption
    {
        // mandatory
        public int quantity;        
        public string price;
        
        // Popular overrides Best value
        public bool isBestOffer;
        public bool isPopular;

        // Sales Overrides Popular and Best Value, as well as any General Notes
        public string saleOff;
        public string saleBonus;
        /// <summary>
        /// Amount from the salebase metadata, shown as the pre-bonus figure in the boosted tile
        /// layout.
        /// </summary>
        public int saleBase;

        // show in UI
        public string name;        
        public string iconName;
       
        public EB.IAP.Item offer;
        public EB.IAP.Item offerSaleRef;
    }    
 
    public GameObject _itemPrefab;
    /// <summary>
    /// The option whose purchase is in flight. The outcome callbacks ignore a result when it is
    /// null and clear it when done.
    /// </summary>
    PurchaseOption _chosenPurchaseOption;
    private string _thumbnailName = string.Empty;
 
    UIGrid _grid;
    UILabel _labelCoinsHard;
    UILabel _labelCoinsSoft;
    UILabel _labelNoOffers;
    bool _resizeForLoc = false;
    UILabel _timerLabel;
    /// <summary>
    /// Set when a purchase starts and cleared by each outcome callback, so taps during a purchase
    /// are dropped.
    /// </summary>
    bool _ignoreInput = false;

    void Awake()
    {
        _grid = EB.Util.FindComponent<UIGrid>(gameObject);
        // Pairs with UnregisterListener in OnDestroy.
        Setup.Instance.WalletListener.RegisterListener(this);
    }

    // Use this for initialization
    void Start()
    {
        // Find _labelNoOffers
        _labelNoOffers = EB.Util.GetObjectExactMatch(gameObject, "LabelNoOffers").GetComponent<UILabel>();

        // Fetch writes to _labelNoOffers, so the label must be found before this call.
        Fetch();

        _labelCoinsHard = EB.Util.GetObjectExactMatch(gameObject, "LabelCoinsHard").GetComponent<UILabel>();
        _labelCoinsHard.text = EB.Localizer.FormatNumber(Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD), true); ;

        _labelCoinsSoft = EB.Util.GetObjectExactMatch(gameObject, "LabelCoinsSoft").GetComponent<UILabel>();
        _labelCoinsSoft.text = EB.Localizer.FormatNumber(Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.SOFT), true);

        if (Profile.Instance.Language == EB.Language.IT ||
            Profile.Instance.Language == EB.Language.RU ||
            Profile.Instance.Language == EB.Language.PT ||
            Profile.Instance.Language == EB.Language.TR)
        {
            _resizeForLoc = true;
        }
    }

    void OnClose(GameObject obj)
    {                
        // close popup
        ScreenManager.Instance.ClosePopup();
    }

    void OnDestroy()
    {
        TexturePoolManager.Instance.ReleaseTexture(_thumbnailName);
        TexturePoolManager.Instance.ReleaseTexture("ui_store/sale_flag_white");
        Setup.Instance.WalletListener.UnregisterListener(this);
    }

    public void OnItemSelected(GameObject selectedItem)
    {
        if (_ignoreInput) return;

        EB.Debug.Log("OnItemSelected");

        StoreCurrencyItem sci = EB.Util.FindComponent<StoreCurrencyItem>(selectedItem);
        if (sci != null)
        {
            // Input is blocked and the wait UI is shown before PurchaseOffer. Only
            // OnOfferPurchaseFailed, OnOfferPurchaseSucceeded or OnOfferPurchaseCanceled clear the
            // flag.
            _ignoreInput = true;
            ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);

            PurchaseOption purchaseOption = sci.purchaseOption;

            EB.IAP.Item offer = purchaseOption.offer;
            _chosenPurchaseOption = purchaseOption;

            EB.Debug.Log(purchaseOption.name);
            EB.Sparx.Hub.Instance.WalletManager.PurchaseOffer(offer);
        }
    }

    /// <summary>
    /// Set when OnOffersFetched must run again; Update consumes it at most once per frame.
    /// </summary>
    bool reprocessResults = false;

    void Update() 
    {        
        if (reprocessResults)
        {
            reprocessResults = false;
            OnOffersFetched();
        }
    }

    void Fetch()
    {
        EB.Debug.Log(string.Format("[{0}] Requesting offers from server ...", Time.frameCount));
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        _labelNoOffers.text = string.Empty;

        EB.Sparx.Hub.Instance.WalletManager.FetchOffers();
    }

    public void OnOffersFetched()
    {
        // If Awake has not found the grid, the call is retried from Update.
        if (_grid == null)
        {
            reprocessResults = true;
            return;
        }

        bool needsReprocess = false;

        // Destroy any items we had before (after we refresh)
        for (int i = 0; i < _grid.transform.GetChildCount(); i++)
        {
            GameObject.Destroy(_grid.transform.GetChild(i).gameObject);
            needsReprocess = true;
        }

        if (needsReprocess)
        {
            reprocessResults = true;
            return; 
        }

        // wallet manager might not be ready, so get from hub, not Setup
        EB.Sparx.WalletManager wm = EB.Sparx.Hub.Instance.WalletManager; 
        EB.IAP.Item[] payouts = wm.Payouts;

        EB.Debug.Log(string.Format("[{0}] Got callback with {1} offers.", Time.frameCount, payouts == null ? 0 : payouts.Length));

        ScreenManager.Instance.HideBlockingOperationUI();

        // A null or empty payout list shows the must-be-logged-in key and builds no tiles.
        if ((payouts == null || payouts.Length < 1))
        {
            EB.Debug.Log("Fetch failed ...");
            _labelNoOffers.text = "ID_SPARX_ERROR_MUST_BE_LOGGED_IN";
            return;
        }

        float totalHeight = 0f;
        List<PurchaseOption> options = new List<PurchaseOption>();

        foreach (EB.IAP.Item offer in payouts)
        {
            if (!offer.show)
            {
                EB.Debug.Log("offer.show is false, skipping " + offer.ToString());
                continue;
            }

            // An offer needs both its show flag and a visible metadata value of 1. A missing
            // visible key counts as 0 and hides the offer.
            bool visible = EB.Dot.Integer("visible", offer.metadata, 0) == 1;

            if (!visible)
            {
                continue;
            }


            PurchaseOption purchaseOption = new PurchaseOption();
           
            purchaseOption.price = offer.localizedCost;
            purchaseOption.quantity = (int)offer.value;
            purchaseOption.name = offer.longName;
            // Builds the localization key from the long name, so Pile of Coins becomes
            // ID_UI_STORE_PILE_OF_COINS.
            purchaseOption.name = "ID_UI_STORE_" + purchaseOption.name.Replace(" ", "_").ToUpper();          
            purchaseOption.offer = offer;
            // The art metadata is appended to the icon prefix. For example, art 3 gives
            // ui_store/store_icon_003, and a missing key gives store_icon_001.
            purchaseOption.iconName = "ui_store/store_icon_00" + EB.Dot.Integer("art", offer.metadata, 1).ToString();

            // Sales
            // include SaleBonus and price in the name, pulled from metadata
            int saleBonus = EB.Dot.Integer("salebonus", offer.metadata, 0);
            if (saleBonus != 0)
            {
                purchaseOption.saleBonus = EB.Localizer.Format("ID_UI_CURRENCY_STORE_SALE_BONUS", saleBonus);
            }

            // include SaleOff and price in the name, linked to different product
            int saleOff = EB.Dot.Integer("saleoff", offer.metadata, 0);
            if (saleOff != 0)
            {
                purchaseOption.saleOff = EB.Localizer.Format("ID_UI_CURRENCY_STORE_SALE_OFF", saleOff);

                // setup a reference to the 100% price version, to display before the sale one that user will pay
                string saleOffRef = EB.Dot.String("saleoffref", offer.metadata, string.Empty);

                // Finds the full-price product named by saleoffref among the same payouts. If
                // several match, the last one wins; if none match, offerSaleRef stays null.
                foreach (EB.IAP.Item saleRef1 in payouts)
                {
                    if (saleRef1.productId.Equals(saleOffRef))
                    {
                        purchaseOption.offerSaleRef = saleRef1;
                    }
                }
            }

            // Coin Amounts
            purchaseOption.saleBase = EB.Dot.Integer("salebase", offer.metadata, 0);

            // Best Value or Most popular
            // NOTE: setting both is different than none set
            purchaseOption.isBestOffer = (EB.Dot.Integer("value", offer.metadata, 0) == 1);
            purchaseOption.isPopular = (EB.Dot.Integer("popular", offer.metadata, 0) == 1);

            options.Add(purchaseOption);

            GameObject go = NGUITools.AddChild(_grid.gameObject, _itemPrefab) as GameObject;

            // The index is the option's position in the list, so skipped offers leave no gaps.
            go.name = string.Format("[{0}] {1} - {2} for '{3}'", options.Count - 1, "CurrencyOffer", purchaseOption.quantity, purchaseOption.price);   // Set name after adding.

            StoreCurrencyItem sci = EB.Util.FindComponent<StoreCurrencyItem>(go);
            // Assigning runs the tile's Refresh immediately.
            sci.purchaseOption = purchaseOption;

            GameObject getMore = EB.Util.GetObjectExactMatch(go, "GetMoreButton");

            // Routes the tile's tap to OnItemSelected on this object, which reads the option back
            // from the tile.
            UICallback cb = EB.Util.FindComponent<UICallback>(go);
            cb.Target = this;
            cb.Method = "OnItemSelected";
        }

        // Lays out the tiles once all of them have been added.
        _grid.Reposition();
    }

    public void OnOfferPurchaseFailed(string error)
    {
        // abort all further processing, reset the flag
        _ignoreInput = false;
        // A callback with no purchase started from this screen only resets the input flag.
        if(_chosenPurchaseOption == null) return;
        
        ScreenManager.Instance.HideBlockingOperationUI();

        bool silentError = false;

        // Errors whose text contains -1005 are logged as silent and show no error popup; any other
        // error is shown as given.
        if (error.Contains("-1005"))
        {
            silentError = true;
        }

        if (!silentError)
        {
            string mappedError = error;
            if (mappedError == null) mappedError = "ID_UI_TRANSACTION_FAILED_UNKOWN";
            EB.Debug.LogWarning(mappedError);
            ScreenManager.Instance.ShowError(mappedError);
        }
        else
        {
            EB.Debug.LogWarning("silent error: " + error);
        }

        _chosenPurchaseOption = null;
    }

    public void OnOfferPurchaseSucceeded(EB.IAP.Item item)
    {
        // abort all further processing, reset the flag
        _ignoreInput = false;
        if(_chosenPurchaseOption == null) return;
                    
        EB.IAP.Item offer = _chosenPurchaseOption.offer;

        // The confirmation popup shows the option's name and icon. The hard currency label is
        // refreshed only when that popup and its component exist.
        GameObject purchaseConfirmPopup = ScreenManager.Instance.OpenPopup("PurchaseConfirmUI", true);
        if (purchaseConfirmPopup != null)
        {
            PurchaseConfirmUI purchaseConfirm = purchaseConfirmPopup.GetComponent<PurchaseConfirmUI>();
            if (purchaseConfirm != null)
            {
                purchaseConfirm.SetParam("ID_UI_PURCHASE_CONFIRM_TITLE", "ID_UI_PURCHASE_CONFIRM_SUB", EB.Localizer.Format("ID_UI_PURCHASE_CONFIRM_DESC", _chosenPurchaseOption.name), _chosenPurchaseOption.iconName, 0, 0, null);
                

                _labelCoinsHard = EB.Util.GetObjectExactMatch(gameObject, "LabelCoinsHard").GetComponent<UILabel>();
                _labelCoinsHard.text = EB.Localizer.FormatNumber(Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD), true); ;
                
            }
        }

        _chosenPurchaseOption = null;
    }

    public void OnOfferPurchaseCanceled()
    {
        _ignoreInput = false;
        if(_chosenPurchaseOption == null) return;
        
        // A canceled purchase hides the wait UI and clears the chosen option, without showing a
        // message.
        ScreenManager.Instance.HideBlockingOperationUI();
        _chosenPurchaseOption = null;
    }
}
