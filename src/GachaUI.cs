/*
 * Drives the gacha screen. On the first Update it builds up to GachaTablesCount box tables from
 * FastGachaManager for the _gachaSet group, then fills the attract spinner and the PI labels.
 * Picking a table goes through SetSelectedTable, which locks back navigation and then either asks
 * for confirmation or goes straight to DoPurchase. DoPurchase pays with soft currency, hard
 * currency or tokens, and RequestServerPick then asks the server for a result. A non-null result
 * goes to gachaSpinner and DoSpin animates it, while HandleSpinAnimationComplete restores the
 * currency checks and the screen queue. The tables record the current choice in their Selected
 * state, and OnClosingResultsUi clears it afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

/// <summary>
/// Awake looks up the AudioEmitter on this same object for the prize sounds, and this attribute
/// makes Unity add one when the component is attached.
/// </summary>
[RequireComponent(typeof(AudioEmitter))]
public class GachaUI : MonoBehaviour
{
    public GameObject gachaTableItemPrefab = null;
    public GameObject gachaSpinnerItemPrefab = null;
    public GameObject gachaAttractItemPrefab = null;
    public GameObject gachaScrollerItemPrefab = null;
    /// <summary>
    /// Spacing for the two-column table grid made in BuildTables: x is added for odd indices, and y
    /// is subtracted once per row of two.
    /// </summary>
    public Vector2 gachaTableItemOffset = Vector2.zero;
    public AudioEvent prizeAudioEvent;
    public AudioEvent carPrizeAudioEvent;
    /// <summary>
    /// Assigned the table being bought in DoPurchase and DoSpin; nothing in this class clears it.
    /// </summary>
    public GameObject selectedTable = null;
    
    private CameraRotation cr = null;
    private List<GachaTableItem> tableItems = null;
    private GachaSpinner gachaAttract = null;
    private GachaSpinner gachaSpinner = null;
    private GachaSpinner gachaScroller = null;
    private TopBarUI topBarUi = null;
    private GoalProgressPanel goalProgressUi = null;
    private ItemDeliveredPanelUI itemDeliveredUi = null;
    private UISlicedSprite spinnerBg = null;
    private LerpAlphaAnimation spinnerBgAlphaLerp = null;
    /// <summary>
    /// The alpha the spinner background has in the scene, captured in Awake; SetSpinnerBgState
    /// fades back to this value when showing the background.
    /// </summary>
    private float spinnerBgAlphaMax = 0;
    private bool showConfirmationPopUp = false;
    private bool showInfoUI = false;
    private UISlicedSprite scrollerBg = null;
    private LerpAlphaAnimation scrollerBgAlphaLerp = null;
    private float scrollerBgAlphaMax = 0;
    /// <summary>
    /// Table building waits for the first Update so it runs after Awake, and Update clears this
    /// flag so it runs only once.
    /// </summary>
    bool waitingToBuildTables = true;
    bool _waitingForServer = false;

    /// <summary>
    /// Upper bound on the number of tables; BuildTables stops earlier at the first index that has
    /// no box.
    /// </summary>
    public int GachaTablesCount = 4;
    /// <summary>
    /// DisableInteractionForSpinner clears this while a purchase runs, so OnBackClicked does
    /// nothing until SetSelectedTable(null) restores it.
    /// </summary>
    bool allowBack = true;

    private AudioEmitter audioEmitter = null;

    /// <summary>
    /// Group name passed to FastGachaManager when fetching boxes and attract images and when
    /// requesting picks.
    /// </summary>
    public string _gachaSet = "base";

    /// <summary>
    /// Unselects every other table still marked as selected. ConfirmPurchase and DoPurchase find
    /// the choice again from the tables' Selected state, not from newSelection, so its Selected
    /// value must already be set or they return without buying. Passing null is the reset path used
    /// after a cancel, a failure or closing the results.
    /// </summary>
    public void SetSelectedTable(GachaTableItem newSelection)
    {
        List<GachaTableItem> tableItems = this.tableItems.FindAll(item => item.Selected != GachaTableItem.Selection.Unselected && item != newSelection);
        foreach (GachaTableItem item in tableItems) {
            item.Selected = GachaTableItem.Selection.Unselected;
        }

        if (newSelection != null) {
            // Blocks back navigation and pauses the attract spinner for the whole purchase; the
            // null branch below undoes both.
            DisableInteractionForSpinner(true);
            SetSpinnerBgState(false);

            if ( showConfirmationPopUp ) 
                ConfirmPurchase();
            else
                DoPurchase();
        }
        else {
            DisableInteractionForSpinner(false);
            SetSpinnerBgState(true);
        }
    }

    /// <summary>
    /// Refreshes the cost shown on the bought table before the selection is cleared, because the
    /// lookup needs the table to still be selected. It then restores the top bar that DoSpin hid.
    /// </summary>
    public void OnClosingResultsUi() {

        GachaTableItem selectedItem = tableItems.Find(item => item.Selected != GachaTableItem.Selection.Unselected);
        if (selectedItem != null) {
            selectedItem.RefreshCost();
        }
        SetSelectedTable(null);

        ToggleTopBarUI(true);
    }
    
    void Awake() {

        //Set the configuration for whether we show the coinfrmation popup or not
        showConfirmationPopUp = Tuning.Instance.ShowGachaConfirmationPopUp;
        showInfoUI = Tuning.Instance.ShowGachaInfoPopUp;

        //Initialise car stats display helper
        CarStatsDisplayHelper.Instance.Init();

        // Camera rotation input stays off while this screen is open; OnBackClicked turns it back
        // on.
        cr = EB.Util.FindComponent<CameraRotation>(Camera.mainCamera.gameObject);
        cr.DisableInput();

        // Each holder gets its prefab instance as a child. The spinner and scroller holders also
        // supply the background sprite and the fade animation.
        GameObject parentObj = EB.Util.GetObjectExactMatch(this.gameObject, "GachaAttractHolder");
        GameObject attractObj = NGUITools.AddChild(parentObj, gachaAttractItemPrefab);
        gachaAttract = EB.Util.FindComponent<GachaSpinner>(attractObj);

        parentObj = EB.Util.GetObjectExactMatch(this.gameObject, "GachaSpinnerHolder");
        spinnerBg = EB.Util.FindComponent<UISlicedSprite>(parentObj);
        spinnerBgAlphaLerp = EB.Util.FindComponent<LerpAlphaAnimation>(parentObj);
        spinnerBgAlphaMax = spinnerBg.alpha;
        GameObject spinnerObj = NGUITools.AddChild(parentObj, gachaSpinnerItemPrefab);
        gachaSpinner = EB.Util.FindComponent<GachaSpinner>(spinnerObj);
        SetSpinnerBgState(true);

        parentObj = EB.Util.GetObjectExactMatch(this.gameObject, "GachaScrollerHolder");
        scrollerBg = EB.Util.FindComponent<UISlicedSprite>(parentObj);
        scrollerBgAlphaLerp = EB.Util.FindComponent<LerpAlphaAnimation>(parentObj);
        scrollerBgAlphaMax = scrollerBg.alpha;
        GameObject scrollerObj = NGUITools.AddChild(parentObj, gachaScrollerItemPrefab);
        gachaScroller = EB.Util.FindComponent<GachaSpinner>(scrollerObj);
        SetSpinnerBgState(true);

        topBarUi = EB.Util.FindComponent<TopBarUI>(ScreenManager.Instance.gameObject);
        goalProgressUi = EB.Util.FindComponent<GoalProgressPanel>(ScreenManager.Instance.gameObject);
        itemDeliveredUi = EB.Util.FindComponent<ItemDeliveredPanelUI>(ScreenManager.Instance.gameObject);

        audioEmitter = EB.Util.FindComponent<AudioEmitter>(this.gameObject);

        ToggleTopBarGachaBar(false);

        GameObject infoButton = EB.Util.GetObjectExactMatch(this.gameObject, "Info_btn");
        UIButtonTextureOnClick onClicked = EB.Util.FindComponent<UIButtonTextureOnClick>(infoButton);
        onClicked.onButtonClick += OnInfoClicked;

        // Banners stay off while this screen is shown; OnBackClicked enables them again.
        topBarUi.DisableBanners();

        EB.Sequence.Component.Activate(this.gameObject, "OnGachaStart", typeof(SequenceEvent_GameEvent));
    }

    void OnInfoClicked(GameObject caller)
    {
        ScreenManager.Instance.OpenPopup("GachaInfoUI", true);
    }

    void ToggleTopBarGachaBar(bool enabled) {
        if (topBarUi != null) {
            topBarUi.ToggleGachaBar(enabled);
        }
    }

    void ToggleTopBarUI(bool enable) {
        if (topBarUi != null) {
            topBarUi.ToggleTopBar(enable);
        }

        if (goalProgressUi != null) {
            goalProgressUi.ToggleProgressUI(enable);
        }

        if (itemDeliveredUi != null) {
            itemDeliveredUi.ToggleItemDeliveredUI(enable);
        }
    }

    void Update()
    {
        // The flag is cleared before BuildTables, so the build is not repeated on later frames.
        if (waitingToBuildTables) {
            if (_waitingForServer) {
                _waitingForServer = false;
                ScreenManager.Instance.HideBlockingOperationUI();
            }
            waitingToBuildTables = false;
            BuildTables();

            List<string> attractImages = FastGachaManager.Instance.GetAttractImages(_gachaSet);
            if (attractImages != null) {
                gachaAttract.SetAttractImages(attractImages);
                // UpdateJackpotData fetches the same attract list again, and it is only reached
                // when that list is non-null.
                UpdateJackpotData();
            }
            else {
                EB.Debug.LogError("How can the gacha manager be ready if attract images is null ?!???");
            }

            if(gachaScroller)
                gachaScroller.UpdateAttractImages(_gachaSet);
        }
    }

    /// <summary>
    /// Leaving is ignored while a purchase is in progress. Closing the screen and toggling the
    /// gacha bar wait until the next frame, after the sequence event and the spinner exits have
    /// run.
    /// </summary>
    void OnBackClicked() {
        if (allowBack) {

            topBarUi.checkSoftCurrency = true;
            topBarUi.checkCarTokenCurrency = true;

            ScreenManager.Instance.EnableQueue = true;

            cr.EnableInput();
            gachaAttract.Exit();
            gachaSpinner.Exit();

            EB.Sequence.Component.Activate(this.gameObject, "OnGachaBackClicked", typeof(SequenceEvent_GameEvent));

            EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => {

                if (!ScreenManager.Instance.IsScreenOpen("PerformanceUpgradeUI") && !ScreenManager.Instance.IsScreenOpen("CarDetailsUI")) {
                    ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", false);
                }

                ScreenManager.Instance.CloseScreen(); // will close previous screen
                ToggleTopBarGachaBar(false);
            }));
            topBarUi.EnableBanners();
        }
    }

    /// <summary>
    /// Table i sits at column i % 2 and row i / 2. For example, index 3 is shifted one x offset
    /// right and one y offset down, while index 2 is only shifted down. The BoxNumber label shows
    /// the 1-based index.
    /// </summary>
    private void BuildTables() {
        GameObject parentObj = EB.Util.GetObjectExactMatch(this.gameObject, "GachaTableHolder");

        tableItems = new List<GachaTableItem>();
        for (int i = 0; i < GachaTablesCount; i++) {
            GachaBox indexedBox = FastGachaManager.Instance.GetBox(_gachaSet, i);
            // Boxes are looked up by consecutive index, so a missing box ends the grid and later
            // indices are never built.
            if ( indexedBox == null )
                break;

            GameObject tableObj = NGUITools.AddChild(parentObj, gachaTableItemPrefab);
            Vector3 pos = tableObj.transform.localPosition;
            pos.x += gachaTableItemOffset.x * (i % 2);
            pos.y -= gachaTableItemOffset.y * (i / 2);
            tableObj.transform.localPosition = pos;
            tableObj.name = gachaTableItemPrefab.name + " " + i;

            GachaTableItem tableItem = EB.Util.FindComponent<GachaTableItem>(tableObj);
            tableItem.gachaUI = this;
            tableItem.SetData(indexedBox);

            tableItems.Add(tableItem);

            GameObject boxNumberObj = EB.Util.GetObjectExactMatch(tableObj, "BoxNumber");
            UILabel boxNumberLabel = EB.Util.FindComponent<UILabel>(boxNumberObj);
            boxNumberLabel.text = (i + 1).ToString();
        }
    }

    /// <summary>
    /// Maps an attract image path to car metadata by removing the folder prefix and an optional
    /// _large suffix. For example, ui_thumbnails/carx_large becomes carx. Paths outside that folder
    /// give null.
    /// </summary>
    private CarDB.CarMetaData GetCarMd(string path)
    {
        string prefix = "ui_thumbnails/";
        if (! path.StartsWith(prefix))
            {
                return null;
            }

        string name = path.Substring(prefix.Length);

        //Strip "_large" if its on the end
        string large = "_large";
        if (name.EndsWith(large))
        {
            name = name.Substring(0, name.Length - large.Length);
        }

        //Get the metadata for this car
        CarDB.CarMetaData c = CarDB.GetCarMetaData(name);
           
        return c;
    }
    
    /// <summary>
    /// Sets the PI icon colour and the stock and max PI labels from each attract image that maps to
    /// a car, so when several images do, the last one's values remain.
    /// </summary>
    private void UpdateJackpotData()
    {
        //Get the max PI object and set its color (Its a legendary car)
        UIWidget maxPi = EB.Util.GetObjectExactMatch(this.gameObject, "IconMaxPi").GetComponent<UIWidget>();
        maxPi.color = Tuning.Instance.TierColors[Tuning.Instance.TierColors.Length - 1];

        List<string> attractImages = FastGachaManager.Instance.GetAttractImages(_gachaSet);
        foreach (string path in attractImages)
        {
            CarDB.CarMetaData c = GetCarMd(path);

            if (c != null)
            {
                //Get the PI label and set color
                UIWidget pi = EB.Util.GetObjectExactMatch(this.gameObject, "IconPi").GetComponent<UIWidget>();
                int index = c.carClass;
                // carClass is clamped into the colour table; for example, class 9 with five tier
                // colours uses index 4.
                index = Mathf.Clamp(index, 0, Tuning.Instance.TierColors.Length - 1);
                pi.color = Tuning.Instance.TierColors[index];

                //Get the pi label and set the text
                UILabel pil = EB.Util.GetObjectExactMatch(this.gameObject, "PiLabel").GetComponent<UILabel>();
                pil.text = CarStatsDisplayHelper.Instance.GetStockPI(c.name).ToString();

                //Get the max pi label and set the text
                UILabel maxPil = EB.Util.GetObjectExactMatch(this.gameObject, "MaxPiLabel").GetComponent<UILabel>();
                maxPil.text = CarStatsDisplayHelper.Instance.GetMaxPI(c).ToString();

                // This only hides the hero decoration for a non-legendary car; nothing here shows
                // it again.
                if (!c.isLegendary) {
                    GameObject heroCarLabel = EB.Util.GetObjectExactMatch(this.gachaAttract.gameObject, "HeroCarLabel");
                    NGUITools.SetActive(heroCarLabel, false);

                    GameObject heroTagBg = EB.Util.GetObjectExactMatch(this.gachaAttract.gameObject, "HeroTagBG");
                    NGUITools.SetActive(heroTagBg, false);

                    GameObject glow = EB.Util.GetObjectExactMatch(this.gachaAttract.gameObject, "Glow");
                    NGUITools.SetActive(glow, false);
                    
                }
            }
            
        }
    }

    /// <summary>
    /// Does the same label update as UpdateJackpotData without changing colours or the hero
    /// decoration. Images that do not map to a car leave the labels unchanged.
    /// </summary>
    public void UpdatePILabels(string attractImage)
    {
        CarDB.CarMetaData c = GetCarMd(attractImage);

        if (c != null)
        {
            //Get the pi label and set the text
            UILabel pil = EB.Util.GetObjectExactMatch(this.gameObject, "PiLabel").GetComponent<UILabel>();
            pil.text = CarStatsDisplayHelper.Instance.GetStockPI(c.name).ToString();
            
            //Get the max pi label and set the text
            UILabel maxPil = EB.Util.GetObjectExactMatch(this.gameObject, "MaxPiLabel").GetComponent<UILabel>();
            maxPil.text = CarStatsDisplayHelper.Instance.GetMaxPI(c).ToString();
        }

    }

    private void ConfirmPurchase()
    {
        GachaTableItem selectedItem = tableItems.Find(item => item.Selected != GachaTableItem.Selection.Unselected);
        if (selectedItem == null)
            return;
 
        // If another popup is already open, the purchase is dropped through SetSelectedTable(null)
        // instead of opening a second popup.
        if ( ScreenManager.Instance.GetActivePopup() != null )
        {
            SetSelectedTable(null);
            return;
        }

        string purchaseName = EB.Localizer.GetString("ID_UI_GACHA_PURCHASE_NAME");
        string text = EB.Localizer.Format("ID_UI_DETAILS_CONFIRM_PURCHASE_DESC", purchaseName);
        ScreenManager.Instance.ShowConfirmationOkCancel(
            "ID_UI_DETAILS_CONFIRM_PURCHASE_TITLE",
            text,
            true,
            EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, delegate(PopupScript.CALLBACK_BUTTON btn) {

                // The answer is acted on one frame later: OK continues to DoPurchase, and any
                // other button resets the selection.
                EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => {
                    if (btn == PopupScript.CALLBACK_BUTTON.OK) {
                        DoPurchase();
                    }
                    else {
                        SetSelectedTable(null);
                    }                    
                }));
                
            }));
    }

    /// <summary>
    /// Each payment path ends in RequestServerPick with a payment tag. Soft currency is debited on
    /// the client first and its cost is passed along, while hard currency and tokens pass 0.
    /// </summary>
    private void DoPurchase()
    {
        GachaTableItem selected = tableItems.Find(item => item.Selected != GachaTableItem.Selection.Unselected);
        if (selected == null)
            return;

        selectedTable = selected.gameObject;

        string trackID = "gachaspin_" + selected._box.Index;

        switch (selected.Selected) {
            case GachaTableItem.Selection.SelectedSoft:
            {
                int numToken = selected._box.SoftCurrency.Cost;
                // The screen queue is held off during the transaction; a failed RequestServerPick
                // or HandleSpinAnimationComplete turns it back on.
                ScreenManager.Instance.EnableQueue = false;

                // show message that tx in progress
                ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);

                // If the debit fails, the blocking UI is removed, the selection is reset and the
                // store opens instead of a pick.
                StartCoroutine(Profile.Instance.DebitSoftCurrency(numToken,trackID, 0,EB.SafeAction.Wrap<bool>(this, delegate(bool result) {
                    if (result) {
                        EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>{
                            RequestServerPick(_gachaSet, selected._box.Name, numToken, "sc");
                        }));
                    }
                    else {
                        // close message box
                        ScreenManager.Instance.HideBlockingOperationUI();

                        SetSelectedTable(null);
                        ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
                        ScreenManager.Instance.EnableQueue = true;
                    }
                })));
            }
            break;

            case GachaTableItem.Selection.SelectedHard:
            {
                int numToken = selected._box.HardCurrency.Cost;
                ScreenManager.Instance.EnableQueue = false;
                // This is only a local balance check; when it fails, the store opens without the
                // blocking UI ever being shown.
                if (Profile.Instance.HardCurrency >= numToken) {
                    // show message that tx in progress
                    ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);

                    // debiting of premium currency is done by the server.
                    RequestServerPick(_gachaSet, selected._box.Name, 0, "hc");
                }
                else {
                    SetSelectedTable(null);
                    ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
                }
            }
            break;

            case GachaTableItem.Selection.SelectedTokens:
            {
                // show message that tx in progress
                ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
                // Token pulls show the blocking UI but do no balance check here.
                RequestServerPick(_gachaSet, selected._box.Name, 0, "token");
                break;
            }
            default:
            {
                EB.Debug.LogError("GachaUI > DoPurchase > Unhandled selection: " + selected.Selected);
                break;
            }
        }
    }

    /// <summary>
    /// A second call while spinning skips the animation instead of starting another spin. Otherwise
    /// the spinner runs for the selected box index with the two handlers below as callbacks, and
    /// the top bar stays hidden until OnClosingResultsUi.
    /// </summary>
    private void DoSpin()
    {
        if (gachaSpinner.state == GachaSpinner.State.Spinning) {
            gachaSpinner.SkipAnimation();
            return;
        }

        GachaTableItem selected = tableItems.Find(item => item.Selected != GachaTableItem.Selection.Unselected);
        if (selected == null)
            return;
        selectedTable = selected.gameObject;

        gachaSpinner.StartCenterSpinning(_gachaSet, selected._box.Index, HandleSpinAnimationComplete, HandleMoveIconAnimationStart);
        ToggleTopBarUI(false);
    }

    /// <summary>
    /// Top bar currency checks are paused until the spin finishes or the screen is left. The
    /// callback always hides the blocking UI. A null result exits the spinner, shows an error whose
    /// dismissal resets the selection, and re-enables the queue.
    /// </summary>
    private void RequestServerPick(string group, string box, int softPaid, string payment)
    {
        topBarUi.checkSoftCurrency = false;
        topBarUi.checkCarTokenCurrency = false;

        FastGachaManager.Instance.DoGachaPick(group, box, softPaid, payment, delegate(FastGachaManager.GachaResult result) {
            ScreenManager.Instance.HideBlockingOperationUI();

            // Failed result will be null
            if (result != null) {
                gachaSpinner.SetSpinResult(result);
                DoSpin();
            }
            else {
                gachaSpinner.Exit(); // when debiting is successful, go back to select spinner.
                ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", delegate(PopupScript.CALLBACK_BUTTON callbackButton) {
                    SetSelectedTable(null);
                });
                ScreenManager.Instance.EnableQueue = true;
            }
        });
    }

    /// <summary>
    /// The car prize sound plays only when the result names a car. The result is then cleared, and
    /// the checks and queue paused for the purchase are turned back on.
    /// </summary>
    private void HandleSpinAnimationComplete() {

        // Sound
        if (!string.IsNullOrEmpty(gachaSpinner.GetSpinResult().carName))
        {
            if (audioEmitter != null && carPrizeAudioEvent != null)
            {
                audioEmitter.Play(carPrizeAudioEvent);
            }
        }

        gachaSpinner.SetSpinResult(null);
        topBarUi.checkSoftCurrency = true;
        topBarUi.checkCarTokenCurrency = true;

        ScreenManager.Instance.EnableQueue = true;
    }

    /// <summary>
    /// Plays the general prize sound when the prize icon starts moving, if both the emitter and the
    /// event are set.
    /// </summary>
    private void HandleMoveIconAnimationStart()
    {
        // Sound
        if (audioEmitter != null && prizeAudioEvent != null)
        {
            audioEmitter.Play(prizeAudioEvent);
        }

    }

    /// <summary>
    /// Fades from the current alpha, so an interrupted fade continues without a jump, towards
    /// either the alpha captured in Awake or 0.
    /// </summary>
    void SetSpinnerBgState(bool isVisible) {
        spinnerBgAlphaLerp.startPoint = spinnerBg.alpha;
        spinnerBgAlphaLerp.endPoint = isVisible ? spinnerBgAlphaMax : 0;
        spinnerBgAlphaLerp.BeginAnimation();
    }

    /// <summary>
    /// true locks the back flag and the back button and pauses the attract spinner; false undoes
    /// all three.
    /// </summary>
    void DisableInteractionForSpinner(bool isSpinning) {
        allowBack = !isSpinning;
        gachaAttract.paused = isSpinning;

        if (topBarUi != null) {
            topBarUi.ToggleEnableBackButton(!isSpinning);
        }
    }

    /// <summary>
    /// Pairs with the CarStatsDisplayHelper Init call in Awake.
    /// </summary>
    void OnDestroy()
    {
        CarStatsDisplayHelper.Instance.Deinit();
    }
}
