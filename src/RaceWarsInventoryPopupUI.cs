/*
 * Runs the popup shown when online fuel runs out in race wars. From it the player can use a jerry
 * can, use or buy refills, or buy the fuel tank upgrade. Awake logs an empty-fuel telemetry event,
 * reads inventory counts, upgrade state and tuning prices, sorts the situation into one of four
 * inventory types and caches the UI objects. Start then lays out the footer for that type and
 * fills the header. The click handlers share the selected refill pack, the purchase flag and the
 * jerry can counter with ReportItems, which sends a summary event when OnClose runs. Purchases go
 * through a wallet debit callback that refills fuel and closes on success, or opens the currency
 * store on failure.
 */
using System.Collections;
using UnityEngine;
using EB;
using Sparx = EB.Sparx;

public class RaceWarsInventoryPopupUI : PopupScript {
    /// <summary>
    /// Sent as the "source" value in the empty-fuel and upgrade telemetry events. It stays empty
    /// unless assigned from outside this class.
    /// </summary>
    public static string Source = string.Empty;
    private const string REFILL_TEXTURE_NAME_ENABLED = "Customize_Tray_Button_Selected";
    private const string REFILL_TEXTURE_NAME_DISABLED = "Customize_Tray_Button";
    private const string JCAN_TEXTURE_NAME_ENABLED = "Button_Green";
    private const string JCAN_TEXTURE_NAME_DISABLED = "Button_Grey";
    /// <summary>
    /// Combines whether the tank upgrade is owned with whether any refill items are owned. Awake
    /// picks one value, and SetupInventory and OnReFillClicked branch on it.
    /// </summary>
    public enum INVENTORY_TYPE {
        UPGRADED_REFILS = 0,
        UPGRADED_NO_REFILS = 1,
        NOT_UPGRADED_REFILS = 2,
        NOT_UPGRADED_NO_REFILS = 3
    }
    /// <summary>
    /// Each value equals the number of refills in a pack, and PurchaseRefill adds value minus one
    /// to inventory. Only NONE, ONE, THREE and FIVE are ever assigned here, and GetRefillsCost
    /// prices the rest at 0.
    /// </summary>
    public enum REFILL_TYPE {
        NONE = 0,
        ONE = 1,
        TWO = 2,
        THREE = 3,
        FOUR = 4,
        FIVE = 5
    }
    /// <summary>
    /// Read once in Awake and used only to choose the inventory type; it is not refreshed after a
    /// refill is used or bought.
    /// </summary>
    private int _reFills;
    private int _jerryCans;
    private bool _upgraded;
    private int _oneReFillsCost;
    private int _threeReFillsCost;
    private int _fiveReFillsCost;
    /// <summary>
    /// Set only after a successful refill purchase. Together with _jerryCansUsed it decides whether
    /// ReportItems sends anything.
    /// </summary>
    private bool _purcahseMade;
    private int _jerryCansUsed;
    /// <summary>
    /// Computed by SetReFillBtn for the currently selected pack. OnReFillClicked reads it to choose
    /// between buying and opening the currency store.
    /// </summary>
    private bool _canAffordReFill;
    /// <summary>
    /// Kept as the default when the refill count is negative, because none of Awake's four branches
    /// match then.
    /// </summary>
    private INVENTORY_TYPE _inventoryType = INVENTORY_TYPE.NOT_UPGRADED_NO_REFILS;
    /// <summary>
    /// Stays NONE until a pack button is clicked or SetUpReFillOptions preselects ONE. When it
    /// stays NONE, ReportItems reports NONE.
    /// </summary>
    private REFILL_TYPE _reFillType = REFILL_TYPE.NONE;
    
    
    
    /// <summary>
    /// Runs before Start, so every object cached below exists by the time SetupInventory and
    /// UpdateHeader use it. The empty-fuel telemetry event is sent first, on each opening of the
    /// popup.
    /// </summary>
    void Awake(){
        InitOnlineFuel();
        _reFills = Sparx.Hub.Instance.InventoryManager.GetCount ("refill");
        _jerryCans = Sparx.Hub.Instance.InventoryManager.GetCount ("jcan");
        _upgraded = Profile.Instance.IsOnlineFuelUpgraded;
        _oneReFillsCost = Tuning.Instance.OnlineFuelOneReFillsCost;
        _threeReFillsCost = Tuning.Instance.OnlineFuelThreeReFillsCost;
        _fiveReFillsCost = Tuning.Instance.OnlineFuelFiveReFillsCost;
        // Example: upgraded with 2 refills gives UPGRADED_REFILS; not upgraded with 0 refills
        // gives NOT_UPGRADED_NO_REFILS.
        if(_upgraded && _reFills > 0) {
            _inventoryType = INVENTORY_TYPE.UPGRADED_REFILS;
        } else if(_upgraded && _reFills == 0) {
            _inventoryType = INVENTORY_TYPE.UPGRADED_NO_REFILS;
        } else if(!_upgraded && _reFills > 0) {
            _inventoryType = INVENTORY_TYPE.NOT_UPGRADED_REFILS;
        } else if(!_upgraded && _reFills == 0) {
            _inventoryType = INVENTORY_TYPE.NOT_UPGRADED_NO_REFILS;
        }
     
        _header = Util.GetObjectExactMatch(gameObject, "Header") as GameObject;
        _bgFader = Util.GetObjectExactMatch(gameObject, "BG_Fader") as GameObject;
        _btnsFooter = Util.GetObjectExactMatch(gameObject,"ButtonsFooter") as GameObject;
        _jerryCanHolder = Util.GetObjectExactMatch(_btnsFooter, "JerryCanHolder") as GameObject;
        _reFillHolder = Util.GetObjectExactMatch(_btnsFooter, "ReFillHolder") as GameObject;
        _upgradeHolder = Util.GetObjectExactMatch(_btnsFooter, "UpgradeTankHolder") as GameObject;
        _reFillOptionsHolder = Util.GetObjectExactMatch(_btnsFooter, "ReFillOptionsHolder") as GameObject;
        _useJerryCanBtn = Util.GetObjectExactMatch(_jerryCanHolder, "UseJerryCan_btn") as GameObject;
        _useReFillBtn = Util.GetObjectExactMatch(_reFillHolder, "UseReFill_btn") as GameObject;
        _useUpgradeBtn = Util.GetObjectExactMatch(_upgradeHolder, "UseUpgrade_btn") as GameObject;
        _buyOneBtn = Util.GetObjectExactMatch(_reFillOptionsHolder, "BuyOne_btn") as GameObject;
        // The array is filled in the order one, three, five; ToggleItemSelected walks all three to
        // light the chosen button and dim the others.
        _reFillOptionsBtns[0] = _buyOneBtn;
        _buyThreeBtn = Util.GetObjectExactMatch(_reFillOptionsHolder, "BuyThree_btn") as GameObject;
        _reFillOptionsBtns[1] = _buyThreeBtn;
        _buyFiveBtn = Util.GetObjectExactMatch(_reFillOptionsHolder, "BuyFive_btn") as GameObject;
        _reFillOptionsBtns[2] = _buyFiveBtn;
        
        UILabel infoLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_upgradeHolder, "Info_Label") as GameObject);
        infoLabel.text = Localizer.Format("ID_UI_RACEWARS_INVENTORY_ADD_INFO", 1);
        UILabel jcanLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_jerryCanHolder, "JCanDescription_Label") as GameObject);
        jcanLabel.text = Localizer.Format("ID_UI_RACEWARS_INVENTORY_SLOT", 1);
        UILabel ugLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_upgradeHolder, "UpgradeDescription_Label") as GameObject);
        ugLabel.text = Localizer.Format("ID_UI_RACEWARS_INVENTORY_ADD", 1);
        
        // Reads the count fresh from the inventory manager; OnReFillClicked rewrites this label
        // after consuming a refill.
        _refillsLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "RefillsOwned_Label") as GameObject);
        _refillsLabel.text = "x " + Sparx.Hub.Instance.InventoryManager.GetCount("refill").ToString();
    }
    
    /// <summary>
    /// Layout first, then the header; both depend on the objects and the inventory type set in
    /// Awake.
    /// </summary>
    void Start () {
        SetupInventory();
        UpdateHeader();
    }
    
    /// <summary>
    /// The broadcast does not require a receiver, so closing works with no listener. The summary
    /// telemetry is sent before the base close runs; both refill paths close through this method.
    /// </summary>
    protected override void OnClose ()
    {
        ScreenManager.Instance.BroadcastMessage("OnRaceWarsInventoryClosed", SendMessageOptions.DontRequireReceiver);
        ReportItems();
        base.OnClose ();
    }
    
    /// <summary>
    /// Logs that the player ran out of online fuel, with the car name stripped of its attribute
    /// prefix, the time until the next fuel and the opening source.
    /// </summary>
    private void InitOnlineFuel() {
        Hashtable data = new Hashtable();
        data ["car"] = Profile.Instance.Recipe.Name.Replace ("car_attribute_", string.Empty);
        data ["next_onlinefuel"] = Profile.Instance.TimeToNextOnlineFuel;
        data ["source"] = Source;
        Telemetry.Event("customer/onlinefuel_empty", 1, data);
    }
    
    /// <summary>
    /// Refreshes the hard currency balance and the fuel lights. It is called at Start and after
    /// each jerry can use.
    /// </summary>
    private void UpdateHeader() {
        UILabel hc = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_header, "HC_Label")) as UILabel;
        hc.text = Localizer.FormatNumber(Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD), true);
        
        GameObject[] fuelLightObjects = Util.GetObjects(_header, "FuelLight");
        // Without the upgrade, the fourth light (index 3) is hidden, leaving three visible slots.
        if(!_upgraded && fuelLightObjects.Length > 3) {
            UISprite spr = Util.FindComponent<UISprite>(fuelLightObjects[3]);
            spr.alpha = 0;   
        }
        
        // Lights the first OnlineFuel entries: with 2 fuel, indices 0 and 1 get alpha 1. Lights
        // are only switched on here, so after a jerry can adds a unit the next index lights up.
        for(int i = 0; i < Profile.Instance.OnlineFuel; i++) {
            if(fuelLightObjects[i] != null) {
                UISprite spr = Util.FindComponent<UISprite>(fuelLightObjects[i]);
                spr.alpha = 1;   
            }
        }
    }
    
    /// <summary>
    /// Finds the icons and sub-objects of each holder, then shows, hides or shifts them according
    /// to the inventory type chosen in Awake.
    /// </summary>
    private void SetupInventory() {
        GameObject jcanIcon = Util.GetObjectExactMatch(_jerryCanHolder, "Icon") as GameObject;
        GameObject refillIcon = Util.GetObjectExactMatch(_reFillHolder, "Icon") as GameObject;
        GameObject upgradeIcon = Util.GetObjectExactMatch(_upgradeHolder, "Icon") as GameObject;
        
        GameObject jcanDesc = Util.GetObjectExactMatch(_jerryCanHolder, "DescriptionHolder") as GameObject;
        GameObject refillDesc = Util.GetObjectExactMatch(_reFillHolder, "DescriptionHolder") as GameObject;
        GameObject upgradeDesc = Util.GetObjectExactMatch(_upgradeHolder, "DescriptionHolder") as GameObject;
        
        GameObject refillBtnIcon = Util.GetObjectExactMatch(_useReFillBtn, "Icon") as GameObject;
        UILabel upgradeBtnLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_upgradeHolder, "Amount") as GameObject);
        GameObject upgradeBonus = Util.GetObjectExactMatch(_reFillHolder, "Bonus") as GameObject;
        
        // The jerry can button does not depend on the inventory type, so it is set before the
        // switch.
        SetJerryCanBtn();
        int actualCost, cost;
        switch(_inventoryType) {
            case INVENTORY_TYPE.UPGRADED_REFILS: 
                // With the upgrade holder hidden, the two remaining holders are moved 175 units to
                // the right.
                _jerryCanHolder.transform.localPosition+=(Vector3.right*175);
                _reFillHolder.transform.localPosition+=(Vector3.right*175);
                actualCost = 0;
                cost = 0;
                NGUITools.SetActive(_reFillOptionsHolder, false);
                NGUITools.SetActive(_upgradeHolder, false);
                NGUITools.SetActive(refillBtnIcon, false);
                NGUITools.SetActive(upgradeBonus, false);                
                break;
            case INVENTORY_TYPE.UPGRADED_NO_REFILS :
                _jerryCanHolder.transform.localPosition+=(Vector3.right*175);
                _reFillHolder.transform.localPosition+=(Vector3.right*175);
                SetUpReFillOptions();
                NGUITools.SetActive(refillIcon, false);
                NGUITools.SetActive(_upgradeHolder, false);
                break;
            case INVENTORY_TYPE.NOT_UPGRADED_REFILS :
                // Arguments bind by position to (actualCost, baseCost), so cost receives the
                // sale-adjusted price and actualCost the regular one. With a sale price of 50 and
                // a regular price of 100, the label shows 50.
                GetUpgradeCost(out cost, out actualCost);
                upgradeBtnLabel.text = cost.ToString();
                NGUITools.SetActive(_reFillOptionsHolder, false);
                NGUITools.SetActive(refillBtnIcon, false);
                NGUITools.SetActive(upgradeBonus, false);
                break;
            case INVENTORY_TYPE.NOT_UPGRADED_NO_REFILS :
                // Refill options are shown only when no refills are owned; SetUpReFillOptions also
                // preselects the one-refill pack.
                SetUpReFillOptions();       
                GetUpgradeCost(out cost, out actualCost);
                upgradeBtnLabel.text = cost.ToString();
                NGUITools.SetActive(refillIcon, false);
                break;
        }
    }
    
    /// <summary>
    /// The affordability tiers assume the one, three and five pack costs rise in that order.
    /// Example with costs 10, 30 and 50: a balance of 5 turns all three labels red, 20 turns three
    /// and five red, 40 turns only five red, and 60 leaves all unchanged.
    /// </summary>
    private void SetUpReFillOptions() {
        UILabel oneLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_buyOneBtn, "HC_Cost_Label") as GameObject);
        oneLabel.text = _oneReFillsCost.ToString();
        UILabel threeLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_buyThreeBtn, "HC_Cost_Label") as GameObject);
        threeLabel.text = _threeReFillsCost.ToString();
        UILabel fiveLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_buyFiveBtn, "HC_Cost_Label") as GameObject);
        fiveLabel.text = _fiveReFillsCost.ToString();
        
        if (Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD) < _oneReFillsCost) {
            oneLabel.color = Color.red;
            threeLabel.color = Color.red;
            fiveLabel.color = Color.red;
        } else if (Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD) >= _oneReFillsCost &&
                    Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD) < _threeReFillsCost) {
            threeLabel.color = Color.red;
            fiveLabel.color = Color.red;
        } else if (Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD) >= _threeReFillsCost &&
                    Profile.Instance.GetCurrency(Profile.CURRENCY_TYPE.HARD) < _fiveReFillsCost) {
            fiveLabel.color = Color.red;
        }
        
        // Selecting here also sets _reFillType and _canAffordReFill, so the refill button works
        // before any option is clicked.
        OnBuyOneClicked(_buyOneBtn); // one refill is selected by default
    }
    
    /// <summary>
    /// Re-reads the jerry can count on each call so the button reflects use; OnInventoryUpdated
    /// also calls it. Disabling the collider blocks clicks when no cans remain or fuel is already
    /// at its maximum.
    /// </summary>
    private void SetJerryCanBtn() {
        UISlicedSprite txtr = Util.FindComponent<UISlicedSprite>(Util.GetObjectExactMatch(_useJerryCanBtn, "BG") as GameObject);
        UILabel btnLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_useJerryCanBtn, "Button_Label") as GameObject);
        UILabel icnLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_jerryCanHolder, "Icon_Label") as GameObject);
        
        _jerryCans = Sparx.Hub.Instance.InventoryManager.GetCount("jcan");
        if(_jerryCans > 0 && Profile.Instance.OnlineFuel < Profile.Instance.OnlineFuelMax) {
            txtr.spriteName = JCAN_TEXTURE_NAME_ENABLED;
            btnLabel.alpha = 1;
            _useJerryCanBtn.collider.enabled = true;
            icnLabel.color = Color.white;
        } else {
            txtr.spriteName = JCAN_TEXTURE_NAME_DISABLED;
            btnLabel.alpha = .5f;
            _useJerryCanBtn.collider.enabled = false;
            icnLabel.color = Color.red;
        }
        icnLabel.text = "x " + _jerryCans.ToString();
    }
    
    /// <summary>
    /// Shows the XP bonus for spending this cost and records whether the player can afford it. When
    /// they cannot, the button becomes a buy-more prompt and its icon is shown. A cost equal to the
    /// balance counts as affordable.
    /// </summary>
    private void SetReFillBtn(int cost) {
        UILabel btnLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_useReFillBtn, "Button_Label") as GameObject);
        GameObject icon =  Util.GetObjectExactMatch(_useReFillBtn, "Icon") as GameObject;
        UILabel upgradeBonus = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_useReFillBtn, "XPLabel") as GameObject);
        
        upgradeBonus.text = Localizer.Format("ID_UI_HUD_BONUS_AMOUNT", Economy.CalculateXPForHardSpent(cost, true));
        
        if(cost > Profile.Instance.HardCurrency) {
            //not enough currency
            _canAffordReFill = false;
            btnLabel.text = "ID_UI_RACEWARS_INVENTORY_BUY_MORE";
            NGUITools.SetActive(icon, true);   
        }  else {
            _canAffordReFill = true;
            btnLabel.text = "ID_UI_RACEWARS_INVENTORY_REFILL";
            NGUITools.SetActive(icon, false);
        }
    }
    
    /// <summary>
    /// Consumes one can, adds one fuel unit and relights the header. The counter feeds ReportItems.
    /// </summary>
    void OnUseJerryCanClicked () {
        Sparx.Hub.Instance.InventoryManager.UseItem("jcan", 1);
        Profile.Instance.AddOnlineFuel(1);
        UpdateHeader();
        _jerryCansUsed++;
    }
    
    /// <summary>
    /// Each pack handler highlights its button, re-checks affordability at that pack's cost and
    /// records the pack type that PurchaseRefill and ReportItems use.
    /// </summary>
    void OnBuyOneClicked (GameObject caller) {
        ToggleItemSelected(true, caller);
        SetReFillBtn(_oneReFillsCost);
        _reFillType = REFILL_TYPE.ONE;
    }
    
    void OnBuyThreeClicked (GameObject caller) {
        ToggleItemSelected(true, caller);
        SetReFillBtn(_threeReFillsCost);
        _reFillType = REFILL_TYPE.THREE;
    }
    
    void OnBuyFiveClicked (GameObject caller) {
        ToggleItemSelected(true, caller);
        SetReFillBtn(_fiveReFillsCost);
        _reFillType = REFILL_TYPE.FIVE;
    }
    
    /// <summary>
    /// For the two no-refill types the button buys the selected pack; for the other two types it
    /// consumes an owned refill.
    /// </summary>
    void OnReFillClicked () {
        if(_inventoryType == INVENTORY_TYPE.NOT_UPGRADED_NO_REFILS || _inventoryType == INVENTORY_TYPE.UPGRADED_NO_REFILS) {
            //need to buy refills
            if(_canAffordReFill) {
                PurchaseRefill();
            } else {
                //Buy more HC
                ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
            }
        }else {
            //using a refill
            Profile.Instance.RefillOnlineFuel();
            Sparx.Hub.Instance.InventoryManager.UseItem("refill", 1);
            _refillsLabel.text = "x " + Sparx.Hub.Instance.InventoryManager.GetCount("refill").ToString();
            OnClose();
        }
    }
    /// <summary>
    /// Inventory change callback. It refreshes the jerry can button so its count and enabled state
    /// follow the new inventory.
    /// </summary>
    void OnInventoryUpdated(int requestId) {
        SetJerryCanBtn();
    }
    
    void OnUpgradeClicked () {
        UpgradeOnlineFuel();
    }
    
    /// <summary>
    /// A positive sale price overrides the regular price for actualCost, while baseCost is always
    /// the regular price. Callers can then charge the sale price and compute XP from the full
    /// price.
    /// </summary>
    void GetUpgradeCost(out int actualCost, out int baseCost) {
        actualCost = Tuning.Instance.OnlineFuelUpgradeCostSale > 0 ? Tuning.Instance.OnlineFuelUpgradeCostSale : Tuning.Instance.OnlineFuelUpgradeCost;
        baseCost = Tuning.Instance.OnlineFuelUpgradeCost;
    }
    
    /// <summary>
    /// Pack types with no cost field here (NONE, TWO, FOUR) are priced at 0.
    /// </summary>
    int GetRefillsCost(REFILL_TYPE refill) {
        switch(refill) {
            case REFILL_TYPE.ONE:
                return _oneReFillsCost;
            case REFILL_TYPE.THREE:
                return _threeReFillsCost;
            case REFILL_TYPE.FIVE:
                return _fiveReFillsCost;
            default: return 0;
        }
    }
    
    /// <summary>
    /// With selected true, the matching button gets the enabled sprite and its glow, and each other
    /// button gets the disabled sprite and no glow; false inverts both. A button with no Glow child
    /// keeps its sprite unchanged.
    /// </summary>
    void ToggleItemSelected (bool selected, GameObject selectedObject) {
        foreach(GameObject btn in _reFillOptionsBtns) {
            UISlicedSprite sprite = Util.FindComponent<UISlicedSprite>(Util.GetObjectExactMatch(btn, "BG") as GameObject);
            GameObject glow =  Util.GetObjectExactMatch(btn, "Glow") as GameObject;
            if(btn == selectedObject) {
                if(glow != null) {
                    sprite.spriteName = selected ? REFILL_TEXTURE_NAME_ENABLED : REFILL_TEXTURE_NAME_DISABLED;
                    NGUITools.SetActive(glow, selected);
                }
            }else {
                if(glow != null) {
                    sprite.spriteName = !selected ? REFILL_TEXTURE_NAME_ENABLED : REFILL_TEXTURE_NAME_DISABLED;
                    NGUITools.SetActive(glow, !selected);
                }   
            } 
        }
    }
    
    /// <summary>
    /// The screen queue is disabled and a blocking overlay shown while the debit is pending. The
    /// callback restores both on either outcome.
    /// </summary>
    void PurchaseRefill() {
        ScreenManager.Instance.EnableQueue = false;
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
        int actualCost = GetRefillsCost(_reFillType);
        int xpAward = Economy.CalculateXPForHardSpent(actualCost, true);
        WalletListener.Instance.Debit(actualCost, "refillpack " + _reFillType.ToString(), xpAward, SafeAction.Wrap(this, (bool result) =>
        {
            if (result)
            {
                // Example: FIVE adds 4 refills to inventory, and the fifth is spent on the
                // immediate fuel refill below; ONE adds 0.
                Sparx.Hub.Instance.InventoryManager.AddItem("refill", (int)_reFillType - 1); //one refill of the pack is used right away
                Profile.Instance.RefillOnlineFuel();
                ScreenManager.Instance.HideBlockingOperationUI();
                _purcahseMade = true;
                OnClose ();
            }
            else
            {
                ScreenManager.Instance.HideBlockingOperationUI();
                ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
            }
            // Runs after OnClose on success, so the queue stays disabled while the popup closes.
            ScreenManager.Instance.EnableQueue = true;
        }));
    }
    
    /// <summary>
    /// Charges the sale-adjusted price but awards XP based on the regular price.
    /// </summary>
    void UpgradeOnlineFuel() {
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        
        int actualCost, baseCost;
        GetUpgradeCost(out actualCost, out baseCost);
        int xpAward = Economy.CalculateXPForHardSpent(baseCost, true);
        WalletListener.Instance.Debit(actualCost, "onlinefuelUpgrade", xpAward, SafeAction.Wrap(this, (bool result) =>
        {
            ScreenManager.Instance.HideBlockingOperationUI();
            if (result)
            {
                Profile.Instance.UpgradeOnlineFuelCap();
                Profile.Instance.RefillOnlineFuel();
                ScreenManager.Instance.ClosePopup();
                
                // Records the price charged, the XP granted and the player's totals after the
                // upgrade.
                Hashtable data = new Hashtable();
                data ["car"] = Profile.Instance.Recipe.Name.Replace ("car_attribute_", string.Empty);
                data ["next_onlinefuel"] = Profile.Instance.TimeToNextOnlineFuel;
                data ["hard"] = actualCost;
                data ["xp"] = xpAward;
                data ["source"] = Source;
                data ["totalXp"] = Profile.Instance.XP;
                data ["totalCoins"] = Profile.Instance.SoftCurrency;
                Telemetry.Event("customer/onlinefuel_upgrade", 1, data);
                
                // Only the upgrade flag is refreshed; _inventoryType keeps the value set in Awake.
                _upgraded = Profile.Instance.IsOnlineFuelUpgraded;
            }
            else
            {
                ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
            }
        }));
    }
    
    /// <summary>
    /// Sends nothing unless a refill pack was bought or at least one jerry can was used.
    /// refill_used is the selected pack name, which can be NONE, or a pack that was only selected,
    /// when jerry can use alone triggers the event.
    /// </summary>
    void ReportItems () {
        if(_purcahseMade || _jerryCansUsed>0) {
            Hashtable data = new Hashtable();
            int actualCost = GetRefillsCost(_reFillType);
            int xpAward = Economy.CalculateXPForHardSpent(actualCost, true);
            data ["car"] = Profile.Instance.Recipe.Name.Replace ("car_attribute_", string.Empty);
            data ["totalXp"] = Profile.Instance.XP;
            data ["totalCoins"] = Profile.Instance.SoftCurrency;
            data ["refill_used"] = _reFillType.ToString();
            data ["jerry_cans_used"] = _jerryCansUsed;
            data ["total_jerry_cans"] = Sparx.Hub.Instance.InventoryManager.GetCount("jcan");
            Telemetry.Event("custom/racewars_inventory", 1, data);
        }
    }
    
    /// <summary>
    /// UI objects located by name in Awake, either under this popup or under the footer and its
    /// holders.
    /// </summary>
    private GameObject _header;
    private GameObject _bgFader;
    private GameObject _btnsFooter;
    private GameObject _jerryCanHolder;
    private GameObject _reFillHolder;
    private GameObject _upgradeHolder;
    private GameObject _reFillOptionsHolder;
    private GameObject _useJerryCanBtn;
    private GameObject _useReFillBtn;
    private GameObject _useUpgradeBtn;
    private GameObject _buyOneBtn; 
    private GameObject _buyThreeBtn;
    private GameObject _buyFiveBtn;
    /// <summary>
    /// Fixed at three slots, which Awake fills with the one, three and five pack buttons.
    /// </summary>
    private GameObject[] _reFillOptionsBtns = new GameObject[3];
    private UILabel _refillsLabel;
}
