/*
 * Fuel inventory screen with PvE and PvP tabs. Each tab shows the refill buttons, an inventory
 * drop-down with a hint, and a capacity upgrade offer. Awake collects child objects by name and
 * starts loading the upgrade icons. Start, SetTab or a tab click set the chosen type, and Refresh
 * then updates the tab looks, the type-specific panels, the upgrade button and the hints, in that
 * order. OnUpgrade debits hard currency, raises the profile's cap, refills that fuel, sends
 * telemetry and refreshes. OnDestroy releases the two pooled textures and may send a back button
 * message.
 */
using UnityEngine;
using System;
using System.Collections;

public class FuelInventoryUI : MonoBehaviour
{
	/// <summary>
	/// Unlock key checked by UpdateHints; while it is not unlocked, the inventory hint can show.
	/// </summary>
	public const string FUELINVENTORY_CONSUMED = "fuelinventory_consume";
	private FuelInventoryTab.FuelType _selectedTab;

	private FuelInventoryTab[] _tabs;
	private UILabel _titleLabel;
	/// <summary>
	/// When set, OnDestroy broadcasts ToggleEnableBackButton(false) to ScreenManager.
	/// </summary>
	private bool _disableBackButtonOnClose;

	private GameObject _dropDownPvE;
	private GameObject _dropDownPvP;

	private GameObject _upgradeContainer;
	private GameObject _refillContainer;
    private GameObject _bannerContainer;
	private FuelInventoryPurchase[] _purchaseButtons;

    private string _upgradePvETextureName;
    private string _upgradePvPTextureName;
    private Texture2D _upgradePvETexture;
	private Texture2D _upgradePvPTexture;
    /// <summary>
    /// Stays -1 until UpdateUpgradeBtn sets it from Tuning, and OnUpgrade debits this value.
    /// </summary>
    private int _upgradePrice;
	private UITexture _upgradeTexture;
	private int _upgradeXp;

    /// <summary>
    /// The refill container moves here while an upgrade is offered and to the Hide position once
    /// the chosen type is upgraded.
    /// </summary>
    public Vector3 RefillContainerShowUpgradePosition = Vector3.zero;
	public Vector3 RefillContainerHideUpgradePosition = Vector3.zero;
    private GameObject _closeButton;
    private string _source;

	// Use this for initialization
	void Awake()
	{
		_selectedTab = FuelInventoryTab.FuelType.None;

		_upgradePvETextureName = "ui_gacha/Gacha_Icons_Fuel";
		_upgradePvPTextureName = "ui_misc/online_fuel";
        // Marks the price as not set before any upgrade button has been drawn.
        _upgradePrice = -1;
        _source = "fuelinventory";

		GameObject layer1 = EB.Util.GetObjectExactMatch(gameObject, "Layer1");
		if (layer1 != null)
		{
			GameObject labelTitle = EB.Util.GetObjectExactMatch(layer1, "LabelTitle");
			if (labelTitle != null)
			{
				_titleLabel = labelTitle.GetComponent<UILabel>();
			}
		}

		GameObject tabPanel = EB.Util.GetObjectExactMatch(gameObject, "TabPanel");
		if (tabPanel != null)
		{
			_tabs = tabPanel.GetComponentsInChildren<FuelInventoryTab>();
		}

		GameObject dropDown = EB.Util.GetObjectExactMatch(gameObject, "InventoryDropDown");
		_dropDownPvE = EB.Util.GetObjectExactMatch(dropDown, "InventoryPvE");
        _dropDownPvP = EB.Util.GetObjectExactMatch(dropDown, "InventoryPvP");

		_refillContainer = EB.Util.GetObjectExactMatch(gameObject, "RefillContainer");
		if (_refillContainer != null)
		{
			_purchaseButtons = _refillContainer.GetComponentsInChildren<FuelInventoryPurchase>();
		}
		
		_upgradeContainer = EB.Util.GetObjectExactMatch(gameObject, "UpgradeContainer");
		if (_upgradeContainer != null)
		{
			GameObject upgradeTex = EB.Util.GetObjectExactMatch(_upgradeContainer, "Texture");
			if (upgradeTex != null)
			{
				_upgradeTexture = upgradeTex.GetComponent<UITexture>();
			}
		}
        _bannerContainer = EB.Util.GetObjectExactMatch(gameObject, "BannerPremiumAccount");

        _closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
        if (_closeButton != null)
        {
            NGUITools.SetActive(_closeButton, false);
        }

        // Either texture can finish loading first; each callback calls RefreshUpgrades, which
        // applies the icon only for the selected tab.
        TexturePoolManager.Instance.LoadTexture(_upgradePvETextureName, this, OnPvEUpgradeTextureLoaded);
        TexturePoolManager.Instance.LoadTexture(_upgradePvPTextureName, this, OnPvPUpgradeTextureLoaded);
    }

    public void SetSource(string source)
    {
        _source = source;
        // Passes the source to every FuelInventoryPurchase below this object through their
        // SetSourceInternal; children without that method are skipped.
        this.gameObject.BroadcastMessage("SetSourceInternal", source, SendMessageOptions.DontRequireReceiver);
    }

    private void OnPvEUpgradeTextureLoaded(Texture2D tex)
	{
        _upgradePvETexture = tex;
        RefreshUpgrades();
	}

    private void OnPvPUpgradeTextureLoaded(Texture2D tex)
    {
        _upgradePvPTexture = tex;
        RefreshUpgrades();        
    }

	// Use this for initialization
	void Start()
	{
		// A SetTab call made after Awake and before Start keeps its tab; otherwise PVE is the
		// default.
		if (_selectedTab == FuelInventoryTab.FuelType.None)
		{
			SetTab(FuelInventoryTab.FuelType.PVE);
		}		
        transform.localPosition = new Vector3(0, 0, -200);
	}

	void OnDestroy()
	{
		if (_disableBackButtonOnClose)
		{
			ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", false, SendMessageOptions.DontRequireReceiver);
		}

        TexturePoolManager.Instance.ReleaseTexture(_upgradePvETextureName);
        TexturePoolManager.Instance.ReleaseTexture(_upgradePvPTextureName);
	}

	public void SetDisableBackButtonOnClose(bool disable)
	{
		_disableBackButtonOnClose = disable;
	}
	
	public void SetTab(FuelInventoryTab.FuelType fuelType)
	{
		_selectedTab = fuelType;
		Refresh();
	}

	public void EnableCloseButton()
	{
        Debug.LogWarning("EnableCloseButton");
		if (_closeButton != null)
		{
			NGUITools.SetActive(_closeButton, true);
		}
	}

	private void Refresh()
	{
		// Uses the _tabs array that Awake filled from TabPanel.
		foreach (FuelInventoryTab tab in _tabs)
		{
			if (tab._tabType == _selectedTab)
			{
				tab.Select();
			}
			else
			{
				tab.Deselect();
			}
		}
		
		if (_selectedTab == FuelInventoryTab.FuelType.PVE)
		{
			DisplayPvE();
		}
		else if (_selectedTab == FuelInventoryTab.FuelType.PVP)
		{
			DisplayPvP();
		}
		else 
		{
			Debug.LogError("No fuel type???");
		}
		RefreshUpgrades();
		// Hints come last, after the panels for the chosen type have been set active.
		UpdateHints();
	}
	
	private void DisplayPvE()
	{
		if (_titleLabel != null)
		{
			_titleLabel.text = "ID_UI_FUEL_INVENTORY_TITLE_FUEL";
		}
		
		if (_dropDownPvE != null)
		{
			NGUITools.SetActive(_dropDownPvE, true);
		}
		if (_dropDownPvP != null)
		{
			NGUITools.SetActive(_dropDownPvP, false);
		}
		
		if (_purchaseButtons != null)
		{
			foreach(FuelInventoryPurchase button in _purchaseButtons)
			{
				button.SetFuelType(FuelInventoryTab.FuelType.PVE);
				// SetFuelType already refreshes the button, so the PvP path skips this second
				// call.
				button.Refresh();
			}
		}

        ShowBanner(true);
	}
	
	private void DisplayPvP()
	{
		if (_titleLabel != null)
		{
			_titleLabel.text = "ID_UI_FUEL_INVENTORY_TITLE_ONLINEFUEL";
		}
		
		if (_dropDownPvE != null)
		{
			NGUITools.SetActive(_dropDownPvE, false);
		}
		if (_dropDownPvP != null)
		{
			NGUITools.SetActive(_dropDownPvP, true);
		}
		
		if (_purchaseButtons != null)
		{
			foreach(FuelInventoryPurchase button in _purchaseButtons)
			{
				button.SetFuelType(FuelInventoryTab.FuelType.PVP);
			}
		}

        ShowBanner(false);
	}

	private void OnFuelTabClicked(GameObject target)
	{
		if (target != null)
		{
			FuelInventoryTab tab = target.GetComponent<FuelInventoryTab>();
			if (tab != null)
			{
				// A target without a FuelInventoryTab keeps the current selection but still
				// redraws.
				_selectedTab = tab._tabType;
			}
			Refresh();
		}
	}

    private void ShowBanner(bool show)
    {
        // The banner shows only when the last completed tutorial id equals 17 and Tuning turns
        // premium accounts on; DisplayPvP passes false, so it is hidden on the PvP tab.
        bool shouldShow = (Profile.Instance.LastCompletedTutorialId == 17) && Tuning.Instance.PremiumAccountOn;
        if (_bannerContainer != null)
        {
            NGUITools.SetActive(_bannerContainer, shouldShow && show);
        }
    }
	
	private void OnBackClicked()
	{
        Debug.LogWarning("OnBackClicked");
		ScreenManager.Instance.CloseScreen();
	}
	
    private void OnClose()
    {
        OnBackClicked();
    }

	private void UpdateUpgradeBtn(bool isSale, int basePrice, int salePrice)
	{
        if (_upgradeContainer != null)
        {
            NGUITools.SetActive(_upgradeContainer, true);
        }

		// Looks up the button under _upgradeContainer on each call rather than caching it.
		GameObject btn = EB.Util.GetObjectExactMatch(_upgradeContainer, "HardCur_btn");		
		if (btn != null)
		{
            // XP uses the base price and the sale label shows the base price; for example cost 50
            // with sale cost 30 charges 30, shows 50 on the banner and gives the XP for 50.
            _upgradePrice = isSale ? salePrice : basePrice;
			EB.UIUtils.SetLabelContents(btn, "Amount", _upgradePrice);
            _upgradeXp = Economy.CalculateXPForHardSpent(basePrice, true);
			EB.UIUtils.SetLabelContents(btn, "XPLabel", EB.Localizer.Format("ID_UI_HUD_BONUS_AMOUNT", _upgradeXp));
            
            GameObject sale = EB.Util.GetObjectExactMatch(btn, "SaleBannerHard");
            if (sale != null)
            {
                NGUITools.SetActive(sale, isSale);
                EB.UIUtils.SetLabelContents(sale, "LabelCostSale", basePrice);
            }
		}
	}
	
	private void RefreshUpgrades()
	{
		if (_selectedTab == FuelInventoryTab.FuelType.PVE)
		{
			if (Profile.Instance.IsEnergyUpgraded)
			{
				HideUpgradeContainer();
			}
			else
			{
				// A sale cost of zero means no sale, so the full cost is charged.
				bool isSale = (Tuning.Instance.FuelUpgradeCostSale != 0);
				UpdateUpgradeBtn(isSale, Tuning.Instance.FuelUpgradeCost, Tuning.Instance.FuelUpgradeCostSale);
				
				if (_upgradePvETexture != null && _upgradeTexture != null)
				{
					_upgradeTexture.mainTexture = _upgradePvETexture;
				}

				if (_refillContainer != null)
				{
					_refillContainer.transform.localPosition = RefillContainerShowUpgradePosition;
				}
			}
		}
		else if (_selectedTab == FuelInventoryTab.FuelType.PVP)
		{
			if (Profile.Instance.IsOnlineFuelUpgraded)
			{
				HideUpgradeContainer();
			}
			else
			{
				bool isSale = (Tuning.Instance.OnlineFuelUpgradeCostSale != 0);
				UpdateUpgradeBtn(isSale, Tuning.Instance.OnlineFuelUpgradeCost, Tuning.Instance.OnlineFuelUpgradeCostSale);
				
				if (_upgradePvPTexture != null && _upgradeTexture != null)
				{
					_upgradeTexture.mainTexture = _upgradePvPTexture;
				}
				if (_refillContainer != null)
				{
					_refillContainer.transform.localPosition = RefillContainerShowUpgradePosition;
				}
			}
		}
	}

	/// <summary>
	/// Used once the profile reports the chosen type as upgraded: the offer is hidden and the
	/// refill buttons move to the hide position.
	/// </summary>
	private void HideUpgradeContainer()
	{
		if (_upgradeContainer != null)
		{
			NGUITools.SetActive(_upgradeContainer, false);
		}
		
		if (_refillContainer != null)
		{
			_refillContainer.transform.localPosition = RefillContainerHideUpgradePosition;
		}
	}
	
	private void OnUpgrade()
	{		
		string description = EB.Localizer.Format("ID_UI_UPGRADE_CONFIRM_DESC");
		
		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_UPGRADE_CONFIRM_TITLE", description, true, 
			EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (PopupScript.CALLBACK_BUTTON obj) => 
			{
				if (obj == PopupScript.CALLBACK_BUTTON.OK)
				{
					ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
                    
                    // The debit item id depends on the tab selected when OK is pressed.
                    string itemId = (_selectedTab == FuelInventoryTab.FuelType.PVE) ? "fuelUpgrade" : "onlinefuelUpgrade";
					WalletListener.Instance.Debit(_upgradePrice, itemId, _upgradeXp, EB.SafeAction.Wrap<bool>(this, (bool result) => 
					{
						ScreenManager.Instance.HideBlockingOperationUI();
					
						if (result)
						{
                            Hashtable evt = new Hashtable();
                            // Strips the "car_attribute_" prefix from the recipe name, so a name
                            // such as "car_attribute_x" is sent as "x".
                            evt["car"] = Profile.Instance.Recipe.Name.Replace("car_attribute_", string.Empty);
                            evt["elite_status"] = Profile.Instance.Recipe.GetEliteStatusString();
                            evt["next_energy"] = Profile.Instance.TimeToNextEnergy;
                            evt["hard"] = _upgradePrice;
                            evt["xp"] = _upgradeXp;
                            evt["source"] = _source;
                            evt["totalXp"] = Profile.Instance.XP;
                            evt["totalCoins"] = Profile.Instance.SoftCurrency;
                            
                            if (_selectedTab == FuelInventoryTab.FuelType.PVE)
                            {
                                // Inventory counts go into the event before the cap is raised and
                                // the fuel refilled, so they reflect the state at purchase time.
                                evt["fuelCount"] = EB.Sparx.Hub.Instance.InventoryManager.GetCount("fuel");
                            }
                            else if (_selectedTab == FuelInventoryTab.FuelType.PVP)
                            {
                                evt["jcanCount"] = EB.Sparx.Hub.Instance.InventoryManager.GetCount("jcan");
                                evt["refillCont"] = EB.Sparx.Hub.Instance.InventoryManager.GetCount("refill");
                            }


                            if (_selectedTab == FuelInventoryTab.FuelType.PVE)
                            {
                                Profile.Instance.UpgradeEnergyCap();
                                Profile.Instance.RefillEnergy();                                
                                Telemetry.Event("customer/energy_upgrade", Telemetry.LogMask.CRM, evt);
                            }
                            else if (_selectedTab == FuelInventoryTab.FuelType.PVP)
                            {
                                Profile.Instance.UpgradeOnlineFuelCap();
                                Profile.Instance.RefillOnlineFuel();
                                Telemetry.Event("customer/onlinefuel_upgrade", Telemetry.LogMask.CRM, evt);
                            }


							// Re-reads the profile's upgrade flags, so the upgrade offer for this
							// type can be hidden right away.
							Refresh();
						}
						else
						{
							ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
						}
					}));
				}
			}));
	}

	private void UpdateHints()
	{
		// The hint can show only while FUELINVENTORY_CONSUMED is not unlocked and the player holds
		// matching items: "fuel" on the PvE tab, or "jcan" or "refill" on the PvP tab. For
		// example, not unlocked with a fuel count of 2 shows the PvE hint.
		bool locked = UnlocksManager.Instance.IsUnlocked(FUELINVENTORY_CONSUMED) == false;
		if (_selectedTab == FuelInventoryTab.FuelType.PVE && _dropDownPvE != null)
		{
			locked &= EB.Sparx.Hub.Instance.InventoryManager.GetCount("fuel") > 0;
			GameObject hint = EB.Util.GetObjectExactMatch(_dropDownPvE, "HintContainer");
			if (hint != null)
			{
				NGUITools.SetActive(hint, locked);
			}
		}

		if (_selectedTab == FuelInventoryTab.FuelType.PVP && _dropDownPvP != null)
		{
			locked &= EB.Sparx.Hub.Instance.InventoryManager.GetCount("jcan") > 0 || EB.Sparx.Hub.Instance.InventoryManager.GetCount("refill") > 0;
			GameObject hint = EB.Util.GetObjectExactMatch(_dropDownPvP, "HintContainer");
			if (hint != null)
			{
				NGUITools.SetActive(hint, locked);
			}
		}
	}

	/// <summary>
	/// Re-checks hints when inventory changes; the request id is not used.
	/// </summary>
	private void OnInventoryUpdated(int requestId)
	{
		UpdateHints();
	}
}
