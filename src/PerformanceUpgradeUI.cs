/*
 * Drives the performance-upgrade screen, where the player picks an engine upgrade category from a
 * scroll list and buys its next level. A level can be bought with soft currency, hard currency, a
 * gacha token or a tutorial freebie; the player can also pay to finish a pending delivery or
 * prestige the car into the next class. Awake caches child widgets and parks them off screen.
 * Start loads the class tuning into CarEngineUpgrade, builds the list and runs AnimateIn to slide
 * everything home. RefreshScreen is the hub every selection, purchase and delivery callback
 * returns to: it recomputes labels, buttons, lock state and PI for _currentSelectedCategory and
 * sets _currentUpgradeIndex, which the purchase methods then read. Purchases wrap their
 * asynchronous server calls in TransactionInProgress, so a blocking overlay stays up until the
 * callback clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using EB.Sparx;

public class PerformanceUpgradeUI : MonoBehaviour {
	
	#region Variables
    public enum PERFORMANCE_BAR_TYPE
    {
        GRIP,
        POWER,
        WEIGHT,
        GEARBOX,
        SUSPENSION,
    }
    /// <summary>
    /// Holds the widgets of one progress bar row: the difference label and sprite, the value label
    /// and the bar itself.
    /// </summary>
    private struct ProgressBarItem
    {
        public UILabel _differenceLbl;
        public UILabel _value;
        public ProgressBar _progressBar;
        public GameObject _difference_spr;
    }
	
	public GameObject _scrollListItem;
    public GameObject _animBGPrefab;
	public UILabel _titleLbl;
	public UILabel _descriptionLbl;
	public UILabel _softCurrencyLbl;
	public UILabel _hardCurrencyLbl;
	public UILabel _upgradeLevelLbl;
    public UILabel _upgradeLevelLblCurrent;
    public UISprite _perfUpgradeSpr;
    public UILabel _softXPRewardLbl;
    public UILabel _hardXPRewardLbl;
    public UILabel _softDeliveryLbl;
    public UILabel _hardDeliveryLbl;
    public UILabel _deliverNowXPRewardLbl;

    /// <summary>
    /// Copied in Awake from the hard and soft delivery labels as authored, then reused with the
    /// live alpha to colour delivery text green for instant and red for timed.
    /// </summary>
    Color _greenColor;
    Color _redColor;
    public GameObject _deliveryTime;

    public AudioEvent _purchaseSoft;
    public AudioEvent _purchaseHard;
    public AudioEvent _equipUpgrade;

    /// <summary>
    /// One entry per upgrade category, in enum order, filled by DisplayPerformanceUpgradeList;
    /// lookups scan it linearly by EngineUpgradeCategory.
    /// </summary>
    private List<ScrollListItemPerformanceUpgrade> _scrollItemList = new List<ScrollListItemPerformanceUpgrade>();
    private ScrollListPanel _scrollBar;
    private CarEngineUpgrade _carEngineUpgrade;
    /// <summary>
    /// The category whose details are on screen; it also indexes _engineUpgradeList,
    /// _upgradeTimesList and _upgradedPIs, so category values must run 0..n-1.
    /// </summary>
    private CarDB.ENGINE_UPGRADE_CATEGORY _currentSelectedCategory;
    /// <summary>
    /// Upgrade level index that the purchase buttons act on, set by RefreshScreen: the next level
    /// when one exists, otherwise the last level.
    /// </summary>
    private int _currentUpgradeIndex;
    public CarClass.CAR_CLASS _currentCarClass;
    /// <summary>
    /// Raised only while RefreshScreen ends the running XP text animations, so their completion
    /// callbacks return early instead of spawning glow clones.
    /// </summary>
    private bool _ignoreAnimCallbacks;
    public float tournamentXpHoldTime = 1.0f;

    UITexture _thumbnail;
    List<AnimateText.TextAnimation> _textAnimations = new List<AnimateText.TextAnimation>();
    AudioEmitter _audioEmitter;
    
    private UILabel _deliveryTimeLabel;
    /// <summary>
    /// Cleared by Update when it refreshes the delivery countdown and set again by
    /// DeliveryTimeUpdate at end of frame, so the countdown is recomputed at most once per frame.
    /// </summary>
    bool _UpdateDeliveryTime = true;
    /// <summary>
    /// Home local positions of the animated widgets, recorded before Awake moves them off screen;
    /// AnimateIn slides each widget back to the stored value. Dictionary.Add throws on a duplicate
    /// key, so each object can be recorded only once.
    /// </summary>
    Dictionary<GameObject, Vector3> _originalPositions = new Dictionary<GameObject, Vector3>();
    List<AnimatePosition> _positionAnimations = new List<AnimatePosition>();

	private GameObject _animBG;
	private GameObject _staticBG;
	private GameObject _topInfo;
	private GameObject _iconBox;
	private GameObject _upgradeLevel;
	private GameObject _specBox;
    private GameObject _missionPI;
    private GameObject _noMissionPI;
    private GameObject _upgradePI;
    private GameObject _noUpgradePI;
    private GameObject _currentPI;
	private GameObject _softCurrencyButton;
	private GameObject _hardCurrencyButton;
	private GameObject _hardSaleBanner;
	private GameObject _softSaleBanner;
	private GameObject _prestigeButton;
	private GameObject _freeButton;
    private GameObject _gachaButton;
	private GameObject _scrollBarBG;
    private GameObject _fadePanel;
    private GameObject _nextButton;
    private UITexture _gachaTexture;
	/// <summary>
	/// Set when the scroll bar finishes sliding in; OnPartDelivered, DoLockedAnim and the gamepad
	/// Next handling in Update all wait for it.
	/// </summary>
	private Boolean _isAnimatingInComplete = false;
	#endregion
    public UILabel deliveryTimeLabel;
    GameObject _lockPanel;
    UIPanel _purchasePanel;
    public float _fadeTimeWhenLocked = 0.5f;
    /// <summary>
    /// Category whose lock stamp is showing, or -1 for none; it keeps UpdateLockedStatus from
    /// replaying the stamp for the same category.
    /// </summary>
    int _currentlyLockedCategory;
    public Color MissionReqMetColor;
    public Color MissionReqNotMetColor;
    /// <summary>
    /// Cache of the PI after buying the next level, one slot per category: 0 means not computed yet
    /// and -1 means no further level. ResetUpgradedPIs zeroes it after any change to the recipe.
    /// </summary>
    List<int> _upgradedPIs = new List<int>();
    GameObject _tournamentXp;

    public bool _scaleGlowOnAnimation;

    [HideInInspector]
    public static bool IsFromRaceComplete = false;
	
	#region Public Methods
    /// <summary>
    /// Category that OnPartDelivered selects once the intro animation has finished.
    /// </summary>
    internal CarDB.ENGINE_UPGRADE_CATEGORY PartDelivered;

    private bool canUpgradeSelectedCategory
    {
        get
        {
            return this.CanUpgradeCategory(_currentSelectedCategory);
        }
    }
	#endregion	

    private bool _tutorialFreeUpgradePurchased;
    private EB.Action _onNext;
    public EB.Action OnNextCallback
    {
        get { return _onNext; }
        set { _onNext = value; }
    }

    private bool _transactionInProgress;
    /// <summary>
    /// Only a real change of value toggles the blocking overlay, so setting it to true twice shows
    /// the overlay once, and a single false hides it.
    /// </summary>
    private bool TransactionInProgress
    {
        get { return _transactionInProgress; }
        set
        {
            if (value == _transactionInProgress)
                return;

            _transactionInProgress = value;
            if (_transactionInProgress)
            {
                ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
            }
            else
            {
                ScreenManager.Instance.HideBlockingOperationUI();
            }
        }
    }

    /// <summary>
    /// Initializes the script
    /// </summary>
    private void Awake()
    {
        // Lookups here use exact child names from the prefab; a renamed child leaves the field
        // null and the later dereferences fail.
        _thumbnail = EB.Util.GetObjectExactMatch(gameObject, "ThumbnailTexture").GetComponent<UITexture>();
        _audioEmitter = (AudioEmitter)base.GetComponent<AudioEmitter>();

        InitializePerformanceUpgradeScrollList(_scrollListItem);
        // Adds one PI cache slot per category value, so _upgradedPIs can be indexed by the
        // category's int.
        foreach (CarDB.ENGINE_UPGRADE_CATEGORY upgradeCat in Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)))
        {
            _upgradedPIs.Add(0);
        }

        _staticBG = EB.Util.GetObjectExactMatch(this.gameObject, "StaticBG");
        _topInfo = EB.Util.GetObjectExactMatch(this.gameObject, "TopInfo");
        _iconBox = EB.Util.GetObjectExactMatch(this.gameObject, "IconBox");
        _upgradeLevel = EB.Util.GetObjectExactMatch(this.gameObject, "Level");
        _specBox = EB.Util.GetObjectExactMatch(this.gameObject, "SpecBox");
        _softCurrencyButton = EB.Util.GetObjectExactMatch(this.gameObject, "SoftCur_btn");
        _hardCurrencyButton = EB.Util.GetObjectExactMatch(this.gameObject, "HardCur_btn");
        _hardSaleBanner = EB.Util.GetObjectExactMatch(this.gameObject, "SaleBannerHard");
        _softSaleBanner = EB.Util.GetObjectExactMatch(this.gameObject, "SaleBannerSoft");
        _prestigeButton = EB.Util.GetObjectExactMatch(this.gameObject, "Prestige_btn");
        _freeButton = EB.Util.GetObjectExactMatch(this.gameObject, "Free_btn");
        _nextButton = EB.Util.GetObjectExactMatch(this.gameObject, "NextButtonAnchor");
        _gachaButton = EB.Util.GetObjectExactMatch(this.gameObject, "Gacha_panel");
		_scrollBarBG = EB.Util.GetObjectExactMatch(this.gameObject, "ScrollBarBG");
        _missionPI = EB.Util.GetObjectExactMatch(this.gameObject, "MissionPI");
        _noMissionPI = EB.Util.GetObjectExactMatch(this.gameObject, "NoMissionPI");
        _upgradePI = EB.Util.GetObjectExactMatch(this.gameObject, "UpgradePI");
        _noUpgradePI = EB.Util.GetObjectExactMatch(this.gameObject, "NoUpgradePI");
        _currentPI = EB.Util.GetObjectExactMatch(this.gameObject, "CurrentPI");


		//record the original positions and move things off screen		
		_originalPositions.Add(_topInfo, _topInfo.transform.localPosition);
		_originalPositions.Add(_iconBox, _iconBox.transform.localPosition);
		_originalPositions.Add(_upgradeLevel, _upgradeLevel.transform.localPosition);
		_originalPositions.Add(_specBox, _specBox.transform.localPosition);
		_originalPositions.Add(_softCurrencyButton, _softCurrencyButton.transform.localPosition);
		_originalPositions.Add(_hardCurrencyButton, _hardCurrencyButton.transform.localPosition);
		_originalPositions.Add(_prestigeButton, _prestigeButton.transform.localPosition);
		_originalPositions.Add(_freeButton, _freeButton.transform.localPosition);
        _originalPositions.Add(_gachaButton, _gachaButton.transform.localPosition);
        _originalPositions.Add(_deliveryTime, _deliveryTime.transform.localPosition);
		_originalPositions.Add(_scrollBarBG, _scrollBarBG.transform.localPosition);
        _originalPositions.Add(_nextButton, _nextButton.transform.localPosition);


        // Parks every animated widget far above the view at y = 5000 until AnimateIn slides it in.
        _topInfo.transform.localPosition = new Vector3(0, 5000, 0);
        _iconBox.transform.localPosition = new Vector3(0, 5000, 0);
        _upgradeLevel.transform.localPosition = new Vector3(0, 5000, 0);
        _specBox.transform.localPosition = new Vector3(0, 5000, 0);
        _softCurrencyButton.transform.localPosition = new Vector3(0, 5000, 0);
        _hardCurrencyButton.transform.localPosition = new Vector3(0, 5000, 0);
        _prestigeButton.transform.localPosition = new Vector3(0, 5000, 0);
        _freeButton.transform.localPosition = new Vector3(0, 5000, 0);
        _gachaButton.transform.localPosition = new Vector3(0, 5000, 0);
        _deliveryTime.transform.localPosition = new Vector3(0, 5000, 0);
		_scrollBarBG.transform.localPosition = new Vector3(0, 5000, 0);
        _nextButton.transform.localPosition = new Vector3(0, 5000, 0);


        // After a normal open, an animated background is spawned, and AnimateIn waits for it to
        // finish; after a race, the static background is shown instead and no waiting happens.
        if (!IsFromRaceComplete)
        {
            _animBG = UnityEngine.Object.Instantiate(_animBGPrefab) as GameObject;
            _animBG.transform.parent = gameObject.transform;
            _animBG.transform.localScale = Vector3.one;
            _animBG.transform.localPosition = Vector3.zero;
        }
        else
        {
            NGUITools.SetActive(_staticBG, true);
        }

        

        _deliveryTimeLabel = EB.Util.GetObjectExactMatch(_deliveryTime, "LabelTime").GetComponent<UILabel>();
        _lockPanel = EB.Util.GetObjectExactMatch(this.gameObject, "Locked");
        _purchasePanel = EB.Util.GetObjectExactMatch(this.gameObject, "Purchase").GetComponent<UIPanel>();
        _fadePanel = EB.Util.GetObjectExactMatch(this.gameObject, "FadePanels");
        _currentlyLockedCategory = -1;
        
        // Seeds the deliver-now cost label from the first category's timer, before any category is
        // selected; RefreshScreen and Update overwrite it later for the selected one.
        int remainingtime = Profile.Instance.TimeToDelivery( Profile.Instance.Recipe._upgradeTimesList[0] );
        int deliveryCost = Tuning.Instance.GetDeliveryCost(Profile.Instance.Recipe.CarClass, remainingtime);
        EB.UIUtils.SetLabelContents(_deliveryTime, "Amount", deliveryCost);

        _greenColor = _hardDeliveryLbl.color;
        _redColor = _softDeliveryLbl.color;

        _gachaTexture = EB.Util.GetObjectExactMatch(_gachaButton, "gacha_texture").GetComponent<UITexture>();
        // The gacha icon is loaded asynchronously and applied in OnGachaTexture; OnDestroy
        // releases the same path.
        if (_gachaTexture != null)
        {
            TexturePoolManager.Instance.LoadTexture("ui_gacha/Gacha_Icons_Perf", this, OnGachaTexture);
        }

        _tournamentXp = EB.Util.GetObjectExactMatch(this.gameObject, "TournamentXp");
        NGUITools.SetActive(_tournamentXp, false);
    }
    
    /// <summary>
    /// Fetches the car engine upgrade script
    /// </summary>
    void OnCarRebuilt()
    {
        // Fetches the CarEngineUpgrade on the player car again, for use after the car object has
        // been rebuilt.
        GameObject locator = GameObject.Find("LOCATOR_PLAYER");
        _carEngineUpgrade = locator.GetComponentInChildren<CarEngineUpgrade>();
    }

    /// <summary>
    /// Initializes the performance upgrade list
    /// </summary>
    void Start()
    {
        // The Back button is enabled only once the tutorial is completed and when not coming from
        // a race.
        if (TutorialManager.Instance.IsTutorialCompleted() && !IsFromRaceComplete)
        {
            ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
        }
        //retrieve car engine upgrade script
        GameObject locator = GameObject.Find("LOCATOR_PLAYER");
        _carEngineUpgrade = locator.GetComponentInChildren<CarEngineUpgrade>();
        // Upgrade tuning depends on car class: class 0 loads an empty file name, and a class
        // inside prestigeUpgradeList loads that entry (class 2 with four entries loads entry 2).
        // This must run before DisplayPerformanceUpgradeList, which asks for TotalUpgrades.
        if(_carEngineUpgrade)
        {
            CarDB.CarMetaData cmd = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash);
            int carClass = (int)Profile.Instance.Recipe.CarClass;
            string upgradeFile = (carClass > 0 && carClass < cmd.prestigeUpgradeList.Count)
                                       ? cmd.prestigeUpgradeList[carClass] : string.Empty;
            _carEngineUpgrade.LoadTuningData(upgradeFile);
        }

        CarStatsDisplayHelper.Instance.Init();
        // Hides the purchase buttons with visible = false, so the soft price label is not parsed
        // before RefreshScreen has filled it.
        TogglePurchaseButtons(false);
        DisplayPerformanceUpgradeList();

        EB.Sequence.Component.Activate(gameObject, "OnUpgradeScreenOpened", typeof(SequenceEvent_GameEvent));
        StartCoroutine(SetClipping());

        if (ScreenManager.Instance.IsPopupOpen("StoryPopupUI"))
        {
            ScreenManager.Instance.ClosePopup("StoryPopupUI");
        }

        StartCoroutine(AnimateIn());

		// After a race, CheckUpgrades keeps saving the recipe's upgrades in the background while
		// the screen is open.
		if (IsFromRaceComplete)
		{
			StartCoroutine(CheckUpgrades());
		}
    }

    void OnGachaTexture(Texture2D texture)
    {
        if (texture != null)
        {
            _gachaTexture.mainTexture = texture;
        }
    }

    IEnumerator AnimateIn()
    {
		// Waits one frame so the scroll list created in Awake has run its own setup before its
		// position is recorded as home.
		yield return null;

		_originalPositions.Add(_scrollBar.gameObject, _scrollBar.transform.localPosition);
        _scrollBar.gameObject.transform.localPosition = new Vector3(0, 10000, 0);

        // The UIAnchors are disabled during the slide, because they would keep snapping the
        // widgets back to their anchored spots; the completion callbacks enable them again.
        UIAnchor anchor = EB.Util.FindComponent<UIAnchor>(_scrollBar.gameObject);
        anchor.enabled = false;

        UIAnchor nextBtnAnchor = EB.Util.FindComponent<UIAnchor>(_nextButton);
        nextBtnAnchor.enabled = false;

        _scrollBar.gameObject.transform.localPosition = new Vector3(0, 10000, 0);

        if (!IsFromRaceComplete)
        {
            // Polls each fixed step until the closing background reports its animation is done;
            // after a race _animBG was never created, so this wait is skipped.
            while (!_animBG.GetComponent<ClosingBG>().AnimationFinished)
            {
                yield return new WaitForFixedUpdate();
            }
        }

		// Each widget slides from 2000 units right of home back to home over 0.4 s with sinusOut
		// easing. The staggered delays from 0 to 0.8 s make the panels arrive in sequence.
		_positionAnimations.Add(AnimatePosition.Do(_topInfo, EZAnimation.ANIM_MODE.To, _originalPositions[_topInfo] + new Vector3(2000, 0, 0), _originalPositions[_topInfo], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0f, null, EB.SafeAction.Wrap<EZAnimation>(this, delegate(EZAnimation anim) { })));
		_positionAnimations.Add(AnimatePosition.Do(_iconBox, EZAnimation.ANIM_MODE.To, _originalPositions[_iconBox] + new Vector3(2000, 0, 0), _originalPositions[_iconBox], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.2f));
		_positionAnimations.Add(AnimatePosition.Do(_upgradeLevel, EZAnimation.ANIM_MODE.To, _originalPositions[_upgradeLevel] + new Vector3(2000, 0, 0), _originalPositions[_upgradeLevel], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.2f));
		_positionAnimations.Add(AnimatePosition.Do(_specBox, EZAnimation.ANIM_MODE.To, _originalPositions[_specBox] + new Vector3(2000, 0, 0), _originalPositions[_specBox], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.4f));
		_positionAnimations.Add(AnimatePosition.Do(_softCurrencyButton, EZAnimation.ANIM_MODE.To, _originalPositions[_softCurrencyButton] + new Vector3(2000, 0, 0), _originalPositions[_softCurrencyButton], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.6f));
		_positionAnimations.Add(AnimatePosition.Do(_deliveryTime, EZAnimation.ANIM_MODE.To, _originalPositions[_deliveryTime] + new Vector3(2000, 0, 0), _originalPositions[_deliveryTime], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.6f));
        _positionAnimations.Add(AnimatePosition.Do(_freeButton, EZAnimation.ANIM_MODE.To, _originalPositions[_freeButton] + new Vector3(2000, 0, 0), _originalPositions[_freeButton], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.6f));
        _positionAnimations.Add(AnimatePosition.Do(_gachaButton, EZAnimation.ANIM_MODE.To, _originalPositions[_gachaButton] + new Vector3(2000, 0, 0), _originalPositions[_gachaButton], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.6f));
        _positionAnimations.Add(AnimatePosition.Do(_hardCurrencyButton, EZAnimation.ANIM_MODE.To, _originalPositions[_hardCurrencyButton] + new Vector3(2000, 0, 0), _originalPositions[_hardCurrencyButton], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.8f));
		_positionAnimations.Add(AnimatePosition.Do(_prestigeButton, EZAnimation.ANIM_MODE.To, _originalPositions[_prestigeButton] + new Vector3(2000, 0, 0), _originalPositions[_prestigeButton], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.8f));
		// The scroll bar background rises from 307 units below home and the list from 575 below,
		// both starting at 1.0 s.
		_positionAnimations.Add(AnimatePosition.Do(_scrollBarBG, EZAnimation.ANIM_MODE.To, _originalPositions[_scrollBarBG] + new Vector3(0, -307, 0), _originalPositions[_scrollBarBG], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 1.0f));
		// This last slide finishes the intro: it re-enables the list anchor, marks the intro
		// complete and refreshes, so lock animations and delivered-part selection waiting on the
		// flag can proceed.
		_positionAnimations.Add(AnimatePosition.Do(_scrollBar.gameObject, EZAnimation.ANIM_MODE.To, _originalPositions[_scrollBar.gameObject] + new Vector3(0, -575, 0), _originalPositions[_scrollBar.gameObject], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 1.0f, null, EB.SafeAction.Wrap<EZAnimation>(this, delegate(EZAnimation anim)
        {
            anchor.enabled = true;

			_isAnimatingInComplete = true;
			RefreshScreen(_currentSelectedCategory);
        })));

        _positionAnimations.Add(AnimatePosition.Do(_nextButton, EZAnimation.ANIM_MODE.To, _originalPositions[_nextButton] + new Vector3(2000, 0, 0),
          _originalPositions[_nextButton], new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.6f, null, EB.SafeAction.Wrap<EZAnimation>(this, delegate(EZAnimation anim)
        {
            nextBtnAnchor.enabled = true;
        })));
    }

    IEnumerator SetClipping()
    {
        // Waits to end of frame so the list items added in Start exist before they are counted.
        yield return new WaitForEndOfFrame();

        GameObject contents = EB.Util.GetObjectExactMatch(this.gameObject, "contents");
        GameObject[] ListItems = EB.Util.GetObjects(contents, "ScrollListItem");
        UIPanel panel = EB.Util.FindComponent<UIPanel>(contents);
        panel.clipping = UIDrawCall.Clipping.HardClip;

        // Correction is the count above six; with 8 items it is 2, so a normal open gets a clip
        // width of 186 × (8 + 2) = 1860. After a race the width is 186 × (8 + 2 + 3) = 2418,
        // matching the two padding items added in DisplayPerformanceUpgradeList.
        int MovementCorrection = ListItems.Length - 6;

        float clipCenter;

        float clipSize;

        if (!IsFromRaceComplete)
        {
            clipCenter = (374.84f + 66.84f);
            clipSize = (186 * (ListItems.Length + MovementCorrection));
        }
        else
        {
            clipCenter = (245.0f + 253.5f);
            clipSize = (186 * (ListItems.Length + 2 + (MovementCorrection + 1)));
        }

        panel.clipRange = new Vector4(clipCenter, -58.9f, clipSize, 400.0f);
    }

    void OnCloseScreen()
    {
        CarStatsDisplayHelper.Instance.Deinit();
    }

    /// <summary>
    /// Displays each upgrade in the performance upgrade list
    /// </summary>
    private void DisplayPerformanceUpgradeList()
    {
        int duCount = System.Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
        // The user guide can choose the opening category, but only after the tutorial; it is
        // marked loaded so it picks once. Otherwise ENGINE is selected.
        if (TutorialManager.Instance.IsTutorialCompleted() && UserGuideManager.Instance.MustLoadPerformanceUpgrade ())
        {
            _currentSelectedCategory = UserGuideManager.Instance.GetRecommendedEngineUpgrade();
            UserGuideManager.Instance.SetPerformanceUpgradeScreenLoaded();
        }
        else
        {
            _currentSelectedCategory = CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE; //Default to Engine
        }

        // Categories are created by casting 0..count-1 to the enum, so the enum must be contiguous
        // from zero.
        for (int i = 0; i < duCount; ++i)
        {
            CarDB.ENGINE_UPGRADE_CATEGORY du = (CarDB.ENGINE_UPGRADE_CATEGORY)i;
            // The list item calls back OnEngineUpgradeListClicked on this object by name when it
            // is tapped.
            ScrollListItemPerformanceUpgrade scrollItem = 
                _scrollBar.AddItemToPanel(gameObject, "OnEngineUpgradeListClicked",
                                          "ID_UI_PERF_UPGRADE_" + du.ToString(),
                                          (CarDB.ENGINE_UPGRADE_CATEGORY)du,
                                          GetSmallIconName(du), 2);
            scrollItem.ShowTextureOnClick = true;

            // A category is fully upgraded when its installed index reaches the last level: with 5
            // levels, index 4 or higher shows the icon.
            scrollItem.ToggleFullyUpgradeIcon(Profile.Instance.Recipe._engineUpgradeList[i] >= _carEngineUpgrade.TotalUpgrades((CarDB.ENGINE_UPGRADE_CATEGORY)du) - 1);

            _scrollItemList.Add(scrollItem);
            // Clicking the preselected item runs the same path a tap would, which highlights it
            // and refreshes the screen.
            if (du == _currentSelectedCategory)
            {
                scrollItem.OnScrollItemClicked();
            }
        }

		// After a race, two empty slots are added at the end of the list; SetClipping's race
		// formula accounts for them.
		if (IsFromRaceComplete) _scrollBar.PadEnd(2);
		
        // Refreshes without glow or XP animation, because the values are initial, not a result of
        // buying.
        RefreshScreen(_currentSelectedCategory, false, false);
    }

	public IEnumerator OnPartDelivered()
	{
		while (!_isAnimatingInComplete)
		{
			yield return new WaitForEndOfFrame();
		}
		// Selects the delivered part only after the intro is done, so the refresh is not undone by
		// the intro's own RefreshScreen.
		SelectPerformanceUpgradeItem(PartDelivered);
        yield return null;
	}
	
	/// <summary>
	/// Initializes the Scroll List
	/// </summary>
	/// <param name="scrollListItem">Item Prototype</param>
	private void InitializePerformanceUpgradeScrollList(GameObject scrollListItem)
	{
		// Replaces any earlier list, so calling this again never leaves two lists on screen.
		if (_scrollBar != null) Destroy(_scrollBar.gameObject);

		GameObject scrollListGO = Instantiate(Resources.Load("UI/Widgets/ScrollList/ScrollListPanel")) as GameObject;
		_scrollBar = scrollListGO.GetComponent<ScrollListPanel>();
		_scrollBar.GridItemPrefab = scrollListItem;

        _scrollBar.gameObject.transform.parent = gameObject.transform;
		_scrollBar.gameObject.transform.localScale = new Vector3(1, 1, 1);
		_scrollBar.gameObject.transform.localPosition = new Vector3(-380, -530, -10);

		// Anchors the list to the bottom-left of the object named "Camera" at a relative offset;
		// AnimateIn turns this anchor off while the list slides in.
		UIAnchor anchor = _scrollBar.gameObject.AddComponent<UIAnchor>();
		anchor.uiCamera = GameObject.Find("Camera").camera;
		anchor.side = UIAnchor.Side.BottomLeft;
		anchor.relativeOffset = new Vector2(0.099f, -0.25f);
	}

    /// <summary>
    /// Returns the scrollable item associated with given Upgrade Category
    /// </summary>
    /// <param name="engineUpgradeCategory">Upgrade Category</param>
    /// <returns>Scrollable Item</returns>
    public ScrollListItemPerformanceUpgrade GetPerformanceUpgradeListItem(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory)
    {
        // Linear search; returns null if no item for the category was created.
        foreach (ScrollListItemPerformanceUpgrade item in _scrollItemList)
        {
            if (item.EngineUpgradeCategory == engineUpgradeCategory)
                return item;
        }
        return null;
    }
	
	/// <summary>
	/// Select a Performance Upgrade Item based on Upgrade Category
	/// </summary>
	/// <param name="engineUpgradeCategory">Upgrade Category</param>
	public void SelectPerformanceUpgradeItem(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory)
	{
		// Goes through the item's own click handler, so highlight and RefreshScreen match a real
		// tap; an unknown category does nothing.
		foreach (ScrollListItemPerformanceUpgrade item in _scrollItemList)
		{
			if (item.EngineUpgradeCategory == engineUpgradeCategory)
			{
				item.OnScrollItemClicked();
				return;
			}
		}	
	}

	
	/// <summary>
	/// Refresh the UI based on the UpgradeCategory clicked
	/// </summary>
	/// <param name="engineUpgradeCategory">Upgrade Category</param>
	public void OnEngineUpgradeListClicked(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory)
	{
		// Puts the category name, in lower case, into the delivery confirmation text.
		deliveryTimeLabel.text = EB.Localizer.Format("ID_UI_PURCHASE_CONFIRM_DELIVER_TEXT", engineUpgradeCategory.ToString().ToLower());
		RefreshScreen(engineUpgradeCategory);

        // Tapping a category while the opening background still runs makes it jump to its end,
        // which also ends the wait in AnimateIn.
        if (!IsFromRaceComplete && !_animBG.GetComponent<ClosingBG>().AnimationFinished)
        {
            _animBG.GetComponent<ClosingBG>().FinishAnimations();
        }
	}

    private void UpdateLockedStatus(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory, int nextUpgradeIndex)
    {
        // Levels below Tuning.LockedUpgradeIndex are never locked. At or above it, the badge id
        // uses the one-based level: ENGINE with next index 3 checks
        // "ID_UI_REWARD_ENGINE_UPGRADE_4".
        if (nextUpgradeIndex >= Tuning.Instance.LockedUpgradeIndex)
        {
            int category = nextUpgradeIndex + 1;
            string badgeId = "ID_UI_REWARD_" + engineUpgradeCategory.ToString() + "_UPGRADE_" + category;
            if (!UnlocksManager.Instance.IsUnlocked(badgeId))
            {
                // The stamp is replayed only if the panel is hidden, scaled to zero or showing
                // another category, so reselecting the same locked category leaves it still.
                if (!_lockPanel.activeSelf || _lockPanel.transform.localScale == Vector3.zero || _currentlyLockedCategory != (int)engineUpgradeCategory)
                {
                    _currentlyLockedCategory = (int)engineUpgradeCategory;
                    NGUITools.SetActive(_lockPanel, true);
                    string locked = "ID_UI_" + engineUpgradeCategory.ToString() + "_UPGRADE_" + category + "_LOCKED";
                    EB.UIUtils.SetLabelContents(_lockPanel, locked);
                    // Dims the purchase panel while locked; the purchase handlers also return
                    // early while _lockPanel is active.
                    _purchasePanel.alpha = Tuning.Instance.LockedPriceAlpha;
                    // The coroutine was started by name, so it can be stopped by name; stopping
                    // first prevents two fades from fighting over the panel alpha.
                    StopCoroutine("DoLockedAnim");
                    StartCoroutine("DoLockedAnim", true);
                }
            }
            else
            {
                HideLockedPanel();
            }
        }
        else
        {
            HideLockedPanel();
        }
    }

    IEnumerator DoLockedAnim(bool fadeOut)
    {
        // Waits until the intro has finished before any lock fade or stamp runs.
        while (!_isAnimatingInComplete)
        {
            yield return new WaitForFixedUpdate();
        }

        if (fadeOut)
        {
            UIPanel lockpanel = _lockPanel.GetComponent<UIPanel>();
            if (lockpanel != null)
            {
                //otherwise it isnt visible to do other panel things
                lockpanel.alpha = 0.99f;
            }

            StampAnimation stampAnim = _lockPanel.GetComponent<StampAnimation>();
            if(stampAnim != null)
            {
                stampAnim.Begin(1.0f);
            }
           
        }

        // Locked fades the fade panel to 0.6 and unlocked restores 1, lerping from the current
        // alpha over _fadeTimeWhenLocked seconds. Time only advances while this is the active
        // screen and no popup is open. Lerp clamps at 1, so the loop ends exactly on the target.
        float alphaTarget = fadeOut ? 0.6f : 1f;
        UIPanel panel = _fadePanel.GetComponent<UIPanel>();
        float alphaStart = panel.alpha;
        float timeElapsed = 0f;
        while (panel.alpha != alphaTarget)
        {
            if (ScreenManager.Instance.GetActiveScreen() == this.gameObject && !ScreenManager.Instance.PopupOpen)
            {
                timeElapsed += Time.deltaTime;
                panel.alpha = Mathf.Lerp(alphaStart, alphaTarget, timeElapsed / _fadeTimeWhenLocked);
            }
            yield return new WaitForFixedUpdate();
        }
    }

    private void HideLockedPanel()
    {
        // Clears the lock: hides the stamp, restores full purchase alpha and fades the panel back
        // to 1.
        NGUITools.SetActive(_lockPanel, false);
        _purchasePanel.alpha = 1;
        StopCoroutine("DoLockedAnim");
        StartCoroutine("DoLockedAnim", false);
    }
	
	/// <summary>
	/// Changes mulitple labels and visual made based on selected Upgrade Category
	/// </summary>
	/// <param name="engineUpgradeCategory">Upgrade Category</param>
    /// <param name="bWasFromUpgrade">Was this triggered from an upgrade?</param>
	/// <returns></returns>
	public void RefreshScreen(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory,
		bool bWasFromUpgrade = false,
        bool animateXp = true)
	{
        // Releases the previous category's thumbnail before _currentSelectedCategory changes; the
        // new one is loaded at the end of this method.
        TexturePoolManager.Instance.ReleaseTexture(GetThumbnailPath(_currentSelectedCategory));
        //fix for ending the animation before we do more work to it
        _ignoreAnimCallbacks = true;
		// Ends the running XP count-ups so the labels can be rewritten; the flag keeps their
		// callbacks from spawning glows during the forced end.
		for (int idx = 0; idx < _textAnimations.Count; ++idx)
		{
			_textAnimations[idx].End();
		}
        _ignoreAnimCallbacks = false;
		_textAnimations.Clear();
        
        _currentCarClass = Profile.Instance.Recipe.CarClass;

		_currentSelectedCategory = engineUpgradeCategory;
        // Installed index for the category; the next level is one above it. With 5 levels and
        // installed 3, level index 4 is offered, shown as "5" next to a current "4".
        int currentUpgradeIndex = Profile.Instance.Recipe._engineUpgradeList[(int)engineUpgradeCategory];
		int totalUpgrades = _carEngineUpgrade.TotalUpgrades(engineUpgradeCategory);
        var nextUpgradeIndex = currentUpgradeIndex + 1;
			
        // Updates every list item, not only the selected one, because the player's balance and the
        // delivery timers change all of them.
        foreach (CarDB.ENGINE_UPGRADE_CATEGORY du in Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)))
        {
            ScrollListItemPerformanceUpgrade item = GetPerformanceUpgradeListItem(du);
            if (item != null)
            {
                item.ToggleFullyUpgradeIcon(Profile.Instance.Recipe._engineUpgradeList[(int)du] >= _carEngineUpgrade.TotalUpgrades((CarDB.ENGINE_UPGRADE_CATEGORY)du) - 1);

                var curr = Profile.Instance.Recipe._engineUpgradeList[(int)du] + 1;
                // When no next level exists, the glow and clock are off. Otherwise the clock shows
                // while a delivery is pending, and the glow only if either currency covers the
                // elite-discounted cost and nothing is being delivered.
                if (curr >= _carEngineUpgrade.TotalUpgrades((CarDB.ENGINE_UPGRADE_CATEGORY)du))
                {
                    item.ToggleCanUpgradeIconAndGlow(false);
                    item.ToggleClockIcon(false);
                }
                else
                {
                    CarEngineUpgrade.UpgradeAttributes upgrade = _carEngineUpgrade.GetUpgradeDetails((CarDB.ENGINE_UPGRADE_CATEGORY)du, curr) as CarEngineUpgrade.UpgradeAttributes;
                    float modifier = 0f;
                    if (Profile.Instance.Recipe.IsCurrentlyElite())
                    {
                        modifier = Tuning.Instance.EliteCarUpgradeDiscount;
                    }
                    var softCost = upgrade.GetSoftCurrency(Profile.Instance.Recipe.CarClass, curr, modifier);
                    var hardCost = upgrade.GetHardCurrency(Profile.Instance.Recipe.CarClass, curr, modifier);

                    int timeToDeliver = Profile.Instance.TimeToDelivery( Profile.Instance.Recipe._upgradeTimesList[(int)du] );
                    bool delivering = (timeToDeliver > 0);
                    item.ToggleClockIcon(delivering);
                    bool show = Profile.Instance.SoftCurrency >= softCost || Profile.Instance.HardCurrency >= hardCost;
                    item.ToggleCanUpgradeIconAndGlow(show && !delivering);
                    
                }
            }
        }
        
        // Maxed category: buttons are hidden and _currentUpgradeIndex stays on the last level.
        // With 5 levels and installed 4, next is 5, the next-level label shows "-" and the current
        // label shows min(6, 5) = 5.
        if (nextUpgradeIndex >= totalUpgrades)
        {
            ToggleUpgradeIsWaitingDelivery(false);
            TogglePurchaseButtons(false);
            _currentUpgradeIndex = nextUpgradeIndex - 1;
            
            _upgradeLevelLbl.text = "-";
            _upgradeLevelLblCurrent.text = Mathf.Min(nextUpgradeIndex + 1, totalUpgrades).ToString();
			_titleLbl.text = "ID_UI_PERF_UPGRADE_" + engineUpgradeCategory.ToString();
            _descriptionLbl.text = string.Empty;

            if (bWasFromUpgrade)
            {
                GlowText(_upgradeLevelLbl);
            }

            HideLockedPanel();
        }
        else
        {
            _currentUpgradeIndex = nextUpgradeIndex;
			CarEngineUpgrade.UpgradeAttributes upgrade = 
					_carEngineUpgrade.GetUpgradeDetails(engineUpgradeCategory, _currentUpgradeIndex) as CarEngineUpgrade.UpgradeAttributes;
            int cat = (int)_currentSelectedCategory;

            // A stored delivery time of 0, or an upgrade already marked delivered, means the next
            // level can be bought; otherwise the category is waiting for a delivery.
            if (Profile.Instance.Recipe._upgradeTimesList[cat] == 0 ||
                upgrade._HasBeenDelivered)
            {
                ToggleUpgradeIsWaitingDelivery(false);

                // Elite cars pass Tuning.EliteCarUpgradeDiscount to the price functions; the
                // purchase and telemetry methods compute the price the same way.
                float modifier = 0f;
                if (Profile.Instance.Recipe.IsCurrentlyElite())
                {
                    modifier = Tuning.Instance.EliteCarUpgradeDiscount;
                }

                int softCurrency = upgrade.GetSoftCurrency(Profile.Instance.Recipe.CarClass, _currentUpgradeIndex, modifier);
                int hardCurrency = upgrade.GetHardCurrency(Profile.Instance.Recipe.CarClass, _currentUpgradeIndex, modifier);

                // The sale banners receive the original, undiscounted price for their cost label.
                SetupSaleBanner(upgrade.OnSoftCurrencySale(Profile.Instance.Recipe.CarClass), upgrade.GetOrigSoftCurrency(Profile.Instance.Recipe.CarClass), _softSaleBanner);
                SetupSaleBanner(upgrade.OnHardCurrencySale(Profile.Instance.Recipe.CarClass), upgrade.GetOrigHardCurrency(Profile.Instance.Recipe.CarClass), _hardSaleBanner);

				string bonusLabel = EB.Localizer.Format("ID_UI_HUD_BONUS");
                
                _softCurrencyLbl.text = string.Format("{0:0}", softCurrency);
                _softXPRewardLbl.text = string.Empty;
                float softXP = Economy.CalculateXPForSoftSpent(softCurrency, false);
                // Premium members see the XP count up from the normal reward to the premium
                // reward, then glow at its final value; other players see the normal value as
                // plain text.
                if (PremiumAccountManager.Instance.IsMember())
                {
                    float premiumSoftXp = Economy.CalculateXPForSoftSpent(softCurrency, true);
                    EB.Action<UILabel> softCB = EB.SafeAction.Wrap<UILabel>(this, delegate(UILabel l)
                    {
                        if (_ignoreAnimCallbacks) return;
                        GlowText(l, premiumSoftXp.ToString(), true);
                    });
                    _textAnimations.Add(AnimateText.Do(_softXPRewardLbl,
                        softXP,
                        premiumSoftXp,
                        bonusLabel + " +",
                        null, AnimateText.Formatting.Int, 0.4f, 0f, softCB));
                }
                else
                {
                    _softXPRewardLbl.text = bonusLabel + " +" + softXP;
                }
                // A delivery time of zero for this class and level shows the instant text in
                // green; otherwise the formatted time shows in red. Both keep the label's current
                // alpha.
                _softDeliveryLbl.text = (Tuning.Instance.GetDeliveryTime(_currentCarClass, _currentUpgradeIndex) == 0) ?
                                            "ID_UI_PERF_UPGRADES_DELIVERY_INSTANT" :
                                        EB.Localizer.FormatTime(Tuning.Instance.GetDeliveryTime(_currentCarClass,
                                                                               _currentUpgradeIndex), true);
                _softDeliveryLbl.color = (Tuning.Instance.GetDeliveryTime(_currentCarClass, _currentUpgradeIndex) == 0) ?
                    new Color(_greenColor.r, _greenColor.g, _greenColor.b, _softDeliveryLbl.color.a) :
                    new Color(_redColor.r, _redColor.g, _redColor.b, _softDeliveryLbl.color.a);

                
                _hardCurrencyLbl.text = string.Format("{0:0}", hardCurrency);
                _hardXPRewardLbl.text = string.Empty;     
                float hardXP = Economy.CalculateXPForEngineUpgradeHardSpent(upgrade, _currentUpgradeIndex, false);
                if (PremiumAccountManager.Instance.IsMember())
                {
                    float premiumHardXp = Economy.CalculateXPForEngineUpgradeHardSpent(upgrade, _currentUpgradeIndex, true);
                    EB.Action<UILabel> hardCB = EB.SafeAction.Wrap<UILabel>(this, delegate(UILabel l)
                    {
                        if (_ignoreAnimCallbacks) return;
                        GlowText(l, premiumHardXp.ToString(), true);
                    });
					var hardAnim = AnimateText.Do(_hardXPRewardLbl, hardXP, premiumHardXp, bonusLabel + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, hardCB);
                    _textAnimations.Add(hardAnim);
                }
                else
                {
                    _hardXPRewardLbl.text = bonusLabel + " +" + hardXP;
                }
                // Hard currency delivers at once, so its label is always the instant text in
                // green.
                _hardDeliveryLbl.text = "ID_UI_PERF_UPGRADES_DELIVERY_INSTANT";
                _hardDeliveryLbl.color = new Color(_greenColor.r, _greenColor.g, _greenColor.b, _softDeliveryLbl.color.a);

                // A negative price hides its button, which is how a level is kept from being
                // bought with one of the currencies.
                NGUITools.SetActive(_softCurrencyButton, softCurrency >= 0);
                NGUITools.SetActive(_hardCurrencyButton, hardCurrency >= 0);

                _descriptionLbl.text = EB.Localizer.GetString(upgrade._description);
                _titleLbl.text = "ID_UI_PERF_UPGRADE_" + engineUpgradeCategory.ToString();
                TogglePurchaseButtons(true);

                _upgradeLevelLbl.text = (_currentUpgradeIndex + 1).ToString();
                _upgradeLevelLblCurrent.text = _currentUpgradeIndex.ToString();

                if (bWasFromUpgrade)
                {
                    GlowText(_upgradeLevelLbl);
                }
            }
            else if (!upgrade._HasBeenDelivered)
            {
                ToggleUpgradeIsWaitingDelivery(true);

                _descriptionLbl.text = EB.Localizer.GetString(upgrade._description);
                _titleLbl.text = "ID_UI_PERF_UPGRADE_" + engineUpgradeCategory.ToString();
                _upgradeLevelLbl.text = (_currentUpgradeIndex + 1).ToString();
                _upgradeLevelLblCurrent.text = _currentUpgradeIndex.ToString();

                if (bWasFromUpgrade)
                {
                    GlowText(_upgradeLevelLbl);
                }

                int remainingtime = Profile.Instance.TimeToDelivery(Profile.Instance.Recipe._upgradeTimesList[cat]);
                int deliveryCost = Tuning.Instance.GetDeliveryCost(Profile.Instance.Recipe.CarClass, remainingtime);
                EB.UIUtils.SetLabelContents(_deliveryTime, "Amount", deliveryCost);
                _deliverNowXPRewardLbl.text = "ID_UI_HUD_BONUS";
                _deliverNowXPRewardLbl.text += " +" + Economy.CalculateXPForHardSpent(deliveryCost, false);
            }
            // Locking is decided after the branch above, so the lock panel and dimming are applied
            // on top of either the purchase or the waiting layout.
            UpdateLockedStatus(engineUpgradeCategory, nextUpgradeIndex);
        }
        // Runs for every category, maxed ones too, so the PI panel switches to current-only when
        // no next level exists.
        UpdatePI();

        TexturePoolManager.Instance.LoadTexture(GetThumbnailPath(engineUpgradeCategory), this, OnThumbnailLoaded);
	}

	private void SetupSaleBanner(bool onSale, int cost, GameObject saleBannerGameObj)
	{
		var costString = string.Format("{0:0}", cost);

		var costLabelObj = EB.Util.GetObjectExactMatch(saleBannerGameObj, "LabelCostSale");
		var vipSpriteObj = EB.Util.GetObjectExactMatch(saleBannerGameObj, "VipIcon");
		var saleLabelObj = EB.Util.GetObjectExactMatch(saleBannerGameObj, "LabelSale");
		// Non-members see the banner only on sale. Members on sale see the sale label. Members not
		// on sale see the VIP icon instead, but only if the premium discount changes the rounded
		// price: 100 with a 0.2 discount gives 80, so it shows; 1 rounds back to 1, so it stays
		// hidden.
		var clubBanner = false;
		var saleBanner = true;
		bool showBanner = false;

		if (costLabelObj != null)
		{
			EB.UIUtils.SetLabelContents(costLabelObj, costString);
		}
		
		if (PremiumAccountManager.Instance.IsMember())
		{
			if (onSale)
			{
				showBanner = true;
			}
			else
			{
				clubBanner = true;
				saleBanner = false;
				var vipCost = Mathf.RoundToInt((float)cost * (1.0f - Tuning.Instance.PremiumAccountDiscount));
				if (vipCost != cost)
				{
					showBanner = true;
				}
			}
		}
		else if (onSale)
		{
			showBanner = true;
		}

        // Elite cars replace the sale label text with the elite inventory text.
        if (Profile.Instance.Recipe.IsCurrentlyElite())
        {
            saleLabelObj.GetComponent<UILabel>().text = "ID_INVENTORY_ELITE";
        }

		if (saleLabelObj != null)
		{
			NGUITools.SetActive(saleLabelObj, saleBanner);
		}
		 
		if (saleBannerGameObj != null)
		{
			NGUITools.SetActive(saleBannerGameObj, showBanner);
		}

		if (vipSpriteObj != null)
		{
			vipSpriteObj.SetActive(clubBanner);
		}
	}
	
	/// <summary>
	/// Updates the delivery time cost
	/// </summary>
	/// <param name="remainingTime">Remaining Time</param>
	private void UpdateDeliverNowCost(int remainingTime)
	{
		int deliveryCost = Tuning.Instance.GetDeliveryCost(Profile.Instance.Recipe.CarClass, remainingTime);
		EB.UIUtils.SetLabelContents(_deliveryTime, "Amount", deliveryCost);
	}

    IEnumerator CheckUpgrades()
    {
        // Runs only when the garage screen is not open. Each second while IsFromRaceComplete
        // holds, upgrades are saved whenever no popup is active; once the flag is cleared the loop
        // ends.
        if (!ScreenManager.Instance.IsScreenOpen("GarageUI"))
        {
            while (true)
            {
                bool noPopupOpen = ScreenManager.Instance.GetActivePopup() == null;
                if (noPopupOpen)
                {
                    Profile.Instance.Recipe.savingUpgrades(EB.SafeAction.Wrap<bool>(this, delegate(bool success)
                    {
                    }));
                }

                if (IsFromRaceComplete)
                {
                    yield return new WaitForSeconds(1);
                }
                else
                {
                    yield break;
                }
            }
        }
    }

    void GlowText(UILabel label, string labelText = null, bool scaleGlow = false)
    {
        if(label == null)
        {
            return;
        }
        //create a clone of the label, add some tweening, and blast it off to the screen
        var src = label.gameObject;
        // The clone sits at the label's place with the same transform, so it starts exactly over
        // the original.
        var glow = Instantiate(src) as GameObject;
        glow.name = src.name + "GlowClone";
        glow.transform.parent = src.transform.parent;
        glow.transform.localPosition = src.transform.localPosition;
        glow.transform.localScale = src.transform.localScale;
        glow.transform.localRotation = src.transform.localRotation;
        if (labelText != null)
        {
            glow.GetComponent<UILabel>().text = labelText;
        }
        //get rid of the existing tweens
        UITweener[] tweens = glow.GetComponents<UITweener>();
        // Tweens copied from the source are removed, so only the fade and optional scale added
        // below drive the clone.
        foreach(var tween in tweens)
        {
            Destroy(tween);
        }
        //set up two new tweens for scaling and fading
        if(scaleGlow)
        {
            // Optional scale from 1× to 2.5× over the same 0.4 s as the fade.
            TweenScale scaleGlowTween = glow.AddComponent<TweenScale>();
            scaleGlowTween.from = glow.transform.localScale * 1.0f;
            scaleGlowTween.to = glow.transform.localScale * 2.5f;
            scaleGlowTween.duration = 0.4f;
            scaleGlowTween.enabled = true;
        }

        TweenAlpha fadeTween = glow.AddComponent<TweenAlpha>();
        fadeTween.from = 1f;
        fadeTween.to = 0f;
        fadeTween.duration = 0.4f;
        fadeTween.enabled = true;

        //when we're done delete the object and all its children
        fadeTween.onFinished = delegate(UITweener tween)
        {
            // The clone destroys itself when the fade ends, so repeated glows do not pile up
            // objects.
            Destroy(tween.gameObject);
        };
    }

    public void OnThumbnailLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _thumbnail.mainTexture = texture;
        }
    }

    void OnDestroy()
    {
        // Resets the static flag so the next time the screen opens it behaves as a normal open
        // unless the caller sets it again.
        IsFromRaceComplete = false;
        TexturePoolManager.Instance.ReleaseTexture("ui_gacha/Gacha_Icons_Perf");
        TexturePoolManager.Instance.ReleaseTexture(GetThumbnailPath(_currentSelectedCategory));
    }

    string GetThumbnailPath(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory)
    {
        // Paths are one-based and two-digit padded below 10: category 0 gives "part_thumbnail_01"
        // and category 9 gives "part_thumbnail_10".
        var catInt = (int)engineUpgradeCategory;
        catInt++;
        string path = "ui_performanceupgrade/part_thumbnail_";
        if (catInt < 10)
        {
            path += "0";
        }
        path += catInt.ToString();
        return path;
    }

	/// <summary>
	/// Toggles the visibility on the purchase buttons
	/// </summary>
	/// <param name="visible">Boolean</param>
	private void TogglePurchaseButtons(bool visible)
	{
		// When the selected category is maxed and prestige is possible, the prestige button
		// replaces all purchase buttons; the Next button only appears after a race.
		var showPrestige = CanShowPrestigeButton();

		NGUITools.SetActive(_prestigeButton, showPrestige);
		NGUITools.SetActive(_softCurrencyButton, !showPrestige);
		NGUITools.SetActive(_hardCurrencyButton, !showPrestige);
		NGUITools.SetActive(_freeButton, !showPrestige);
        NGUITools.SetActive(_gachaButton, !showPrestige);
		NGUITools.SetActive(_nextButton, IsFromRaceComplete);
		if (showPrestige)
		{
			return;
		}

		if (visible)
		{
			// Parses the soft price label, so it must already hold an integer; RefreshScreen
			// writes it with "{0:0}".
			int price = System.Convert.ToInt32(_softCurrencyLbl.text);
			if (price >= 0)
			{
                NGUITools.SetActive(_softCurrencyLbl.transform.parent.transform.parent.gameObject, true);
			}

			// The choice is exclusive. After the tutorial, tokens in stock and an upgradable
			// category show only the gacha button. During the tutorial, only the free button
			// shows, and only until the car has an upgrade or the free one was taken. Otherwise
			// soft and hard buttons show.
			if (TutorialManager.Instance.IsTutorialCompleted() &&
                Setup.Instance.InventoryListener.NumFreePerformanceUpgrades > 0 && canUpgradeSelectedCategory)
			{
				NGUITools.SetActive(_gachaButton, true);
                EB.UIUtils.SetLabelContents(_gachaButton, "gacha_label", EB.Localizer.Format("ID_UI_PERF_GACHA_COUNT", Setup.Instance.InventoryListener.NumFreePerformanceUpgrades));
				NGUITools.SetActive(_freeButton, false);

                NGUITools.SetActive(_hardCurrencyButton, false);
				NGUITools.SetActive(_softCurrencyButton, false);
            }
			else if (!TutorialManager.Instance.IsTutorialCompleted())
			{
                // Any installed index of 0 or more counts as having upgraded the car.
                bool showFreeRepair = !HasUpgradedCar() && !_tutorialFreeUpgradePurchased;

				NGUITools.SetActive(_freeButton, showFreeRepair);
                NGUITools.SetActive(_gachaButton, false);

                NGUITools.SetActive(_hardCurrencyButton, false);
				NGUITools.SetActive(_softCurrencyButton, false);
			}
			else
			{
				NGUITools.SetActive(_freeButton, false);
                NGUITools.SetActive(_gachaButton, false);

                NGUITools.SetActive(_hardCurrencyButton, true);
                NGUITools.SetActive(_softCurrencyButton, true);
			}
		}
		else
		{
            // Hiding also turns off the delivery-time panel and the soft price group, found via
            // its label's grandparent.
            EB.Util.GetObjectExactMatch(this.gameObject, "DeliveryTime").SetActive(false);
            NGUITools.SetActive(_softCurrencyLbl.transform.parent.transform.parent.gameObject, false);
		}
	}

    string GetSmallIconName ( CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory )
    {
        return engineUpgradeCategory.ToString().ToLower() + "_small";
    }

    string GetBigIconName ( CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory )
    {
        return engineUpgradeCategory.ToString().ToLower() + "_small";
    }

    bool HasUpgradedCar ()
    {
        // Returns true as soon as any category has an installed index of 0 or more.
        var eu = Profile.Instance.Recipe._engineUpgradeList;
        foreach(var v in eu)
        {
            if (v >= 0)
            {
                return true;
            }
        }
        return false;
    }
	#region Button Events

    private void OnBackClicked ()
    {
		// Back works only once LastCompletedTutorialId is at least 14 and not after a race.
		if(Profile.Instance.LastCompletedTutorialId >= 14 && !IsFromRaceComplete)
		{
			// Stop all delivery callback events
			StopAllCoroutines();
			ScreenManager.Instance.CloseScreen();
            UICameraController.Instance.SendMessage("BackSelected");
            EB.Sequence.Component.Activate(gameObject, "OnUpgradeBackClicked", typeof(SequenceEvent_GameEvent));
        }
    }

	private void OnPurchaseWithToken()
	{
        // Every purchase entry point ignores taps while the lock panel is shown.
        if (this._lockPanel.activeSelf)
            return;

        // The fade panel is hidden while the confirmation popup is up and restored whatever button
        // closes it; only OK buys.
        NGUITools.SetActive(_fadePanel, false);
		ScreenManager.Instance.ShowConfirmationPerformance(_currentSelectedCategory, "ID_UI_UPGRADE_CONFIRM_TITLE", "ID_UI_UPGRADE_CONFIRM_DESC", true, EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, delegate(PopupScript.CALLBACK_BUTTON callbackButton)
		{
            NGUITools.SetActive(_fadePanel, true);
            if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
                DoPurchaseWithToken();
        }));
	}

	private void OnPurchaseWithSoftCurrency()
	{
        if (this._lockPanel.activeSelf)
            return;

        NGUITools.SetActive(_fadePanel, false);

		ScreenManager.Instance.ShowConfirmationPerformance(_currentSelectedCategory, "ID_UI_UPGRADE_CONFIRM_TITLE", "ID_UI_UPGRADE_CONFIRM_DESC",
		true, EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, delegate(PopupScript.CALLBACK_BUTTON callbackButton)
		{
            NGUITools.SetActive(_fadePanel, true);
            if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
				DoPurchaseWithSoftCurrency();
		}));
	}

	private void OnPrestige()
	{

        // prestigeMD is the car entry for the next class, taken from prestigeUpgradeList at class
        // + 1; it supplies the prices and class used below.
        CarDB.CarMetaData md = CarDB.GetCarMetaData( Profile.Instance.Recipe.hash );
        CarDB.CarMetaData prestigeMD = CarDB.GetCarMetaData(
                                            md.prestigeUpgradeList[(int)Profile.Instance.Recipe.CarClass + 1]);

        var showPopUp = CanPrestige(md);
        var isElite = Profile.Instance.Recipe.IsCurrentlyElite();

		PrestigeUI prestigeUI = ScreenManager.Instance.OpenPopup("PrestigeUI", true).GetComponent<PrestigeUI>();
        if (prestigeUI != null)
        {
			string subDescription = string.Empty;
			// When prestige is not allowed, the first unmet requirement picks the text: not fully
			// upgraded, then used car, then next class locked. The last fallback is the license
			// text, which covers an elite car whose license is incomplete.
			if (showPopUp)
			{
				subDescription = string.Empty;
			} else if(!FullyUpgraded()) {
				subDescription = "ID_UI_PRESTIGE_NO_UPGRADE_DESCRIPTION";
			} else if (md.isUsed && !Tuning.Instance.EnableUsedCarPrestige){
				subDescription = "ID_UI_PRESTIGE_NO_UPGRADE_USED";
				prestigeUI.SetDescriptionLockedColor();
			} else if (!MapManager.Instance.IsUnlocked((CarClass.CAR_CLASS)((int)Profile.Instance.Recipe.CarClass + 1))) {
				subDescription = EB.Localizer.Format("ID_UI_PRESTIGE_NO_UPGRADE_UNLOCK", md.friendlyName, (int)Profile.Instance.Recipe.CarClass + 2);
				prestigeUI.SetDescriptionLockedColor();
			} else {
				subDescription = EB.Localizer.Format("ID_UI_PRESTIGE_NO_UPGRADE_LICENSE", md.friendlyName);
			}

            // A sale price above zero wins over the normal price.
            var prestigeHardCost = prestigeMD.hardCostSale > 0 ? prestigeMD.hardCostSale : prestigeMD.hardCost;
            var prestigeSoftCost = prestigeMD.softCostSale > 0 ? prestigeMD.softCostSale : prestigeMD.softCost;

			string desc7 = EB.Localizer.Format("ID_UI_PRESTIGE_SUBTITLE", (int)Profile.Instance.Recipe.CarClass + 2 );
            // Eligible non-elite cars get buy buttons with prices. Eligible elite cars get a
            // single OK labelled promote. Ineligible cars get a plain OK.
            PopupScript.POPUP_TYPE popUpType = showPopUp && isElite == false ? 
                        PopupScript.POPUP_TYPE.OK_CANCEL : PopupScript.POPUP_TYPE.OK;
			string btnLabelBuy = (showPopUp) ? ((isElite) ? "ID_UI_PRESTIGE_PROMOTE" : string.Format("{0:0}", prestigeHardCost))
												: "ID_UI_COMMON_OK";
            int softXPReward = (showPopUp && isElite == false) ? Tuning.Instance.SoftCurPrestigeXpRewardPerCarClass[prestigeMD.carClass] : 0;
            int hardXPReward = (showPopUp && isElite == false) ? Tuning.Instance.HardCurPrestigeXpRewardPerCarClass[prestigeMD.carClass] : 0;
            string btnLabelSoft = string.Format("{0:0}", prestigeSoftCost);
            prestigeUI.FromClass = (int)Profile.Instance.Recipe.CarClass + 1;
            prestigeUI.SetXPReward(softXPReward, hardXPReward);
			prestigeUI.SetupLevelLabels();
			prestigeUI.SetupCategoryCheckboxes((showPopUp == false || isElite == true), Profile.Instance.Recipe, _carEngineUpgrade);

			if (isElite)
			{
				prestigeUI.SetupEliteLicense(Profile.Instance.Recipe.CurrentEliteLicense, (int)Profile.Instance.Recipe.CarClass + 1);
				prestigeUI.OverrideMainTexture();
			}

			if (showPopUp && isElite == false)
			{
				prestigeUI.SetupSalePrices(prestigeMD);
			}
			else
			{
				prestigeUI.ToggleSaleBanners(false);
			}

            prestigeUI.SetParameters("ID_UI_PRESTIGE_YOUR_CAR",
                                     desc7,
				subDescription,
				"ui_performanceupgrade/prestige_upgrade",
                                     0, false,
                                     popUpType,
				btnLabelBuy, btnLabelSoft,
				"ID_UI_COMMON_CANCEL", delegate(PopupScript.CALLBACK_BUTTON pressedButton)
                                    {
                                        // Both currency buttons, or OK on an eligible elite car,
                                        // open a second confirmation; nothing is spent until it
                                        // returns OK.
                                        if (pressedButton == PopupScript.CALLBACK_BUTTON.HARD_PURCHASE ||
                                            pressedButton == PopupScript.CALLBACK_BUTTON.SOFT_PURCHASE ||
                                            (pressedButton == PopupScript.CALLBACK_BUTTON.OK && isElite && showPopUp ))
                                        {
                                            GameObject confirmationUI = ScreenManager.Instance.OpenPopup("ConfirmationUI", true);

                                            if (confirmationUI != null)
                                            {
                                                ConfirmationUI confirmationUIScript = confirmationUI.GetComponent<ConfirmationUI>();
                                                if (confirmationUIScript != null)
                                                {

                                                    confirmationUIScript.SetParameters("ID_UI_PRESTIGE_YOUR_CAR",
                                                                                        EB.Localizer.Format("ID_UI_PRESTIGE_CONFIRMATION", md.friendlyName),
                                                                                        PopupScript.POPUP_TYPE.OK_CANCEL,
                                                                                        delegate(PopupScript.CALLBACK_BUTTON confirmedPressedButton)
                                                    {
                                                        if (confirmedPressedButton == PopupScript.CALLBACK_BUTTON.OK)
                                                        {
                                                            //all upgrades are removed, wiped, car becomes new, we have to take money

                                                            if (pressedButton == PopupScript.CALLBACK_BUTTON.HARD_PURCHASE ||
                                                                pressedButton == PopupScript.CALLBACK_BUTTON.SOFT_PURCHASE)
                                                            {
                                                                bool bEnoughMoney = false;
                                                                Profile.CURRENCY_TYPE payment = Profile.CURRENCY_TYPE.HARD;
                                                                int currencyCost;
                                                                int xpReward;
                                                                if (pressedButton == PopupScript.CALLBACK_BUTTON.HARD_PURCHASE)
                                                                {
                                                                    bEnoughMoney = Profile.Instance.HardCurrency >= prestigeHardCost;
                                                                    payment = Profile.CURRENCY_TYPE.HARD;
                                                                    currencyCost = prestigeHardCost;
                                                                    xpReward = Tuning.Instance.HardCurPrestigeXpRewardPerCarClass[prestigeMD.carClass];
                                                                }
                                                                else
                                                                {

                                                                    bEnoughMoney = Profile.Instance.SoftCurrency >= prestigeSoftCost;
                                                                    payment = Profile.CURRENCY_TYPE.SOFT;
                                                                    currencyCost = prestigeSoftCost;
                                                                    xpReward = Tuning.Instance.SoftCurPrestigeXpRewardPerCarClass[prestigeMD.carClass];
                                                                }

                                                                if (bEnoughMoney)
                                                                {
                                                                    ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true); // hide is in prestigecar callback

                                                                    CarManager.CarRecord car = CarManager.Instance.GetCar(Profile.Instance.ActiveCarId, Profile.Instance.ActiveRecipeHash);
                                                                    // The tuning file is picked from the current car's
                                                                    // list at the target class index.
                                                                    string upgradeFile = md.prestigeUpgradeList[(int)prestigeMD.carClass];
                                                                    CarManager.Instance.PrestigeCar(car, upgradeFile, prestigeMD.carClass, payment, currencyCost, xpReward, EB.SafeAction.Wrap<bool>(this, delegate(bool result)
                                                                    {
                                                                        // The prestige result turns off the overlay and
                                                                        // re-enables the screen queue.
                                                                        TransactionInProgress = false;
                                                                        ScreenManager.Instance.EnableQueue = true;
                                                                        if (result)
                                                                        {
                                                                            _audioEmitter.Play(payment == Profile.CURRENCY_TYPE.HARD ? _purchaseHard : _purchaseSoft);
                                                                            //lets get new upgrade data
                                                                            GameObject locator = GameObject.Find("LOCATOR_PLAYER");
                                                                            _carEngineUpgrade = locator.GetComponentInChildren<CarEngineUpgrade>();
                                                                            if (_carEngineUpgrade)
                                                                            {
                                                                                CarDB.CarMetaData cmd = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash);
                                                                                int carClass = (int)Profile.Instance.Recipe.CarClass;
                                                                                string tuningFile = (carClass > 0 && carClass < cmd.prestigeUpgradeList.Count)
                                                                                                           ? cmd.prestigeUpgradeList[carClass] : string.Empty;
                                                                                _carEngineUpgrade.LoadTuningData(tuningFile);
                                                                                RefreshScreen(_currentSelectedCategory, true, false);
                                                                            }
                                                                        }

                                                                        ScreenManager.Instance.HideBlockingOperationUI();
                                                                    }));
                                                                }
                                                                else
                                                                {
                                                                    ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
                                                                }
                                                            }
                                                            else if(isElite == true)
                                                            {
                                                                EB.Debug.LogWarning("isElite!!!");
                                                                ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
                                                                // Elite promotion consumes the recipe's required
                                                                // number of elite licenses, then runs
                                                                // PurchasePrestigeUpgrade with the soft price and XP
                                                                // values worked out above.
                                                                if (EB.Sparx.Hub.Instance.InventoryManager.GetCount(InventoryListener.EliteCarLicenseName) >= Profile.Instance.Recipe.RequiredEliteLicenses)
                                                                {
                                                                    EB.Sparx.Hub.Instance.InventoryManager.UseItem(InventoryListener.EliteCarLicenseName, (int)Profile.Instance.Recipe.RequiredEliteLicenses);
                                                                    _audioEmitter.Play(_purchaseSoft);
                                                                    this.PurchasePrestigeUpgrade(prestigeSoftCost, 0, softXPReward);
                                                                }
                                                                else
                                                                {
                                                                    ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
                                                                }
                                                                ScreenManager.Instance.HideBlockingOperationUI();
                                                            }
                                                        }
                                                    });

                                                }
                                            }
                                        }
                                        else if (pressedButton == PopupScript.CALLBACK_BUTTON.CLOSE)
                                        {
                                            // Closing the popup closes the
                                            // ConfirmationWithTexutreUI popup by name.
                                            ScreenManager.Instance.ClosePopup("ConfirmationWithTexutreUI");
                                        }
                                    });
            
            // Currency buttons whose price is -1 are hidden for eligible non-elite cars; eligible
            // elite cars swap the currency icon on OK for the prestige icon.
            if (showPopUp && isElite == false)
            {
                prestigeUI.ToggleButton(PopupScript.CALLBACK_BUTTON.SOFT_PURCHASE, prestigeMD.softCost != -1);
                prestigeUI.ToggleButton(PopupScript.CALLBACK_BUTTON.HARD_PURCHASE, prestigeMD.hardCost != -1);
            }
            else if (showPopUp && isElite == true)
            {
                prestigeUI.ToggleCurrencyIcon(PopupScript.CALLBACK_BUTTON.OK, false);
                prestigeUI.TogglePrestigeIcon(PopupScript.CALLBACK_BUTTON.OK, true);
                
            }
            else
            {
                prestigeUI.ToggleButton(PopupScript.CALLBACK_BUTTON.HARD_PURCHASE, true);
                prestigeUI.ToggleCurrencyIcon(PopupScript.CALLBACK_BUTTON.OK, false);
            }
            
			prestigeUI.SetupDescriptions(showPopUp && !isElite,
											md.friendlyName,
											EB.Localizer.Format("ID_UI_PRESTIGE_DESCRIPTION_A", (int)Profile.Instance.Recipe.CarClass + 2),
											EB.Localizer.Format("ID_UI_PRESTIGE_DESCRIPTION_B", (int)Profile.Instance.Recipe.CarClass + 2),
											EB.Localizer.Format("ID_UI_PRESTIGE_DESCRIPTION_C", (int)Profile.Instance.Recipe.CarClass + 1),
											EB.Localizer.Format("ID_UI_PRESTIGE_DESCRIPTION_D", (int)Profile.Instance.Recipe.CarClass + 1),
											"ID_UI_PRESTIGE_DESCRIPTION_E");
		}
	}

    void PurchasePrestigeUpgrade(int softPaid, int hardPaid, int xp)
    {
        NGUITools.SetActive(_prestigeButton, false);
		// Installed upgrades are reset before the new class tuning is loaded for class + 1.
		Profile.Instance.Recipe.ResetAllEngineUpgrades();

        CarDB.CarMetaData md = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash );
        int newCarClass = (int)Profile.Instance.Recipe.CarClass + 1;
        
        _carEngineUpgrade.PrestigeUpgradeCar(md.prestigeUpgradeList[newCarClass],
		    (CarClass.CAR_CLASS)newCarClass, EB.SafeAction.Wrap<bool>(this, delegate(bool success){
				// In the callback, the PI cache is cleared, the tournament car progress is zeroed
				// during an active test-track event, and a prestige telemetry event is sent.
				ResetUpgradedPIs();
                // Update the Tournament Car Record for current car
                if (TournamentManager.Instance.Latest != null && TournamentManager.Instance.Latest.IsActive() && TournamentManager.Instance.Latest.isTestTrackEvent)
                {
                    TournamentCarUseTracker.Instance.SetCarProgress(Profile.Instance.ActiveCarId, 0);
                }
                Hashtable custom = new Hashtable();
                custom["car"] = Profile.Instance.Recipe.Name.Replace("car_attribute_", string.Empty);
                custom["class"] = newCarClass;
                custom["soft"] = softPaid;
                custom["hard"] = hardPaid;
                custom["isElite"] = (Profile.Instance.Recipe.IsCurrentlyElite());
                custom["xp"] = xp;
				custom["totalXp"] = Profile.Instance.XP;
				custom["totalCoins"] = Profile.Instance.SoftCurrency;
				Telemetry.Event("custom/prestige_purchased",1,custom);
			}));
    }

	private void DoPurchaseWithSoftCurrency()
	{
        // The overlay stays up until the debit callback, or the delivery popup's callback, turns
        // it off.
        TransactionInProgress  = true;   
		
		CarEngineUpgrade.UpgradeAttributes upgradeAttributes = _carEngineUpgrade.GetUpgradeDetails(_currentSelectedCategory, _currentUpgradeIndex) as CarEngineUpgrade.UpgradeAttributes;

        float modifier = 0f;
        if (Profile.Instance.Recipe.IsCurrentlyElite())
        {
            modifier = Tuning.Instance.EliteCarUpgradeDiscount;
        }
        int softCurrency = upgradeAttributes.GetSoftCurrency(Profile.Instance.Recipe.CarClass, _currentUpgradeIndex, modifier);
        // The XP sent with the debit uses the premium flag set to true.
        int softCurrencyXP = Economy.CalculateXPForSoftSpent(softCurrency, true);
		StartCoroutine(Profile.Instance.DebitSoftCurrency(softCurrency, upgradeAttributes._description, softCurrencyXP, EB.SafeAction.Wrap<bool>(this, delegate(bool result)
		{
            if(result )
            {
                _audioEmitter.Play(_purchaseSoft);
                // Only levels at or above Tuning.UpgradeDeliveryStartIndex get a delivery time
                // from tuning; lower levels keep their current value, which decides below between
                // delivery and an instant upgrade.
                if (_currentUpgradeIndex >= Tuning.Instance.UpgradeDeliveryStartIndex)
				{
					upgradeAttributes._deliveryTime = Tuning.Instance.GetDeliveryTime(_currentCarClass, _currentUpgradeIndex);
				}

				if (upgradeAttributes._deliveryTime > 0)
				{
					ScreenManager.Instance.OpenPopup("DeliveryTimeUI", true);
                    // An existing start time is kept, so reopening the delivery flow does not
                    // restart the clock.
                    if (upgradeAttributes.StartDeliveryTime == 0)
                    {
                        upgradeAttributes.StartDeliveryTime = EB.Time.Now;
                    }
					GameObject notification = EB.Util.GetObjectExactMatch(this.transform.parent.gameObject, "DeliveryTimeUI");
					DeliveryTimeUI deliveryTimeUI = EB.Util.FindComponent<DeliveryTimeUI>(notification);
					deliveryTimeUI.upgradeAttributes = upgradeAttributes;
                    deliveryTimeUI._itemIndex = _currentUpgradeIndex;
					deliveryTimeUI._SelectedCategory = _currentSelectedCategory;
					// The delivery popup reports back. While it is still waiting, the refresh has
					// no glow; once waiting ends, the refresh glows as a finished upgrade.
					deliveryTimeUI.isWaitingCallback = EB.SafeAction.Wrap<bool>(this, delegate(bool waiting)
					{
						RefreshScreen(_currentSelectedCategory, !waiting);
						TransactionInProgress  = false;
					});
				}
				else
				{
					UpgradeCar(_currentSelectedCategory, EB.SafeAction.Wrap<bool>(this, delegate(bool waiting)
					{
						RefreshScreen(_currentSelectedCategory, true);
						TransactionInProgress  = false;
					}));
				}
				
				// Telemetry reads _currentUpgradeIndex when called and recomputes the price from
				// it, so it reports whatever index is current at that moment.
				PurchaseTelemetry(upgradeAttributes,
					softPaid:true);
			}
			else
			{
				ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
				TransactionInProgress  = false;
			}
		})));
	}

    /// <summary>
    /// Instantly upgrades to the next level provided that there is a gacha token available
    /// </summary>
	private void DoPurchaseWithToken()
	{
        TransactionInProgress  = true;
		var upgradeAttributes = _carEngineUpgrade.GetUpgradeDetails(_currentSelectedCategory, _currentUpgradeIndex) as CarEngineUpgrade.UpgradeAttributes;
        // Consumes one inventory item named "pu" before upgrading; the purchase sound plays before
        // the upgrade result is known.
        EB.Sparx.Hub.Instance.InventoryManager.UseItem("pu", 1);
		UserGuideManager.Instance.ResetDisplayedGuideList();

        _audioEmitter.Play(_purchaseHard);

		UpgradeCar(_currentSelectedCategory, EB.SafeAction.Wrap<bool>(this, delegate(bool success)
		{
            TransactionInProgress  = false;
			
			PurchaseTelemetry(upgradeAttributes,
					gachaTokenPaid:true);
		}));
	}

	void PurchaseTelemetry(CarEngineUpgrade.UpgradeAttributes upgradeData, bool softPaid = false, bool hardPaid = false, bool gachaTokenPaid = false)
	{
        // The same elite discount is used as for purchases, so the logged price matches the one
        // charged.
        float eliteCost = 0f;
        if (Profile.Instance.Recipe.IsCurrentlyElite())
        {
            eliteCost = Tuning.Instance.EliteCarUpgradeDiscount;
        }

        Hashtable data = new Hashtable();
		data["car"] = Profile.Instance.Recipe.Name.Replace("car_attribute_", string.Empty);
		data["class"] = Profile.Instance.Recipe.CarClass;
		data["type"] = _currentSelectedCategory;
		data["index"] = _currentUpgradeIndex;
		data["soft"] = softPaid ?
                Mathf.RoundToInt((float)upgradeData.GetSoftCurrency(Profile.Instance.Recipe.CarClass, _currentUpgradeIndex, eliteCost)) : 0;
		data["hard"] = hardPaid ?
                Mathf.RoundToInt((float)upgradeData.GetHardCurrency(Profile.Instance.Recipe.CarClass, _currentUpgradeIndex, eliteCost)) : 0;
		data["gacha"] = gachaTokenPaid ? 1 : 0;
		// Delivery time is logged only for soft purchases, the only path that sets it.
		data["delivery"] = softPaid ? upgradeData._deliveryTime : 0;
        data["eliteCostMultiplier"] = eliteCost;
        data["elite_status"] = Profile.Instance.Recipe.GetEliteStatusString();

        int xp = 0;
        if (softPaid)
        {
            xp += Economy.CalculateXPForSoftSpent(upgradeData.GetSoftCurrency(Profile.Instance.Recipe.CarClass, _currentUpgradeIndex, eliteCost), true);
        }
        if (hardPaid)
        {
            xp += Economy.CalculateXPForEngineUpgradeHardSpent(upgradeData, _currentUpgradeIndex, true);
        }

        data["xp"] = xp;
        data["totalXp"] = Profile.Instance.XP;
		data["totalCoins"] = Profile.Instance.SoftCurrency;
        
        Telemetry.Event("custom/pu_purchased",1,data);
	}
	
	private void OnPurchaseWithHardCurrency()
	{
        if (this._lockPanel.activeSelf)
            return;

        NGUITools.SetActive(_fadePanel, false);
		ScreenManager.Instance.ShowConfirmationPerformance(_currentSelectedCategory, "ID_UI_UPGRADE_CONFIRM_TITLE", "ID_UI_UPGRADE_CONFIRM_DESC",
		true, EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, delegate(PopupScript.CALLBACK_BUTTON callbackButton)
		{
            NGUITools.SetActive(_fadePanel, true);
            if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
				DoPurchaseWithHardCurrency();
        }));
	}

	private void DoPurchaseWithHardCurrency()
	{
		// The screen queue is paused for the whole transaction, and every exit path below turns it
		// back on.
		ScreenManager.Instance.EnableQueue = false;
        TransactionInProgress  = true;
        
		CarEngineUpgrade.UpgradeAttributes upgradeAttributes = _carEngineUpgrade.GetUpgradeDetails(_currentSelectedCategory, _currentUpgradeIndex) as CarEngineUpgrade.UpgradeAttributes;
        float modifier = 0f;
        if (Profile.Instance.Recipe.IsCurrentlyElite())
        {
            modifier = Tuning.Instance.EliteCarUpgradeDiscount;
        }
        int hardCurrency = upgradeAttributes.GetHardCurrency(Profile.Instance.Recipe.CarClass, _currentUpgradeIndex, modifier);
		int hardCurrencyXP = Economy.CalculateXPForEngineUpgradeHardSpent(upgradeAttributes, _currentUpgradeIndex, true);
        CarManager.CarRecord car = CarManager.Instance.GetCar(Profile.Instance.ActiveCarId, Profile.Instance.ActiveRecipeHash);
        // Maxed levels are checked again, because the state can change between confirm and buy;
        // that path shows a generic error and unwinds.
        int currentUpgradeIndex = Profile.Instance.Recipe._engineUpgradeList[(int)_currentSelectedCategory];
        int totalUpgrades = _carEngineUpgrade.TotalUpgrades(_currentSelectedCategory);
        int nextUpgradeIndex = currentUpgradeIndex + 1;
        if (nextUpgradeIndex >= totalUpgrades)
        {
            ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN");
            TransactionInProgress  = false;
            ScreenManager.Instance.EnableQueue = true;
            return;
        }
        
        EB.Debug.Log("Profile says " + Profile.Instance.HardCurrency + ", cost is " + hardCurrency);
		// The balance is checked on the client first; only when it covers the price is PartUpgrade
		// asked to buy the next level.
		if(Profile.Instance.HardCurrency >= hardCurrency)
		{
            EB.Debug.Log("We have enough money");
			CarManager.Instance.PartUpgrade(car, (int)_currentSelectedCategory, nextUpgradeIndex, hardCurrency, upgradeAttributes._description,hardCurrencyXP, 
                                            EB.SafeAction.Wrap<bool>(this, delegate(bool result)
			{
      			if (result)
				{
					ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFORMANCE_UPGRADE, true);
					ObjectivesManager.Instance.Report();

                    RefreshScreen(_currentSelectedCategory, true);
					UserGuideManager.Instance.ResetDisplayedGuideList();

					_audioEmitter.Play(_purchaseHard);
				}
				else
				{
                    ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
				}
                // The PI cache is reset and the PI redrawn after either result, so a failed server
                // call still leaves a consistent PI panel.
                ResetUpgradedPIs();
                UpdatePI();
				
				ScreenManager.Instance.EnableQueue = true;
				TransactionInProgress  = false;
				PurchaseTelemetry(upgradeAttributes,
					hardPaid: true);
			}));
		}
        else
        {
            EB.Debug.Log("NSF");
            ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
            TransactionInProgress = false;
            ScreenManager.Instance.EnableQueue = true;    
        }
	}
	
	/// <summary>
	/// Deliver the Performance Upgrade now, costs an X amoutn of Crystals
	/// </summary>
	private void OnDeliverNow()
	{
		int remainingtime = Profile.Instance.TimeToDelivery(Profile.Instance.Recipe._upgradeTimesList[(int)_currentSelectedCategory]);
		int deliveryCost = Tuning.Instance.GetDeliveryCost(Profile.Instance.Recipe.CarClass, remainingtime);

		// Deliver-now applies only with more than one second left; otherwise nothing happens and
		// no transaction starts.
		if (remainingtime > 1)
		{
            TransactionInProgress  = true;	
			
			WalletListener.Instance.Debit(deliveryCost, "upgradetime", -1, EB.SafeAction.Wrap<bool>(this, delegate(bool result)
			{
				if (result)
				{
					Hashtable custom = new Hashtable();
					custom["car"] = Profile.Instance.Recipe.Name.Replace("car_attribute_", string.Empty);
					custom["type"] = _currentSelectedCategory;
					custom["index"] = _currentUpgradeIndex;
					custom["hard"] = deliveryCost;
					custom["remaining"] = Profile.Instance.TimeToDelivery(Profile.Instance.Recipe._upgradeTimesList[(int)_currentSelectedCategory]);
                    custom["xp"] = Economy.CalculateXPForHardSpent(deliveryCost, true);
					custom["totalXp"] = Profile.Instance.XP;
					custom["totalCoins"] = Profile.Instance.SoftCurrency;

					Telemetry.Event("custom/deliver",1,custom);
					
					CarDB.Recipe recipe = Profile.Instance.Recipe;
					// The category's delivery time is set to now and saved; the save callback
					// clears the PI cache and refreshes, which moves the category to its next
					// state.
					recipe._upgradeTimesList[(int)_currentSelectedCategory] = EB.Time.Now;
					recipe.savingUpgrades(EB.SafeAction.Wrap<bool>(this, delegate(bool success)
					{
                        ResetUpgradedPIs();
						RefreshScreen(_currentSelectedCategory, true);
						TransactionInProgress  = false;
					}));
				}
				else
				{
					ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
					TransactionInProgress  = false;
				}
			}));
		}
	}
	
	/// <summary>
	/// Applies upgrade for free, costs nothing, Tutorial only
	/// </summary>
	private void OnPurchaseForFree()
	{
        if (this._lockPanel.activeSelf)
            return;

        // The free button is hidden at once, and during the tutorial the flag stops
        // TogglePurchaseButtons from showing it again.
        NGUITools.SetActive(_freeButton, false);

        if (!TutorialManager.Instance.IsTutorialCompleted())
        {
            _tutorialFreeUpgradePurchased = true;
        }

		UpgradeCar(_currentSelectedCategory, EB.SafeAction.Wrap<bool>(this, delegate(bool success)
		{
			EB.Sequence.Component.Activate(gameObject, "OnFreeUpgrade", typeof(SequenceEvent_GameEvent));
		}));
	}
	
    private void OnNextClicked()
    {
        if (_onNext != null)
        {
            _onNext();
        }
    }

    private void OnRedeemToken()
    {
        if (_lockPanel.activeSelf)
            return;

        // The upgrade is applied and the purchase buttons are recomputed after the save.
        UpgradeCar(_currentSelectedCategory, EB.SafeAction.Wrap<bool>(this, delegate(bool success)
		{
            TogglePurchaseButtons(true);
		}));
    }

    private void ToggleUpgradeIsWaitingDelivery(bool isBeingDelivering)
    {
        // The purchase buttons and the delivery countdown panel always show in opposite states.
        TogglePurchaseButtons(!isBeingDelivering);
        _deliveryTime.SetActive(isBeingDelivering);
    }
	#endregion

    #region Update
    void Update()
    {
        if (_UpdateDeliveryTime)
        {
            int currentSelectedUpgradeCategory = (int)_currentSelectedCategory;
            // A non-zero delivery time means a pending delivery; a negative remaining time is
            // shown as zero, and the deliver-now price follows the remaining time.
            if (Profile.Instance.Recipe._upgradeTimesList[currentSelectedUpgradeCategory] != 0)
            {
                _UpdateDeliveryTime = false;
                StartCoroutine(DeliveryTimeUpdate());
                int remainingTime = Profile.Instance.TimeToDelivery(
                        Profile.Instance.Recipe._upgradeTimesList[currentSelectedUpgradeCategory]);
                if (remainingTime < 0)
                {
                    remainingTime = 0;
                }
                EB.UIUtils.SetLabelContents(_deliveryTimeLabel.gameObject, EB.Localizer.Format("ID_UI_PURCHASE_CONFIRM_DELIVER_TIME", EB.Localizer.FormatTime(remainingTime, true)));
                UpdateDeliverNowCost(remainingTime);
            }
        }

        
        // After a race, the gamepad activate button acts as Next once the intro is done and no
        // popup is open.
        if (IsFromRaceComplete &&
            ScreenManager.Instance.GetActivePopup() == null &&
            _isAnimatingInComplete)
        {
            if (FastGamepad.ActivateButtonPressed())
            {
                OnNextClicked();
            }
        }
    }

    IEnumerator DeliveryTimeUpdate()
    {
        yield return new WaitForEndOfFrame();

        _UpdateDeliveryTime = true;
    }

    #endregion

    void OnOpenLevelUpUI()
    {
        NGUITools.SetActive(_fadePanel, false);
    }

    void OnCloseLevelUpUI()
    {
        NGUITools.SetActive(_fadePanel, true);
    }
	
	/// <summary>
	/// The parameter shadows the field of the same name, so the category passed in is the one
	/// upgraded. The objective is logged even when the category is already maxed.
	/// </summary>
	public void UpgradeCar(CarDB.ENGINE_UPGRADE_CATEGORY _currentSelectedCategory, EB.Action<bool> cb) 
	{
		ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFORMANCE_UPGRADE, true);
		ObjectivesManager.Instance.Report();
        int currentUpgradeIndex = Profile.Instance.Recipe._engineUpgradeList[(int)_currentSelectedCategory];
		int totalUpgrades = _carEngineUpgrade.TotalUpgrades(_currentSelectedCategory);
		int nextUpgradeIndex = currentUpgradeIndex + 1;
		// A maxed category ends with cb(false) and changes nothing.
		if (nextUpgradeIndex >= totalUpgrades)
		{
			cb(false);
			return;
		}
		
		// Recipe specific
		CarDB.Recipe recipe = Profile.Instance.Recipe;
		
		// The GameObject Car already has the updated upgrades
		// the new Recipe need to be update
		recipe.SetUpgrade(_currentSelectedCategory, nextUpgradeIndex);
        AchievementManager.AddPurchasedEngineUpgrade();
        ((Component)this._carEngineUpgrade).gameObject.GetComponent<CarEngine>().SetupEngineUpgrades(recipe, true);

		// Reset the Delivery Date
        recipe._upgradeTimesList[(int)_currentSelectedCategory] = 0;
        Profile.Instance.SaveActiveRecipe(recipe, EB.SafeAction.Wrap<bool>(this, delegate(bool success)
        {
            _audioEmitter.Play(_equipUpgrade);
            ResetUpgradedPIs();
            UpdatePI();
			if (cb != null) cb(success);
        }));
	}

    void OnRecipeChange()
    {
        // A changed recipe makes every cached PI stale, so the cache is cleared before the
        // refresh.
        ResetUpgradedPIs();
        RefreshScreen(_currentSelectedCategory, true);
    }

    bool CanShowPrestigeButton()
    {
        // if carEngineUpgrade is null, other upgrades will fail too
        // so it basically acts as a second early exit
        if(_carEngineUpgrade == null)
        { 
            return false;
        }

        // if the car is already in the highest class, don't show prestige
        if ((int)Profile.Instance.Recipe.CarClass == Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length-1)
		{
			return false;
		}

        // dont show prestige for used cars
        CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash);
        if (carMetaData.isUsed && !Tuning.Instance.EnableUsedCarPrestige)
        {
            return false;
        }

        // see if the current category is maxed out
        if (Profile.Instance.Recipe._engineUpgradeList[(int)_currentSelectedCategory] < _carEngineUpgrade.TotalUpgrades(_currentSelectedCategory) - 1)
        {
            return false;
        }

       
        // if we get to here we should be displaying prestige
        return true;
    }

    /// <summary>
    /// Checks are ordered cheapest first; car metadata is looked up only when the caller did not
    /// pass it in.
    /// </summary>
    bool CanPrestige(CarDB.CarMetaData carMD = null)
    {
        if (_carEngineUpgrade == null)
        {
            return false;
        }

        if ((int)Profile.Instance.Recipe.CarClass == Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length-1)
        {
            return false;
        }

        if (!MapManager.Instance.IsUnlocked((CarClass.CAR_CLASS)((int)Profile.Instance.Recipe.CarClass + 1)))
        {
            return false;
        }
        
        if (!FullyUpgraded())
        {
            return false;
        }

        // Elite cars also need a completed elite license.
        if (Profile.Instance.Recipe.IsCurrentlyElite() && !Profile.Instance.Recipe.EliteLicenseComplete())
        {
            return false;
        }

        if (carMD == null)
        {
            carMD = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash);
        }

        if (carMD.isUsed && !Tuning.Instance.EnableUsedCarPrestige)
        {
            return false;
        }

        return true;
    }

    bool FullyUpgraded()
    {
        foreach (CarDB.ENGINE_UPGRADE_CATEGORY cat in Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)))
        {
            // Any category below its last level stops prestige: with 5 levels every installed
            // index must be at least 4.
            if (Profile.Instance.Recipe._engineUpgradeList[(int)cat] < _carEngineUpgrade.TotalUpgrades(cat) - 1)
            {
                return false;
            }
        }
        return true;
    }

    private void OnTournamentXPScore(int score)
    {
        StartCoroutine(AnimateTournamentXp(score));
    }

    IEnumerator AnimateTournamentXp(int score)
    {
        NGUITools.SetActive(_tournamentXp, true);
        EB.UIUtils.SetLabelContents(_tournamentXp, "Label_TournamentXp", EB.Localizer.Format("ID_UI_TOURNAMENT_XP", score));

        StampAnimation anim = _tournamentXp.GetComponent<StampAnimation>();
        anim.Begin(1.0f);

        // The badge stays up for the stamp's down-scale and bounce durations plus
        // tournamentXpHoldTime, then hides.
        float waitTime = anim._downScaleDuration +
                         anim._bounceDuration +
                         tournamentXpHoldTime;

        yield return new WaitForSeconds(waitTime);

        NGUITools.SetActive(_tournamentXp, false);
    }

    void UpdatePI()
    {
        // A slot of 0 means not computed yet, so the upgraded PI is worked out only once per
        // category until ResetUpgradedPIs.
        if (_upgradedPIs[(int)_currentSelectedCategory] == 0)
        {
            CalculateUpgradedPI(_currentSelectedCategory);
        }
        int currentPI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
        // A maxed category shows only the current PI; otherwise current and upgraded PI show side
        // by side.
        if (!CanUpgradeCategory(_currentSelectedCategory))
        {
            NGUITools.SetActive(_upgradePI, false);
            NGUITools.SetActive(_noUpgradePI, true);
            NGUITools.SetActive(_currentPI, true);
            EB.UIUtils.SetLabelContents(_currentPI, "LabelCurrentPI", currentPI);
        }
        else
        {
            NGUITools.SetActive(_upgradePI, true);
            NGUITools.SetActive(_noUpgradePI, false);
            NGUITools.SetActive(_currentPI, false);
            EB.UIUtils.SetLabelContents(_upgradePI, "LabelCurrentPI", currentPI);
            EB.UIUtils.SetLabelContents(_upgradePI, "LabelUpdatedPI", _upgradedPIs[(int)_currentSelectedCategory]);
        }
        //hide the mission pi bit down the right, we dont want it with the team upgrade stuff
        string currentRaceKey = Profile.Instance.GetCurrentStoryRace();
        // Mission PI shows only with a current story race, and only when the car's class maps to
        // the player's highest unlocked race class.
        if (string.IsNullOrEmpty(currentRaceKey) ||
           Profile.Instance.GetHighestUnlockedClass() != MapManager.GetRaceClassFromCarClass(Profile.Instance.Recipe.CarClass))
        {
            NGUITools.SetActive(_missionPI, false);
            NGUITools.SetActive(_noMissionPI, true);
        }
        else
        {
            NGUITools.SetActive(_missionPI, true);
            NGUITools.SetActive(_noMissionPI, false);

            RaceDB.RaceData raceData = RaceDB.GetRaceDB(currentRaceKey);
            if (raceData != null)
            {
                GameObject reqPIObject = EB.Util.GetObjectExactMatch(_specBox, "LabelMissionPI");
                if (reqPIObject != null)
                {
                    UILabel reqPILabel = reqPIObject.GetComponent<UILabel>();
                    if (reqPILabel != null)
                    {
                        reqPILabel.text = EB.Localizer.FormatNumber((float)raceData.GetRequiredPI(), true);
                        Color reqPIColor = MissionReqMetColor;
                        // The required PI is coloured as met or not met against the current PI,
                        // not the upgraded one.
                        if (currentPI < raceData.GetRequiredPI())
                        {
                            reqPIColor = MissionReqNotMetColor;
                        }
                        reqPILabel.color = reqPIColor;
                        EB.UIUtils.SetWidgetColor(_specBox, "SpriteMissionPI", reqPIColor);
                    }
                }
            }
        }
    }

    void ResetUpgradedPIs()
    {
        // Zeroes every slot, marking all categories for lazy recomputation by UpdatePI.
        for (int i = 0; i < _upgradedPIs.Count; ++i)
        {
            _upgradedPIs[i] = 0;
        }
    }

    void CalculateUpgradedPI(CarDB.ENGINE_UPGRADE_CATEGORY upgradeCat)
    {
        if (CanUpgradeCategory(upgradeCat))
        {
            int currentUpgradeIndex = Profile.Instance.Recipe._engineUpgradeList[(int)upgradeCat];
            var nextUpgradeIndex = currentUpgradeIndex + 1;
            // PI is computed on a clone with the next level set, so the live recipe is untouched;
            // a category that cannot upgrade stores -1.
            CarDB.Recipe dummyRecipe = Profile.Instance.Recipe.Clone();
            dummyRecipe.SetUpgrade(upgradeCat, nextUpgradeIndex);
            _upgradedPIs[(int)upgradeCat] = CarStatsDisplayHelper.Instance.GetPIAfterUpgrade(dummyRecipe);
        }
        else
        {
            _upgradedPIs[(int)upgradeCat] = -1;
        }
    }

    bool CanUpgradeCategory(CarDB.ENGINE_UPGRADE_CATEGORY upgradeCat)
    {
        var currentUpgradeIndex = Profile.Instance.Recipe._engineUpgradeList[(int)upgradeCat];
        var totalUpgrades = _carEngineUpgrade.TotalUpgrades(upgradeCat);
        // True while the installed index is below the last level: with 5 levels, index 3 can
        // upgrade and index 4 cannot.
        return currentUpgradeIndex < totalUpgrades - 1;
    }
}
