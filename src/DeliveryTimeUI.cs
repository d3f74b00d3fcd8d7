/*
 * Runs the popup that shows how long a performance upgrade part still needs to be delivered, and
 * lets the player either wait or pay hard currency to finish it now. OnStart wires the buttons,
 * finds the parent PerformanceUpgradeUI, writes the delivery end time into the active recipe and
 * saves it, then starts the UpdateClock coroutine. That coroutine refreshes the countdown, the pay
 * cost and the XP bonus once a second, and saves the upgrade when the time runs out. OnOk and Pay
 * close the popup through different paths. Each of these paths reports back to the parent through
 * isWaitingCallback and the shared TransactionInProgress flag.
 */
using UnityEngine;
using System.Collections;
using System;
using EB;
using EB.Sparx;

public class DeliveryTimeUI : PopupScript
{
    /// <summary>
    /// Parent screen found in OnStart under the sibling named "PerformanceUpgradeUI". Every close
    /// path and OnDestroy call back into it to refresh or upgrade the car.
    /// </summary>
    private PerformanceUpgradeUI pui;
    
    public CarEngineUpgrade.UpgradeAttributes upgradeAttributes;
    public CarDB.ENGINE_UPGRADE_CATEGORY _SelectedCategory;
    public int _itemIndex;

    public UILabel _levelNumber;
    public UILabel _partName;
    public UITexture _thumbnail;
    
    private GameObject _payButton;
    private GameObject _xpLabel;
    /// <summary>
    /// Delivery start time captured once in OnStart, so the countdown label keeps using it even
    /// after Pay sets upgradeAttributes.StartDeliveryTime to 0.
    /// </summary>
    private int StartTime;
    private int _remaining;
    /// <summary>
    /// Last cost shown on the pay button. UpdateClock only rewrites the cost and XP labels when the
    /// newly computed cost differs from it.
    /// </summary>
    private int _cost;

    private CarDB.Recipe _recipe;
    
    /// <summary>
    /// Told the popup is closing: true after waiting or after the timer finishes, false after
    /// paying.
    /// </summary>
    public EB.Action<bool> isWaitingCallback;
    private bool _transactionInProgress = false;
    
    bool TransactionInProgress
    {
        get 
        {
            return _transactionInProgress;
        }
        set
        {
            // Acts only when the value changes, so setting true twice shows the blocking overlay
            // once, and setting false when already false does not call Hide.
            if (value != _transactionInProgress) {
                _transactionInProgress = value;
            
                if (_transactionInProgress) {
                    ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);                
                }
                else {                
                    ScreenManager.Instance.HideBlockingOperationUI ();
                }
            }
        }
    }
    
    protected override void OnStart()
    {
            StartTime = upgradeAttributes.StartDeliveryTime;

            _recipe = Profile.Instance.Recipe;
        
            GameObject btnOk = Util.GetObjectExactMatch(this.gameObject, "ButtonOk");
            if(btnOk != null)
            {
                ButtonScript btnScript = Util.FindComponent<ButtonScript>(btnOk);
                btnScript.onButtonClick += new ButtonScript.buttonEventHandler(OnOk);
            }

            _payButton = Util.GetObjectExactMatch(this.gameObject, "ButtonPay");
            if(_payButton != null)
            {
                ButtonScript btnScript = Util.FindComponent<ButtonScript>(_payButton);
                btnScript.onButtonClick += new ButtonScript.buttonEventHandler(Pay);
                _xpLabel = Util.GetObjectExactMatch(this.gameObject, "XPLabel");
            }

            GameObject btnWait = Util.GetObjectExactMatch(this.gameObject, "ButtonWait");
            if (btnWait != null)
            {
                ButtonScript btnScript = Util.FindComponent<ButtonScript>(btnWait);
                btnScript.onButtonClick += new ButtonScript.buttonEventHandler(OnOk);
            }

            GameObject perfUpgradeUI = Util.GetObjectExactMatch(transform.parent.gameObject, "PerformanceUpgradeUI");
            pui = Util.FindComponent<PerformanceUpgradeUI>(perfUpgradeUI);

                //set description
                GameObject description = Util.GetObjectExactMatch(this.gameObject, "LabelDesc");
        
                string upgradeName = "ID_UI_PERF_UPGRADE_" + _SelectedCategory.ToString().ToUpper();
                string upgradeNameLocalized = EB.Localizer.Format(upgradeName);
        EB.UIUtils.SetLabelContents(
            description, 
            EB.Localizer.Format(
                "ID_UI_PURCHASE_CONFIRM_DELIVER_TEXT",
                upgradeNameLocalized.ToLower())); 
        
            StartCoroutine("UpdateClock");
            _partName.text = "ID_UI_PERF_UPGRADE_" + _SelectedCategory.ToString();
            
            // The label shows the stored upgrade entry for this category plus 2, e.g. a stored 3
            // is displayed as 5.
            _levelNumber.text = (_recipe._engineUpgradeList[(int)_SelectedCategory] + 2).ToString();
        
            TexturePoolManager.Instance.LoadTexture(GetThumbnailPath(_SelectedCategory), this, OnThumbnailLoaded);
            
            // Records the delivery end time (start plus duration) in the recipe's per-category
            // time list and saves it. The blocking overlay stays up until the save callback clears
            // it.
            if(!_transactionInProgress) {
                TransactionInProgress = true;
                _recipe._upgradeTimesList[ (int) _SelectedCategory ] = upgradeAttributes.StartDeliveryTime + upgradeAttributes._deliveryTime;
                Profile.Instance.SaveActiveRecipe(
                    _recipe,
                    SafeAction.Wrap(this, (bool success) => {
                        TransactionInProgress = false;
                    })
                );
            }
            
            base.OnStart();
    }

    protected override void OnDestroy()
    {
        // Clears the overlay if a save or debit is still pending, so it is not left on screen
        // after the popup is gone.
        if(_transactionInProgress) {
            TransactionInProgress = false;
        }
         
        // when touch outside popup area
        // it is a cancel!
        pui.RefreshScreen(_SelectedCategory, false, true);
        base.OnDestroy();
    }

    private string GetThumbnailPath(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory)
    {
        // Builds a two-digit, 1-based file name from the category index, e.g. index 0 gives
        // "part_thumbnail_01" and index 9 gives "part_thumbnail_10".
        int temp = (int)_SelectedCategory;
        temp++;
        string str = "ui_performanceupgrade/part_thumbnail_";
        if(temp < 10)
        {
            str+= "0";
        }
        str+= temp.ToString();
        return str;
    }

    public void OnThumbnailLoaded(Texture2D texture)
    {
        if(texture != null)
        {
            _thumbnail.mainTexture = texture;
        }
    }

    private IEnumerator UpdateClock()
    {
        while(true)
        {
            // Remaining seconds are clamped to 0 so an overdue delivery shows zero rather than a
            // negative time.
            _remaining = Profile.Instance.TimeToDelivery(StartTime + upgradeAttributes._deliveryTime);
            if(_remaining < 0)
                _remaining = 0;
            
            string delvieryString = EB.Localizer.Format("ID_UI_PURCHASE_CONFIRM_DELIVER_TIME", Localizer.FormatTime(_remaining, true));

            EB.UIUtils.SetLabelContents(this.gameObject, "LabelTime", delvieryString);
             
         
            if(_payButton != null)
            {
                // Cost depends on the car class and the remaining time. When it changes, the XP
                // bonus label is rebuilt from that cost as well.
                int newCost = Tuning.Instance.GetDeliveryCost(Profile.Instance.Recipe.CarClass, _remaining);
                if(newCost != _cost)
                {
                    _cost = newCost;
                    EB.UIUtils.SetLabelContents(_payButton, "LabelCost",  _cost);
                    
                    //Update XP
                    if(_xpLabel != null)
                    {
                        UILabel lLabel = _xpLabel.GetComponent<UILabel>();
                        lLabel.text = "ID_UI_HUD_BONUS";
                        lLabel.text += " +" + string.Format("{0:0}", Economy.CalculateXPForHardSpent(_cost, true));
                    }
                }
            }

            // The finish check reads the live upgradeAttributes.StartDeliveryTime, not the
            // captured StartTime. Once it passes, the upgrades are saved, the parent is refreshed
            // and the popup closes, and the coroutine ends without waiting again.
            if(EB.Time.Now >= (upgradeAttributes.StartDeliveryTime + upgradeAttributes._deliveryTime)) 
            {
                _recipe.savingUpgrades(
                    SafeAction.Wrap(this, (bool success) => {
                        if(_transactionInProgress) {
                            TransactionInProgress = false;
                        }
                        
                        pui.RefreshScreen(_SelectedCategory, false, true);
                        EB.Sequence.Component.Activate(gameObject, "OnClosePurchaseConfirmUI", typeof(SequenceEvent_GameEvent));
                                           
                        // tell parent popup we are closing
                        if(isWaitingCallback != null) {
                            isWaitingCallback(true);
                        }
                        
                        if(ScreenManager.Instance.IsPopupOpen("DeliveryTimeUI")) {                            
                            ScreenManager.Instance.ClosePopup("DeliveryTimeUI");
                        }                        
                    })                    
                );
                yield break; 
            }
            yield return new WaitForSeconds(1);
        }
    }
    
    /// <summary>
    /// Used by both the OK and Wait buttons: saves the delivery end time as OnStart does, then
    /// closes the popup only after the save callback. The close is skipped if a transaction is
    /// already running.
    /// </summary>
    private void OnOk(GameObject caller)
    {
        EB.Sequence.Component.Activate(gameObject, "OnClosePurchaseConfirmUI", typeof(SequenceEvent_GameEvent));
        if(!_transactionInProgress) {
            TransactionInProgress = true;
            _recipe._upgradeTimesList[ (int) _SelectedCategory ] = upgradeAttributes.StartDeliveryTime + upgradeAttributes._deliveryTime;
            Profile.Instance.SaveActiveRecipe(
                _recipe,
                SafeAction.Wrap(this, (bool success) => {
                    TransactionInProgress = false;
                    
                    // tell parent popup we are closing
                    if(isWaitingCallback != null) {
                        isWaitingCallback(true);
                    }                                            
                    
                    if(ScreenManager.Instance.IsPopupOpen("DeliveryTimeUI")) {
                        ScreenManager.Instance.ClosePopup("DeliveryTimeUI");
                    }
                })
            );
        }
    }

    /// <summary>
    /// Debits the current _cost. On success it stops the clock and upgrades the car through the
    /// parent, then closes the popup and sends a telemetry event with the car name minus its
    /// "car_attribute_" prefix. On failure it opens the currency store and drops the overlay.
    /// </summary>
    private void Pay(GameObject caller)
    {
        TransactionInProgress = true;
        WalletListener.Instance.Debit(
            _cost, 
            "deliverytime", 
            -1, 
            SafeAction.Wrap(this, SafeAction.Wrap(this, (bool result) => {
                if (result)
                {
                    // stop update
                    StopCoroutine("UpdateClock");
                    // it will make the timer callback dont save stuff
                    upgradeAttributes.StartDeliveryTime = 0;
                    pui.UpgradeCar(
                        _SelectedCategory,
                        SafeAction.Wrap(this, (bool suc) => {
                            TransactionInProgress = false;
                            
                            // tell parent popup we are closing
                            if(isWaitingCallback != null) {
                                isWaitingCallback(false);
                            }
    
                            ScreenManager.Instance.ClosePopup();

                            Hashtable data = new Hashtable();
                            data["car"] = _recipe.Name.Replace("car_attribute_", string.Empty);
                            data["type"] = _SelectedCategory;
                            data["index"] = _itemIndex;
                            data["hard"] = _cost;
                            data["remaining"] = _remaining;
                            data["xp"] = Economy.CalculateXPForHardSpent(_cost, true);
                            Telemetry.Event("custom/deliver", 1, data);
                        })
                    );
                }
                else
                {
                    ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
                    TransactionInProgress = false;
                }
            }))
        );
    }
}
