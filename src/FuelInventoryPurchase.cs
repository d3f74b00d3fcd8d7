/*
 * Shows and sells one fuel refill bundle, chosen by Index (1 to 3) and by the fuel type set from
 * outside. Awake finds the icon texture, starts loading both PvE and PvP icons through the texture
 * pool, and fills the price fields from Tuning. SetFuelType reloads those fields and redraws
 * labels and icon. OnPurchase asks for confirmation, charges hard currency, and on success sends a
 * telemetry event. Every texture name loaded here is released in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*-----------------------------------------------------------------------------
	For the quick inventory buy buttons
-----------------------------------------------------------------------------*/
public class FuelInventoryPurchase : MonoBehaviour
{
	/// <summary>
	/// Left at its default (None) until SetFuelType is called, so neither branch of InitializeData
	/// runs and count, sale flag and prices stay zero.
	/// </summary>
	private FuelInventoryTab.FuelType itemType ;
    /// <summary>
    /// Chooses the bundle size and icon pair; only 1, 2 and 3 are handled, and it must be set
    /// before Awake because Awake reads it.
    /// </summary>
    public int Index = 1;
	private int _count;
	private bool _onSale;
	private int _basePrice;
	private int _salePrice;
	/// <summary>
	/// Bonus XP derived from the base price in Refresh, so OnPurchase sends the value from the
	/// latest Refresh.
	/// </summary>
	private int _xp;

	private UITexture _texture;
	private Texture2D _pveTexture;
	private Texture2D _pvpTexture;
    /// <summary>
    /// Purchase origin sent to the store and to telemetry; replaced through SetSourceInternal.
    /// </summary>
    private string _source;

    /// <summary>
    /// Names passed to the texture pool, kept so OnDestroy can release each one it loaded.
    /// </summary>
    private List<string> _texturesLoaded = new List<string>();
	
	// Use this for initialization
	void Awake()
	{
		GameObject texture = EB.Util.GetObjectExactMatch(gameObject, "Texture");
		if (texture != null)
		{
			_texture = texture.GetComponent<UITexture>();
		}

        _source = "fuelinventory";

        InitializeData();
		LoadTextures();
		Refresh();
	}

    /// <summary>
    /// Reached by name through the BroadcastMessage in FuelInventoryUI.SetSource, so it has no
    /// direct caller.
    /// </summary>
    private void SetSourceInternal(string source)
    {
        _source = source;
    }

	public void SetFuelType(FuelInventoryTab.FuelType fuelType)
    {
        this.itemType = fuelType;  
       
		InitializeData();
		Refresh();
	}
	
	private void LoadTextures()
	{
		string pveTexName = string.Empty;
		string pvpTexName = string.Empty;
		// Both icons are requested up front so switching tabs only swaps already loaded textures.
		switch(Index )
		{
			case 1:
				pveTexName = "ui_gacha/Fuel_refill";
				pvpTexName = "ui_gacha/Gacha_Icons_Refill";
				break;
			
			case 2:
				pveTexName = "ui_misc/Fuel_refill_medium";
				pvpTexName = "ui_misc/onlinefuel_refill_medium";
				break;
			
			case 3:
				pveTexName = "ui_misc/Fuel_refill_large";
				pvpTexName = "ui_misc/onlinefuel_refill_large";
				break;

			default:
				EB.Debug.LogError("Unknown index");
				break;
		}
        TexturePoolManager.Instance.LoadTexture(pveTexName, this, OnTextureLoadedPvE);
        _texturesLoaded.Add(pveTexName);

        TexturePoolManager.Instance.LoadTexture(pvpTexName, this, OnTextureLoadedPvP);
        _texturesLoaded.Add(pvpTexName);
	}

    /// <summary>
    /// Either load callback may arrive first; RefreshTexture applies a texture only when the one
    /// for the current type is present.
    /// </summary>
    private void OnTextureLoadedPvE(Texture2D tex)
	{
        _pveTexture = tex;
        RefreshTexture();
	}

    private void OnTextureLoadedPvP(Texture2D tex)
    {
        _pvpTexture = tex;
        RefreshTexture();        
    }

    /// <summary>
    /// With itemType None neither case matches and the current icon is left as it is.
    /// </summary>
    private void RefreshTexture()
    {
		if (_texture != null)
		{
			switch (itemType)
			{
				case FuelInventoryTab.FuelType.PVE:
						if (_pveTexture)
						{
							_texture.mainTexture = _pveTexture;
						}
					break;
			
				case FuelInventoryTab.FuelType.PVP:
						if (_pvpTexture)
						{
							_texture.mainTexture = _pvpTexture;
						}
					break;
			}		
		}
    }

    private void OnDestroy()
    {
        foreach(string tex in _texturesLoaded)
        {
            TexturePoolManager.Instance.ReleaseTexture(tex);
        }
    }

	public void Refresh()
	{
		// The bundle count goes through a localized format, so the label text comes from the
		// localization table.
		EB.UIUtils.SetLabelContents(gameObject, "LabelCount", EB.Localizer.Format("ID_UI_GACHA_MULTIPLIER", _count));

		GameObject btn = EB.Util.GetObjectExactMatch(gameObject, "HardCur_btn");		
		if (btn != null)
		{
			GameObject banner = EB.Util.GetObjectExactMatch(btn, "SaleBannerHard");
			// On sale, the banner shows the base price and the button shows the sale price;
			// otherwise the banner is hidden and the button shows the base price.
			if (_onSale)
			{
				NGUITools.SetActive(banner, true);
				EB.UIUtils.SetLabelContents(banner, "LabelCostSale", _basePrice);
				EB.UIUtils.SetLabelContents(btn, "Amount", _salePrice);
			}
			else
			{
				NGUITools.SetActive(banner, false);
				EB.UIUtils.SetLabelContents(btn, "Amount", _basePrice);
			}

			// XP always comes from the base price, even during a sale: a base price of 100 with a
			// sale price of 60 shows and sends the XP for 100.
			_xp = Economy.CalculateXPForHardSpent(_basePrice, true);
			EB.UIUtils.SetLabelContents(btn, "XPLabel", EB.Localizer.Format("ID_UI_HUD_BONUS_AMOUNT", _xp));
		}

		RefreshTexture();
	}

    /// <summary>
    /// Copies one of six Tuning bundles into the fields, picked by Index and itemType; for example
    /// Index 2 with PVP reads the OnlineFuelBundle2 values.
    /// </summary>
    public void InitializeData()
    {
        switch(Index)
		{
			case 1:
				if (itemType == FuelInventoryTab.FuelType.PVE)
				{
					_count = Tuning.Instance.FuelInventory_FuelBundle1_Count;
					_onSale = Tuning.Instance.FuelInventory_FuelBundle1_OnSale;
					_basePrice = Tuning.Instance.FuelInventory_FuelBundle1_Price_Base;
					_salePrice = Tuning.Instance.FuelInventory_FuelBundle1_Price_Current;
				}
				else if (itemType == FuelInventoryTab.FuelType.PVP)
				{
					_count = Tuning.Instance.FuelInventory_OnlineFuelBundle1_Count;
					_onSale = Tuning.Instance.FuelInventory_OnlineFuelBundle1_OnSale;
					_basePrice = Tuning.Instance.FuelInventory_OnlineFuelBundle1_Price_Base;
					_salePrice = Tuning.Instance.FuelInventory_OnlineFuelBundle1_Price_Current;
				}
				break;
			
			
			case 2:
				if (itemType == FuelInventoryTab.FuelType.PVE)
				{
					_count = Tuning.Instance.FuelInventory_FuelBundle2_Count;
					_onSale = Tuning.Instance.FuelInventory_FuelBundle2_OnSale;
					_basePrice = Tuning.Instance.FuelInventory_FuelBundle2_Price_Base;
					_salePrice = Tuning.Instance.FuelInventory_FuelBundle2_Price_Current;
				}
				else if (itemType == FuelInventoryTab.FuelType.PVP)
				{
					_count = Tuning.Instance.FuelInventory_OnlineFuelBundle2_Count;
					_onSale = Tuning.Instance.FuelInventory_OnlineFuelBundle2_OnSale;
					_basePrice = Tuning.Instance.FuelInventory_OnlineFuelBundle2_Price_Base;
					_salePrice = Tuning.Instance.FuelInventory_OnlineFuelBundle2_Price_Current;
				}
				break;
			
			case 3:
				if (itemType == FuelInventoryTab.FuelType.PVE)
				{
					_count = Tuning.Instance.FuelInventory_FuelBundle3_Count;
					_onSale = Tuning.Instance.FuelInventory_FuelBundle3_OnSale;
					_basePrice = Tuning.Instance.FuelInventory_FuelBundle3_Price_Base;
					_salePrice = Tuning.Instance.FuelInventory_FuelBundle3_Price_Current;
				}
				else if (itemType == FuelInventoryTab.FuelType.PVP)
				{
					_count = Tuning.Instance.FuelInventory_OnlineFuelBundle3_Count;
					_onSale = Tuning.Instance.FuelInventory_OnlineFuelBundle3_OnSale;
					_basePrice = Tuning.Instance.FuelInventory_OnlineFuelBundle3_Price_Base;
					_salePrice = Tuning.Instance.FuelInventory_OnlineFuelBundle3_Price_Current;
				}
				break;
			
			default:
				Debug.LogError("Unknown refill index");
				break;
		}
    }

	private void OnPurchase(GameObject go)
	{		
		string description = EB.Localizer.Format("ID_UI_DETAILS_CONFIRM_PURCHASE_DESC", EB.Localizer.Format("ID_UI_REDEEMER_REWARDTYPE_REFILL"));
		
		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_UPGRADE_CONFIRM_TITLE", description, true, 
			EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (PopupScript.CALLBACK_BUTTON obj) => 
			{
				if (obj == PopupScript.CALLBACK_BUTTON.OK)
				{
					// The same choice Refresh makes for the displayed amount, so the charge
					// matches the button.
					int price = _onSale ? _salePrice : _basePrice;
						
					// The screen queue is turned off while the transaction runs and turned back on
					// in the result callback, whatever the result.
					ScreenManager.Instance.EnableQueue = false;
					ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
					
					// The item key is "fuel" for PVE and "refill" for every other type; its value
					// is the bundle count.
					string type = (itemType == FuelInventoryTab.FuelType.PVE) ? "fuel" : "refill";
					Hashtable userData = new Hashtable();
					userData[type] = _count;
					InventoryListener.PurchaseHard(userData, _source, price, _xp, EB.SafeAction.Wrap<InventoryListener.PurchaseResult>(this, (InventoryListener.PurchaseResult result) => 
					{
						ScreenManager.Instance.HideBlockingOperationUI();
						
						if (result == InventoryListener.PurchaseResult.Ok)
						{
							ReportTelemetry(price, _xp, _count);
						}
						else
						{
							// Any result other than Ok opens the currency store screen.
							ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
						}
						ScreenManager.Instance.EnableQueue = true;
					}));
				}
			}));

	}

	/// <summary>
	/// Sends the balance of the fuel type just bought only; the event name is the type name in
	/// lower case, so PVE gives "fuel/purchase_pve".
	/// </summary>
	private void ReportTelemetry(int price, int xp, int count)
	{
		Hashtable evt = new Hashtable();
		evt["hard"] = price;
		evt["xp"] = xp;
		evt["totalXp"] = Profile.Instance.XP;
		evt["totalCoins"] = Profile.Instance.SoftCurrency;
		evt["source"] = _source;
		if (itemType == FuelInventoryTab.FuelType.PVE)
		{
			evt["pveFuelBalance"] = Profile.Instance.Energy;
		}
		else if (itemType == FuelInventoryTab.FuelType.PVP)
		{
			evt["pvpFuelBalance"] = Profile.Instance.OnlineFuel;
		}
		evt["count"] = count;
		string type = "fuel/purchase_" + itemType.ToString().ToLower();
		Telemetry.Event(type, Telemetry.LogMask.CRM, evt);
	}
}
