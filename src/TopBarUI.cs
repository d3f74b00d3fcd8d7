/*
 * Drives the top-bar HUD by polling Profile, inventory and tuning every frame and redrawing only
 * what has changed. Awake caches child objects by exact name and picks either the plain lower bar
 * or the online-fuel one. Start forces one Update so the bar is already filled before the first
 * frame. Currency gains play a counting text animation with glow copies at round steps, bottle
 * counts redraw with drain animations, and an XP change plans a bar fill across several levels
 * that a coroutine applies once no blocking UI is open. A separate endless coroutine cycles the
 * currency rows through four y slots and holds them still on some screens.
 */
using UnityEngine;
using Time = UnityEngine.Time;
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;

public class TopBarUI : MonoBehaviour 
{
    /// <summary>
    /// A start value of -1 means nothing has been shown yet. Update treats a negative old value as
    /// a first display and counts straight to the new number instead of playing the rising-count
    /// glow. UpdateEnergy and UpdateOnlineFuel use -1 to skip drain animations on their first pass.
    /// </summary>
    private int _soft = -1;
    private int _carTokens = -1;
    private int _hard = -1;
    private int _energy = -1;
    private int _onlineFuel = -1;
    private int _xp = -1;
    private int _level = -1;
    /// <summary>
    /// This starts at 0 rather than -1, so the first positive respect value takes the raise path
    /// from 0, with the respect glow.
    /// </summary>
    private int _respect = 0;
    /// <summary>
    /// When false, Update stops polling soft currency and leaves its label as it is. NonSerialized
    /// keeps the field out of Unity serialization, so it starts as true on each load.
    /// </summary>
    [NonSerialized]
    public bool checkSoftCurrency = true;
    /// <summary>
    /// Same rule for car tokens. It also gates the second token sync at the end of Update.
    /// </summary>
    [NonSerialized]
    public bool checkCarTokenCurrency = true;
    
    /// <summary>
    /// Number of NosItem children (NosItem0 upward) that UpdateEnergy and UpdateOnlineFuel visit
    /// per redraw. Names with no matching child are skipped.
    /// </summary>
    public int maxNosBottles = 10;
    
    private UILabel labelHardCurrency = null;
    private UILabel labelSoftCurrency = null;
    private UILabel labelTokenCurrency = null;
    private UILabel _labelRespect = null;
    
    private UILabel labelLevel = null;
    private UILabel labelXpCurrent = null;
    private UIFilledSprite       levelBar = null;
    
    private UILabel carClass = null;
    private UILabel performanceIndex = null;
    
    private bool _backBtnEnabled = true;
    
    private GameObject softCurrencyGlow = null;
    private GameObject hardCurrencyGlow = null;
    private GameObject tokenCurrencyGlow = null;
    private GameObject _respectGlow = null;
    
    private ProgressBar _progressBar = null;
    private float       _initialProgressBarLength = 0f;

    private GameObject nosBottles;
    private GameObject onlineFuelBottles;

    private GameObject backButtonBlocker;
    private UISprite backButtonImg;
    private GameObject backButton;
    /// <summary>
    /// Holds every AnimateText animation started here so that FinishAnimations can call End on all
    /// of them at once. Entries are only ever added.
    /// </summary>
    private ArrayList textAnimations = new ArrayList();
    
    /// <summary>
    /// GlowText scales and fades label copies using these factors over textGlowDurationSecs. With
    /// the defaults, a copy doubles in size while fading from opaque to clear in 0.3 s.
    /// </summary>
    public float textGlowDurationSecs = 0.3f;
    public float textGlowScaleStart = 1.0f;
    public float textGlowScaleEnd   = 2.0f;
    public float textGlowAlphaStart = 1.0f;
    public float textGlowAlphaEnd   = 0.0f;
    /// <summary>
    /// Timing for AnimateEnergyDrain. The bottle clip shrinks over EnergyBottleAnimDuration and the
    /// icon flashes over EnergyIconAnimDuration. The coroutine lasts the longer of the two.
    /// </summary>
    public float EnergyBottleAnimDuration = 0.5f;
    public float EnergyIconAnimDuration = 1.0f;
    /// <summary>
    /// UpdateXp sets this when the XP label starts counting. Update waits for the label text to
    /// equal _xp and then calls OnAnimationFinished, which clears it.
    /// </summary>
    private bool HasToScale;
    
    /// <summary>
    /// Local y positions of the four currency-row slots used by AnimateCurrencyDisplay. A row at
    /// slot k lerps to slot k+1, so index 3 is only ever a destination or a held position.
    /// </summary>
    private int[] _Ypositions = new int[]{-51, -18, 15, 48};
    /// <summary>
    /// Maps each currency row container (the parent of its label) to its current slot in
    /// _Ypositions. Awake seeds token 0, soft 1 and hard 2.
    /// </summary>
    private Dictionary<GameObject, int> _displayObjsLocs = new Dictionary<GameObject, int>();

    private UISprite _topGlow = null;
    
    private UISprite _nosIcon = null;
    /// <summary>
    /// Read in Awake. AnimateEnergyDrain restores the icon to this alpha when a drain ends.
    /// </summary>
    private float _nosIconOrigAlpha;
    private UISprite _onlineFuelIcon = null;
    private float _onlineFuelIconOrigAlpha;
    
    public GameObject WhiteGlow;
    public GameObject OrangeGlow;
    public GameObject OrangeLabelGlow;
    private UISprite OrangeSprite;
    public GameObject _XPbar;
    /// <summary>
    /// Starting color of the orange label glow. After a level-up glow, AnimateXpBarNextLevel puts
    /// it back on both orange sprites.
    /// </summary>
    private Color OrigColor;
    /// <summary>
    /// AnimateWhiteGlow moves WhiteGlow. AnimateXpBarNextLevel resets it to this position before
    /// each glow run.
    /// </summary>
    private Vector3 whiteGlowOrigPos;
    
    private GameObject _gachaBarGameObj;
    private GameObject _upperBarGameObj;
    private GameObject _lowerbarOnlineFuelGameObj;
    private GameObject _firstBarGameObj;
    private UILabel _tokenAmountLbl;
    
    private GameObject _saleButton;
    private GameObject _bonusButton;

    /// <summary>
    /// Recomputed every Update. While it is true, UpdateCarData writes placeholder keys and the
    /// default color instead of recipe data.
    /// </summary>
    private bool _showNoCar;

    /// <summary>
    /// XP label color captured in Awake. After a level-up glow, AnimateTextColor fades the label
    /// from white back to this color.
    /// </summary>
    private Color LabelColor;
    private bool AnimateAgain;
    
    /// <summary>
    /// Resolves every child by exact name once and caches it. The lookups from OrangeLabelGlow,
    /// WhiteGlow, the gacha bar, the back button and the add button have no null checks, so those
    /// objects must exist.
    /// </summary>
    private void Awake()
    {
        OrangeSprite = Util.FindComponent<UISprite>(OrangeLabelGlow);
        OrigColor = OrangeSprite.color;
        
        whiteGlowOrigPos = WhiteGlow.transform.localPosition;
        
        // get references
        GameObject currencyGO = Util.GetObjectExactMatch(this.gameObject, "Currency");
        GameObject hardCurrencyGO = Util.GetObjectExactMatch(currencyGO, "LabelHard");
        GameObject softCurrencyGO = Util.GetObjectExactMatch(currencyGO, "LabelSoft");
        GameObject tokenCurrencyGO = Util.GetObjectExactMatch(currencyGO, "LabelToken");
        GameObject progressData = Util.GetObjectExactMatch(this.gameObject, "ProgressData");
        GameObject levelGO = Util.GetObjectExactMatch(progressData, "LabelLevel");
        if (levelGO != null)
        {
            labelLevel = levelGO.GetComponent<UILabel>();
        }
        GameObject respectGO = Util.GetObjectExactMatch(progressData, "Respect");
        GameObject xpCurrentGO = Util.GetObjectExactMatch(progressData, "LabelXpCurrent");
        if (xpCurrentGO != null)
        {
            labelXpCurrent = xpCurrentGO.GetComponent<UILabel>();
            LabelColor = labelXpCurrent.color;
        }
        GameObject xpBarGO = Util.GetObjectExactMatch(progressData, "XPBar");
        if (xpBarGO != null)
        {
            _firstBarGameObj = Util.GetObjectExactMatch(xpBarGO, "FirstBar");
            // The first bar's starting x scale is taken as the full bar length. Fills and the
            // orange glow width are scaled from it.
            _initialProgressBarLength = _firstBarGameObj.transform.localScale.x;
            _progressBar = xpBarGO.GetComponent<ProgressBar>();
            // Resetting and setting the second bar to zero at once makes the bar start empty
            // before the first UpdateXp.
            _progressBar.ResetAll();
            _progressBar.SetSecondBarValue(0.0f, 0.0f, 0.0f, true);
        }

        _gachaBarGameObj = Util.GetObjectExactMatch(this.gameObject, "GachaBar");
        _upperBarGameObj = Util.GetObjectExactMatch(this.gameObject, "UpperBar");
        _lowerbarOnlineFuelGameObj = Util.GetObjectExactMatch(this.gameObject, "LowerBarOnlineFuel");
        _tokenAmountLbl = Util.GetObjectExactMatch(_gachaBarGameObj, "Token_Amount_lbl").GetComponent<UILabel>(); 
      
        backButton = Util.GetObjectExactMatch(this.gameObject, "BackButton");
        backButtonBlocker = Util.GetObjectExactMatch(backButton, "blocker");
        backButtonImg = backButton.GetComponentInChildren<UISprite>();
        UIButtonTextureOnClick backButtonHandler = Util.FindComponent<UIButtonTextureOnClick>(backButton);
        backButtonHandler.onButtonClick += OnBack;
        
        GameObject addButton = Util.GetObjectExactMatch(this.gameObject, "AddButton");
        // The same local is reused for the add button, which opens the currency store.
        backButtonHandler = Util.FindComponent<UIButtonTextureOnClick>(addButton);
        backButtonHandler.onButtonClick += OnGetMore;

        _saleButton = Util.GetObjectExactMatch(gameObject, "Sale_btn");
        _bonusButton = Util.GetObjectExactMatch(gameObject, "Bonus_btn");
        EnableBanners();
        
        // Only one lower bar is active. With online fuel, the online-fuel variant supplies both
        // bottle rows and both icons. Otherwise the plain bar supplies NOS only and
        // onlineFuelBottles stays null, so Update never calls UpdateOnlineFuel.
        if (Tuning.Instance.UseOnlineFuel)
        {
            GameObject lowerbar = Util.GetObjectExactMatch(this.gameObject, "LowerBar");
            NGUITools.SetActive(lowerbar, false);
            
            GameObject lowerbarOnlineFuel = Util.GetObjectExactMatch(this.gameObject, "LowerBarOnlineFuel");
            NGUITools.SetActive(lowerbarOnlineFuel, true);
            
            GameObject nosData = Util.GetObjectExactMatch(lowerbarOnlineFuel, "NosData");
            nosBottles = Util.GetObjectExactMatch(nosData, "BottleIndicators");
            
            GameObject onlineFuelData = Util.GetObjectExactMatch(lowerbarOnlineFuel, "OnlineFuelData");
            onlineFuelBottles = Util.GetObjectExactMatch(onlineFuelData, "BottleIndicators");
            
            _nosIcon = Util.GetObjectExactMatch(lowerbarOnlineFuel, "NosIcon").GetComponent<UISprite>();
            _nosIconOrigAlpha = _nosIcon.alpha;
            _onlineFuelIcon = Util.GetObjectExactMatch(lowerbarOnlineFuel, "OnlineFuelIcon").GetComponent<UISprite>();
            _onlineFuelIconOrigAlpha = _onlineFuelIcon.alpha;
        }
        else
        {
            GameObject lowerbarOnlineFuel = Util.GetObjectExactMatch(this.gameObject, "LowerBarOnlineFuel");
            NGUITools.SetActive(lowerbarOnlineFuel, false);
            
            onlineFuelBottles = null;
            
            GameObject lowerbar = Util.GetObjectExactMatch(this.gameObject, "LowerBar");
            NGUITools.SetActive(lowerbar, true);
            
            GameObject nosData = Util.GetObjectExactMatch(lowerbar, "NosData");
            nosBottles = Util.GetObjectExactMatch(nosData, "BottleIndicators");
            
            _nosIcon = Util.GetObjectExactMatch(lowerbar, "NosIcon").GetComponent<UISprite>();
            _nosIconOrigAlpha = _nosIcon.alpha;
        }
        
        if (hardCurrencyGO != null)
        {
            labelHardCurrency = hardCurrencyGO.GetComponent<UILabel>();
            // Each currency row's parent is registered with its starting slot for the cycling
            // coroutine. A row whose label is missing is left out of the rotation.
            _displayObjsLocs.Add(hardCurrencyGO.transform.parent.gameObject, 2);
        }
        if (softCurrencyGO != null)
        {
            labelSoftCurrency = softCurrencyGO.GetComponent<UILabel>();
            _displayObjsLocs.Add(softCurrencyGO.transform.parent.gameObject, 1);
        }
        if (tokenCurrencyGO != null)
        {
            labelTokenCurrency = tokenCurrencyGO.GetComponent<UILabel>();
            _displayObjsLocs.Add(tokenCurrencyGO.transform.parent.gameObject, 0);
        }
        if (respectGO != null)
        {
            _labelRespect = respectGO.GetComponentInChildren<UILabel>();
        }
        
        // Counters are reset to their start values so the first Update counts as an initial
        // display. _level is seeded from the profile because UpdateXp reads it as the level the
        // bar currently shows.
        _energy = -1;
        _onlineFuel = -1;
        _xp = -1;
        _hard = -1;
        _soft = -1;
        _carTokens = -1;
        _respect = 0;
        _level = Profile.Instance.Level;
      
        // get our currency glows
        softCurrencyGlow = Util.GetObjectExactMatch(this.gameObject, "SoftCoinIcon_Glow");
        hardCurrencyGlow = Util.GetObjectExactMatch(this.gameObject, "HardCoinIcon_Glow");
        tokenCurrencyGlow = Util.GetObjectExactMatch(this.gameObject, "TokenIcon_Glow");
        _respectGlow = Util.GetObjectExactMatch(this.gameObject, "Respecticon_glow");
        _topGlow = Util.GetObjectExactMatch(this.gameObject, "Glow").GetComponent<UISprite>();
        
        // Clicking the soda icon opens the soda UI. The icon texture loads asynchronously into
        // OnSodaTextureLoaded, and OnDestroy releases the same path.
        _sodaBtn = Util.GetObjectExactMatch(gameObject, "Soda_btn");
        _sodaIcon = Util.GetObjectExactMatch(_sodaBtn, "Soda_icon");
        UIEventListener.Get(_sodaIcon).onClick += OnSodaClicked;
        _soda = Hub.Instance.GetManager<SodaManager>();

        TexturePoolManager.Instance.LoadTexture(_sodaTexture, this, new EB.Action<Texture2D>(OnSodaTextureLoaded));
    }

    // Use this for initialization
    private void Start () 
    {
        // Shifts the lower bar according to max energy: x 20 when EnergyMax is below 8, -30 when
        // above, 0 at exactly 8. This only happens when a child with this exact name exists.
        GameObject lowerBarGO = Util.GetObjectExactMatch(this.gameObject, "Lowerbar");
        if(lowerBarGO != null)
        {
            if (Tuning.Instance.EnergyMax < 8)
            {
                lowerBarGO.transform.localPosition = new Vector3(20, 0, 0);
            }
            else if (Tuning.Instance.EnergyMax > 8)
            {
                lowerBarGO.transform.localPosition = new Vector3(-30, 0, 0);
            }
            else
            {
                lowerBarGO.transform.localPosition = Vector3.zero;
            }
        }
        
        // Update is run once by hand so every label and bottle is filled from the profile.
        // FinishAnimations then jumps those first count-ups to their end values, so the bar
        // appears already populated.
        Update();
        UpdateCarData();
        
        FinishAnimations();
        
        // Starts with the upper bar shown and the gacha bar hidden. The cycling coroutine runs
        // through Coroutines.Run rather than StartCoroutine.
        ToggleGachaBar(false);
        
        Coroutines.Run(AnimateCurrencyDisplay());
    }
    
    /// <summary>
    /// Calls End on every recorded text animation. It runs before each non-rising currency
    /// animation and once in Start.
    /// </summary>
    private void FinishAnimations()
    {
        foreach(AnimateText.TextAnimation textAnim in textAnimations)
        {
            textAnim.End();
        }
    }
    
    /// <summary>
    /// When hidden, the blocker child is activated and the sprite dims to ButtonDisableAlpha. This
    /// does not change _backBtnEnabled, which is the flag OnBack checks.
    /// </summary>
    private void ShowBackButton(bool show)
    {
        if (backButtonBlocker != null)
        {
            NGUITools.SetActive(backButtonBlocker, !show);
        }
        
        if (backButtonImg != null)
        {
            backButtonImg.alpha = show ? 1f : Tuning.Instance.ButtonDisableAlpha;
        }
    }
    
    /// <summary>
    /// Reads visibility back from the same objects ShowBackButton writes: the blocker first, then
    /// the sprite alpha. It reports shown when neither exists.
    /// </summary>
    private bool IsBackButtonShown()
    {
        if (backButtonBlocker != null)
        {
            return !backButtonBlocker.activeSelf;
        }
        else if (backButtonImg != null)
        {
            return (backButtonImg.alpha == 1.0f);
        }
        
        return true;
    }
    
    /// <summary>
    /// Polls state every frame and reacts only to changed values. For each currency, a rise from a
    /// known value (old &gt;= 0) runs AnimateNumberRaise with its glow. A first display or a drop
    /// ends running text animations and counts straight to the new value. Example: soft going from
    /// 5730 to 5000 takes the plain path over 1.5*730/500 = 2.19 s.
    /// </summary>
    private void Update()
    {
        if (_sodaBtn != null)
        {
            // The soda button shows only when there is a soda manager, its bomb flag is set and
            // the tutorial is completed. SetActive is called only when the state actually differs.
            bool active = _soda != null && _soda.ShouldShowBomb && TutorialManager.Instance.IsTutorialCompleted();
            if (_sodaBtn.activeSelf != active)
                _sodaBtn.SetActive(active);
        }
        
        // This is true only when the last completed tutorial id equals 6. It is read by
        // UpdateCarData, which Update does not call, so it takes effect at the next car refresh.
        _showNoCar = Profile.Instance.LastCompletedTutorialId == 6;
        
        Profile profile = Profile.Instance;
        
        if (labelHardCurrency != null)
        {
            int nextCurrency = (int)profile.GetCurrency(Profile.CURRENCY_TYPE.HARD);
            if (nextCurrency != _hard)
            {
                int oldHardValue = _hard;
                _hard = nextCurrency;
                
                if (oldHardValue >= 0 && _hard - oldHardValue > 0)
                {
                    StartCoroutine(AnimateNumberRaise(labelHardCurrency, hardCurrencyGlow, oldHardValue, _hard));
                }
                else
                {
                    FinishAnimations();
                    textAnimations.Add(
                        AnimateText.Do(labelHardCurrency, (float)oldHardValue, (float)_hard, null, null,
                                       AnimateText.Formatting.Int,
                                       CalculateNumberAnimationDuration(oldHardValue, _hard),
                                       0,
                                       null));
                }
            }
        }
        
        if (labelSoftCurrency != null && checkSoftCurrency)
        {
            int nextCurrency = (int)profile.GetCurrency(Profile.CURRENCY_TYPE.SOFT);
            if (nextCurrency != _soft)
            {
                int oldSoftValue = _soft;
                _soft = nextCurrency;
                if (oldSoftValue >= 0 && _soft - oldSoftValue > 0)
                {
                    StartCoroutine(AnimateNumberRaise(labelSoftCurrency, softCurrencyGlow, oldSoftValue, _soft));
                }
                else
                {
                    FinishAnimations();
                    textAnimations.Add(
                        AnimateText.Do(labelSoftCurrency, (float)oldSoftValue, (float)_soft, null, null,
                                       AnimateText.Formatting.Int,
                                       CalculateNumberAnimationDuration(oldSoftValue, _soft),
                                       0,
                                       null));
                }
            }
        }
        if (labelTokenCurrency != null && checkCarTokenCurrency)
        {
            int nextCarTokens = Setup.Instance.InventoryListener.NumCarTokens;
            if (nextCarTokens != _carTokens)
            {
                int oldCarTokenValue = _carTokens;
                _carTokens = nextCarTokens;
                // The gacha bar's token label is written directly on every change, separately from
                // the animated top-bar token label.
                _tokenAmountLbl.text = Localizer.FormatNumber( _carTokens, true );
                if (oldCarTokenValue >= 0 && _carTokens - oldCarTokenValue > 0)
                {
                    StartCoroutine(AnimateNumberRaise(labelTokenCurrency, tokenCurrencyGlow, oldCarTokenValue, _carTokens));
                }
                else
                {
                    FinishAnimations();
                    textAnimations.Add(
                        AnimateText.Do(labelTokenCurrency, (float)oldCarTokenValue, (float)_carTokens, null, null,
                                       AnimateText.Formatting.Int,
                                       CalculateNumberAnimationDuration(oldCarTokenValue, _carTokens),
                                       0,
                                       null));
                }
            }
        }
        if (_labelRespect != null)
        {
            int respect = profile.RespectPoints;
            if (respect != _respect)
            {
                int oldRespect = _respect;
                _respect = respect;
                if (oldRespect >= 0 && _respect - oldRespect > 0)
                {
                    StartCoroutine(AnimateNumberRaise(_labelRespect, _respectGlow, oldRespect, _respect));
                }
                else
                {
                    FinishAnimations();
                    textAnimations.Add(
                        AnimateText.Do(_labelRespect, (float)oldRespect, (float)_respect, null, null,
                                       AnimateText.Formatting.Int,
                                       CalculateNumberAnimationDuration(oldRespect, _respect),
                                       0,
                                       null));
                }
            }
        }
        
        // Bottles redraw only when the value differs from the one last drawn. The redraw methods
        // store the new value themselves.
        if (nosBottles != null)
        {
            int newValue = profile.Energy;
            if (newValue != _energy)
            {
                UpdateEnergy();
            }
        }
        
        if (onlineFuelBottles != null)
        {
            int newValue = profile.OnlineFuel;
            if (newValue != _onlineFuel)
            {
                UpdateOnlineFuel();
            }
        }
        
        // UpdateXp must run before _xp and _level are overwritten, because it animates from the
        // stored _xp and treats _level as the level on screen. AnimateXpBarNextLevel reads the
        // updated _level after the frame to show the new level name.
        if (_xp != profile.XP)
        {
                UpdateXp();
                
                _xp = profile.XP;
                _level = profile.Level;
        }

        // Once the counting XP label shows exactly the final value and no blocking operation UI is
        // open, the label glows once. OnAnimationFinished clears HasToScale, so this does not
        // repeat.
        if(HasToScale && (labelXpCurrent.text == _xp.ToString()) && !ScreenManager.Instance.BlockingOperationUIIsOpen)
        {
            OnAnimationFinished();
        }
       
        
        // Keeps _carTokens and the gacha label current even when the top-bar token label is absent
        // and the earlier block was skipped. No animation plays here.
        if (checkCarTokenCurrency && _carTokens != Setup.Instance.InventoryListener.NumCarTokens)
        {
            _carTokens = Setup.Instance.InventoryListener.NumCarTokens;
            _tokenAmountLbl.text = Localizer.FormatNumber( _carTokens, true );
        }
        // Any x scale of 1 or less on the first XP bar is reset to 1 wide and 6 high.
        if (_firstBarGameObj.transform.localScale.x <= 1)
        {
            _firstBarGameObj.transform.localScale = new Vector3(1.0f, 6.0f, 1.0f);
        }
    }
    
    /// <summary>
    /// Swaps between the gacha bar and the normal bars. The online-fuel lower bar comes back only
    /// when UseOnlineFuel is on. Enabling also refreshes the token count, formatted with "{0:0}"
    /// rather than Localizer.FormatNumber.
    /// </summary>
    public void ToggleGachaBar(bool enable)
    {
        NGUITools.SetActive(_lowerbarOnlineFuelGameObj, !enable && Tuning.Instance.UseOnlineFuel);
        NGUITools.SetActive(_upperBarGameObj, !enable);
        NGUITools.SetActive(_gachaBarGameObj, enable);
       
        if (enable)
        {
            _carTokens = Setup.Instance.InventoryListener.NumCarTokens;
            _tokenAmountLbl.text = string.Format("{0:0}", _carTokens);
        }
    }
    
    /// <summary>
    /// At most one banner shows: the sale banner while a sale is on, otherwise the bonus banner if
    /// the tuning flag allows it.
    /// </summary>
    public void EnableBanners()
    {
        NGUITools.SetActive(_saleButton, CheckForSale.SaleOn());
        NGUITools.SetActive(_bonusButton, !CheckForSale.SaleOn() && Tuning.Instance.TopBarShowBonusFlag);
    }

    public void DisableBanners()
    {
        NGUITools.SetActive(_saleButton, false);
        NGUITools.SetActive(_bonusButton, false);
    }
    
    /// <summary>
    /// Returns the largest power of ten not above value: 4500 gives 10^floor(3.65) = 1000, and 730
    /// gives 100. Callers pass the absolute difference of two values Update has already found
    /// unequal, so it is positive.
    /// </summary>
    private int GetMagnitude(int value)
    {
        return (int)Mathf.Pow(10, (float)Mathf.FloorToInt(Mathf.Log10(value)));
    }
    
    /// <summary>
    /// Sets the step between glows during a count-up. Below 100 the step is 100. Otherwise it
    /// starts from the power of ten under diff, doubles it when diff exceeds five times that and
    /// halves it when diff is under twice that. So 4500 keeps 1000, 7000 gives 2000 and 1500 gives
    /// 500.
    /// </summary>
    private int GetGlowIncrement(int diff)
    {
        if (diff < 100)
        {
            return 100;    
        }
        float diffLog10 = Mathf.Log10((float)diff);
        float lowLog10 = Mathf.FloorToInt(diffLog10);
        int lowMagnitude = (int)Mathf.Pow(10, lowLog10);
        int testIncrement = diff / lowMagnitude;
        if (testIncrement > 5)
        {
            lowMagnitude *= 2;
        }
        else if (testIncrement < 2)
        {
            lowMagnitude /= 2;
        }
        return lowMagnitude;
    }
    
    /// <summary>
    /// Duration is 1.5 * diff / inc. Here inc is 100 while the magnitude is below 100, and five
    /// times the magnitude otherwise. So a difference of 50 takes 0.75 s, 300 takes 0.9 s, 4500
    /// takes 1.35 s and 9000 takes 2.7 s. The value 1.5 is reached when diff equals inc and
    /// exceeded above it.
    /// </summary>
    private float CalculateNumberAnimationDuration(int oldValue, int newValue)
    {
        float EB_MAX_TEXT_ANIM_DUR = 1.5f;
        
        int diff = Mathf.Abs(newValue - oldValue);
        int mag = GetMagnitude(diff);
        int inc = (mag < 100) ? 100 : 5 * mag;
        float duration = EB_MAX_TEXT_ANIM_DUR * diff / inc;
        return duration;
    }
    
    /// <summary>
    /// Returns the smallest multiple of glowIncrement strictly above prevValue. Previous 1230 with
    /// step 1000 gives floor(2230/1000)*1000 = 2000, and previous 2000 gives 3000.
    /// </summary>
    private int GetNextGlowValue(int prevValue, int glowIncrement)
    {
        return glowIncrement * Mathf.FloorToInt((float)(prevValue + glowIncrement) / glowIncrement);
    }
    
    /// <summary>
    /// Starts one text count-up over the full duration, then sleeps between glow targets in
    /// proportion to each gap, so every GlowText copy appears roughly as the counter passes that
    /// value. Example: 1230 to 5730 is diff 4500, step 1000, total 1.35 s. Glows come at 2000 after
    /// 0.231 s, then 3000, 4000 and 5000 each 0.3 s apart, and finally 5730.
    /// </summary>
    private IEnumerator AnimateNumberRaise(UILabel label, GameObject glow, int oldValue, int newValue)
    {
        glow.SetActive(true);
        int diff = newValue - oldValue;
        int glowIncrement = GetGlowIncrement(diff);
        float totalTime = CalculateNumberAnimationDuration(oldValue, newValue);
        textAnimations.Add(AnimateText.Do(label, (float)oldValue, (float)newValue, null, null, AnimateText.Formatting.Int, totalTime, 0.0f, null));
        int prevGlowValue = oldValue;
        // Targets are clamped to newValue so the last glow lands on the final amount. Once the
        // clamped target is no longer above the previous one, the loop ends.
        int curGlowValue = Mathf.Min(GetNextGlowValue(prevGlowValue, glowIncrement), newValue);
        while (curGlowValue > prevGlowValue)
        {
            float waitDuration = totalTime * (curGlowValue - prevGlowValue) / diff;
            yield return new WaitForSeconds(waitDuration);
            GlowText(label, curGlowValue.ToString());
            prevGlowValue = curGlowValue;
            curGlowValue = Mathf.Min(GetNextGlowValue(prevGlowValue, glowIncrement), newValue);
        }
        // The lasting glow is hidden and a fading, growing copy takes its place.
        glow.SetActive(false);
        GlowIcon(glow);
        yield return null;
    }
    
    /// <summary>
    /// Clones glowObj under the same parent with the same transform. The copy fades from 1 to 0
    /// while growing to 2.5 times its scale over 0.5 s, and the alpha tween's finish destroys it.
    /// The copy is activated explicitly because the source is already inactive when
    /// AnimateNumberRaise calls this.
    /// </summary>
    private void GlowIcon(GameObject glowObj)
    {
        GameObject copyGlow = Instantiate(glowObj) as GameObject;
        copyGlow.transform.parent = glowObj.transform.parent;
        copyGlow.transform.localScale = glowObj.transform.localScale;
        copyGlow.transform.localRotation = glowObj.transform.localRotation;
        copyGlow.transform.localPosition = glowObj.transform.localPosition;
        copyGlow.SetActive(true);
        TweenAlpha tweenAlpha = copyGlow.AddComponent<TweenAlpha>();
        tweenAlpha.from = 1.0f;
        tweenAlpha.to = 0.0f;
        tweenAlpha.duration = 0.5f;
        tweenAlpha.style = UITweener.Style.Once;
        tweenAlpha.enabled = true;
        tweenAlpha.onFinished = delegate(UITweener tween) {
            Destroy(tween.gameObject);
        };
        TweenScale tweenScale = copyGlow.AddComponent<TweenScale>();
        tweenScale.from = copyGlow.transform.localScale;
        tweenScale.to = copyGlow.transform.localScale * 2.5f;
        tweenScale.duration = 0.5f;
        tweenScale.style = UITweener.Style.Once;
        tweenScale.enabled = true;
    }
    
    /// <summary>
    /// A null recipe falls back to the profile's current recipe.
    /// </summary>
    public void OnRecipeChange(CarDB.Recipe recipe)
    {
        if (recipe != null)
        {
            UpdateCarData(recipe);
        }
        else
        {
            UpdateCarData();
        }
    }
    
    /// <summary>
    /// Sets the flag OnBack checks and updates the button's look to match. OpenFuelScreen calls
    /// this with true.
    /// </summary>
    public void ToggleEnableBackButton(bool enable)
    {
        EB.Debug.Log("BACK BUTTON ENABLED: " + enable);
        _backBtnEnabled = enable;
        ShowBackButton(enable);
    }
    
    public bool BackButtonEnabled
    {
        get
        {
            return _backBtnEnabled;
        }
    }
    
    /// <summary>
    /// Activates or deactivates the whole top bar through NGUITools.
    /// </summary>
    public void ToggleTopBar(bool enable)
    {
        NGUITools.SetActive(this.gameObject, enable);
    }

    private void UpdateCarData()
    {
        UpdateCarData(Profile.Instance.Recipe);
    }
    
    /// <summary>
    /// Fills the car name, class and performance labels and tints the class icon, PI icon and top
    /// glow. Labels are found by name on every call. Class and PI come from the lower bar that
    /// UseOnlineFuel selects. The recipe is read whenever _showNoCar is false, so it must be
    /// non-null then.
    /// </summary>
    private void UpdateCarData(CarDB.Recipe recipe)
    {
        GameObject lowerBarGO = Tuning.Instance.UseOnlineFuel ? Util.GetObjectExactMatch(this.gameObject, "LowerBarOnlineFuel") : Util.GetObjectExactMatch(this.gameObject, "LowerBar");
        
        GameObject carNameGO = Util.GetObjectExactMatch(this.gameObject, "LabelCarName");
        if (carNameGO != null)
        {
            UILabel carName = carNameGO.GetComponent<UILabel>();
            if (carName != null)
            {
                if (!_showNoCar)
                {
                    CarDB.CarMetaData meta = CarDB.GetCarMetaData(recipe.hash);
                    carName.text = meta.friendlyName;
                }
                else
                {
                    // While _showNoCar is set, the labels get these key strings instead of car
                    // data.
                    carName.text = "ID_UI_TOPBAR_NO_CAR";
                }
            }
        }
        GameObject carTierGO = Util.GetObjectExactMatch(lowerBarGO, "LabelClass");
        if (carTierGO != null)
        {
            UILabel carTier = carTierGO.GetComponent<UILabel>();
            if (carTier != null)
            {
                if (!_showNoCar)
                {
                    // Class is shown one-based, so CarClass 0 displays "1". The same class value
                    // indexes TierColors below.
                    carTier.text = ((int)(recipe.CarClass + 1)).ToString();
                }
                else
                {
                    carTier.text = "ID_UI_TOPBAR_DEFAULT_RECIPE";
                }
            }
        }
        GameObject carPIGO = Util.GetObjectExactMatch(lowerBarGO, "LabelPerf");
        if (carPIGO != null)
        {
            UILabel carPI = carPIGO.GetComponent<UILabel>();
            if (!_showNoCar)
            {
                carPI.text = CarStatsDisplayHelper.Instance.GetPIFromRecipe(recipe).ToString();
            }
            else
            {
                carPI.text = "ID_UI_TOPBAR_DEFAULT_RECIPE";
            }
        }
        
        GameObject carClass_iconGO = Util.GetObjectExactMatch(lowerBarGO, "Class_Icon");
        GameObject idx_iconGO = Util.GetObjectExactMatch(lowerBarGO, "PI_Icon");
        
        Color iconColor = _showNoCar ? Tuning.Instance.DefaultCarColor : Tuning.Instance.TierColors[(int)recipe.CarClass];
        
        UIUtils.SetWidgetColor(carClass_iconGO, iconColor);
        UIUtils.SetWidgetColor(idx_iconGO, iconColor);
        // Only the rgb of the tier color is used; the glow keeps its current alpha.
        _topGlow.color = new Color(iconColor.r, iconColor.g, iconColor.b, _topGlow.color.a);
    }

    /// <summary>
    /// Redraws each NosItem child against Profile.Energy and EnergyMax. Indexes below energy get
    /// the fill sprite and indexes below the max get the back sprite. Index EnergyMax + 1 becomes a
    /// plus sprite at 25x25, and the rest are hidden. With energy 3, max 5 and ten items: 0 to 2
    /// full, 3 and 4 empty, 5 hidden, 6 plus, 7 to 9 hidden.
    /// </summary>
    private void UpdateEnergy()
    {
        bool isFirstUpdate = _energy == -1; 
        _energy = Profile.Instance.Energy;
        
        // Set the nos bottle colours
        for (int i = 0; i < maxNosBottles; i++)
        {
            GameObject nos = Util.GetObjectExactMatch(nosBottles, "NosItem" + i);
            if (nos != null)
            {
                NGUITools.SetActive(nos, true);
                UISprite nosSprite = nos.GetComponent<UISprite>();
                if (nosSprite != null)
                {
                    if(i < _energy)
                    {
                        nosSprite.spriteName = "TopBar_Nos_Bar_Fill";
                        nosSprite.MakePixelPerfect();
                    }
                    else if(i < Profile.Instance.EnergyMax)
                    {
                        // A bottle that was full and is now empty drains visually. This is skipped
                        // on the first draw, when _energy was still -1, so loading does not play
                        // drains.
                        if (!isFirstUpdate && nosSprite.spriteName.Equals("TopBar_Nos_Bar_Fill"))
                        {
                            StartCoroutine(AnimateEnergyDrain(nosSprite, _nosIcon, _nosIconOrigAlpha)); // Animate Nos bottle energy drain
                        }
                            
                        nosSprite.spriteName = "TopBar_Nos_Bar_Back";
                        nosSprite.MakePixelPerfect();
                    }
                    else
                    {
                        if (i == Profile.Instance.EnergyMax + 1) 
                        {
                            nosSprite.spriteName = "friends_plus";
                            nosSprite.transform.localScale = new Vector3(25.0f, 25.0f, 1.0f);
                        }
                        else
                        {
                            NGUITools.SetActive(nos, false);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Mirrors UpdateEnergy for online fuel, against OnlineFuel and OnlineFuelMax, and flashes its
    /// own icon on drains. It is only reached when Awake chose the online-fuel bar.
    /// </summary>
    private void UpdateOnlineFuel()
    {
        bool isFirstUpdate = _onlineFuel == -1; 
        _onlineFuel = Profile.Instance.OnlineFuel;
        
        // Set the online fuel bottle colours
        for (int i = 0; i < maxNosBottles; i++)
        {
            GameObject nos = Util.GetObjectExactMatch(onlineFuelBottles, "NosItem" + i);
            if (nos != null)
            {
                NGUITools.SetActive(nos, true);
                UISprite nosSprite = nos.GetComponent<UISprite>();
                if (nosSprite != null)
                {
                    if(i < _onlineFuel)
                    {
                        nosSprite.spriteName = "TopBar_Nos_Bar_Fill";
                        nosSprite.MakePixelPerfect();
                    }
                    else if(i < Profile.Instance.OnlineFuelMax)
                    {
                        if (!isFirstUpdate && nosSprite.spriteName.Equals("TopBar_Nos_Bar_Fill"))
                        {
                            StartCoroutine(AnimateEnergyDrain(nosSprite, _onlineFuelIcon, _onlineFuelIconOrigAlpha)); // Animate Online Fuel bottle energy drain
                        }
                            
                        nosSprite.spriteName = "TopBar_Nos_Bar_Back";
                        nosSprite.MakePixelPerfect();
                    }
                    else
                    {
                        if (i == Profile.Instance.OnlineFuelMax + 1) 
                        {
                            nosSprite.spriteName = "friends_plus";
                            nosSprite.transform.localScale = new Vector3(25.0f, 25.0f, 1.0f);
                        }
                        else
                        {
                            NGUITools.SetActive(nos, false);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Puts a copy of the full sprite in a new hard-clipped UIPanel container at the bottle's spot,
    /// offset -2 in z, while the original switches to the empty sprite. The clip width then shrinks
    /// so the copy seems to drain, and the icon flashes. At the end the container is destroyed and
    /// the icon alpha is restored.
    /// </summary>
    IEnumerator AnimateEnergyDrain(UISprite originalSprite, UISprite iconSprite, float iconOrigAlpha)
    {
        GameObject spriteContainer = new GameObject("NosAnim");
        spriteContainer.layer = originalSprite.gameObject.layer;
        spriteContainer.transform.parent = originalSprite.transform.parent;
        spriteContainer.transform.localPosition = originalSprite.transform.localPosition + new Vector3(0,0,-2);
        spriteContainer.transform.localRotation = Quaternion.identity;
        spriteContainer.transform.localScale    = Vector3.one;
        
        GameObject sprite = Instantiate(originalSprite.gameObject) as GameObject;
        sprite.name = "NosAnimSprite";
        sprite.transform.parent = spriteContainer.transform;
        sprite.transform.localPosition = Vector3.zero;
        sprite.transform.localRotation = originalSprite.transform.localRotation;
        sprite.transform.localScale = originalSprite.transform.localScale;
        
        // Add clipping mask based on NOS bottle sprite size
        UIPanel panel = spriteContainer.AddComponent<UIPanel>();
        panel.clipping = UIDrawCall.Clipping.HardClip;
        // The clip rectangle starts half the sprite's x scale to the left and spans twice that
        // scale, with the sprite's y scale as its height.
        panel.clipRange = new Vector4(-sprite.transform.localScale.x/2f, -1, sprite.transform.localScale.x * 2, sprite.transform.localScale.y);
        
        originalSprite.spriteName = "TopBar_Nos_Bar_Back";
        
        yield return new WaitForFixedUpdate();
        
        float timer = 0;
        float fullXClip = panel.clipRange.z;
        float newXClip = fullXClip;
        float maxDuration = Mathf.Max(EnergyBottleAnimDuration, EnergyIconAnimDuration);
        while (timer <= maxDuration)
        {
            timer += Time.deltaTime;
            if (timer <= EnergyBottleAnimDuration)
            {
                // Adjust the clipping to slowly decrease like the bottle is draining
                newXClip = Mathf.Max(1.0f, fullXClip - (timer / EnergyBottleAnimDuration) * fullXClip);
                panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, newXClip, panel.clipRange.w);
            }
            
            if (timer <= EnergyIconAnimDuration)
            {
                // Animate the Icon to flash.
                iconSprite.alpha = (Mathf.Abs(0.5f * iconOrigAlpha - (timer / EnergyIconAnimDuration)) * 2.0f);
            }
            
            yield return new WaitForFixedUpdate();
        }
        
        Destroy(spriteContainer);
        
        iconSprite.alpha = iconOrigAlpha;
    }
    
    /// <summary>
    /// Starts the XP text count from _xp to the profile's XP, held here in respectPoints. It then
    /// plans the bar fill by stepping through every level threshold the new XP reaches. Callers
    /// leave _xp and _level at the values being animated from.
    /// </summary>
    private void UpdateXp()
    {
        int oldLevel = _level;
        int respectPoints = Profile.Instance.XP;
        
        Tuning.LevelInfo curInfo = Tuning.Instance.GetLevelInfo(oldLevel);
        
        if (labelLevel != null)
        {
            // Shows the name of the level being animated from. AnimateXpBarNextLevel later
            // replaces it with the name for the updated _level.
            labelLevel.text = curInfo.Name;
        }
        
        int newLevel = oldLevel + 1;
        int nextLevelXP = Tuning.Instance.GetLevelInfo(newLevel).XP;

        if (labelXpCurrent != null)
        {
            textAnimations.Add(
                AnimateText.Do(labelXpCurrent, (float)_xp, (float)respectPoints, null, null,
                               AnimateText.Formatting.Int,
                               Tuning.Instance.TopBarTextAnimDuration,
                               0,
                               null));
            HasToScale = true;
        }

        if (_progressBar != null)
        {

            int currentXp = curInfo.XP;
            int fillXp = respectPoints - currentXp;
            float firstFillTime = 0.0f;

            float secondFillTime = Tuning.Instance.TopBarTextAnimDuration;
            
            // Each pass that finds XP at or above the next threshold moves the level window up by
            // one. Only the first crossing fills the first bar to full. time1 is measured from the
            // old _xp each time, so firstFillTime ends as the time to reach the last threshold
            // crossed. Example: thresholds 50/100/200, _xp 80, XP 130, duration 1: time1 = 20/50 =
            // 0.4, second fill 0.6, window 100 to 200, fillAmt 30/100 = 0.3.
            bool reset = false;
            do
            {
                if (respectPoints >= nextLevelXP || respectPoints == nextLevelXP)
                {
                    EB.Debug.LogWarning("new xp > next level!");

                    int XPUntilnextLvl = nextLevelXP - _xp;
                    //compute if more than 1 level
                    float time1 = ((float)XPUntilnextLvl / (float)(respectPoints - _xp)) * Tuning.Instance.TopBarTextAnimDuration;
                    
                    secondFillTime = Mathf.Max(0.0f, secondFillTime - time1);
                    EB.Debug.LogWarning("time1 =  " + time1); 
                    if (!reset)
                    {
                        _progressBar.SetFirstBarValue(_initialProgressBarLength, time1, 0f, true);
                    }
                    
                    firstFillTime = time1;

                    oldLevel = newLevel;
                    currentXp = nextLevelXP;
                    fillXp = respectPoints - currentXp;
                    
                    newLevel = oldLevel + 1;
                    nextLevelXP = Tuning.Instance.GetLevelInfo(newLevel).XP;
                    reset = true;
                }
            } while (respectPoints >= nextLevelXP && nextLevelXP != currentXp);
            
            
            float fillAmt = 0.0f;
            // Equal thresholds would make the fill a division by zero, so the bar gets 0 instead.
            if (nextLevelXP != currentXp)
            {
                // The bar object is shown only when there is XP inside the current window.
                if (fillXp != 0f)
                    NGUITools.SetActive(_progressBar.gameObject, true);
                fillAmt = (float)fillXp / (nextLevelXP - currentXp);
                StartCoroutine(AnimateXpBarNextLevel(reset, firstFillTime, fillAmt, secondFillTime));
            }

            else
            {
                fillAmt = 0;
                StartCoroutine(AnimateXpBarNextLevel(reset, firstFillTime, fillAmt, secondFillTime));
            }
        }
      
    }
    
    /// <summary>
    /// Glows the XP label and clears HasToScale, so Update's check fires once per count.
    /// </summary>
    public void OnAnimationFinished()
    {
        GlowText(labelXpCurrent);
        HasToScale = false;
    }
    
    /// <summary>
    /// Spawns a copy of the label under the same parent, optionally with replacement text. It then
    /// scales and fades the copy with the textGlow settings, and the alpha tween's finish destroys
    /// it. A null label does nothing.
    /// </summary>
    private void GlowText(UILabel label, string labelText = null)
    {
        if (label == null)
        {
            return;
        }
        
        GameObject original = label.gameObject;
        GameObject copy = Instantiate(original) as GameObject;
        copy.name = original.name + "GlowClone";
        copy.transform.parent = original.transform.parent;
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.localScale = original.transform.localScale;
        copy.transform.localRotation = original.transform.localRotation;
        if (labelText != null)
        {
            copy.GetComponent<UILabel>().text = labelText;
        }
        // Tweeners copied from the original are removed so only the scale and alpha set here drive
        // the copy.
        UITweener[] tweens = copy.GetComponents<UITweener>();
        foreach (UITweener tween in tweens)
        {
            Destroy(tween);
        }
        TweenScale tweenScale = copy.AddComponent<TweenScale>();
        tweenScale.from = copy.transform.localScale * textGlowScaleStart;
        tweenScale.to = copy.transform.localScale * textGlowScaleEnd;
        tweenScale.duration = textGlowDurationSecs;
        tweenScale.enabled = true;
        TweenAlpha tweenAlpha = copy.AddComponent<TweenAlpha>();
        tweenAlpha.from = textGlowAlphaStart;
        tweenAlpha.to = textGlowAlphaEnd;
        tweenAlpha.duration = textGlowDurationSecs;
        tweenAlpha.enabled = true;
        tweenAlpha.onFinished = delegate(UITweener tween) {
            Destroy(tween.gameObject);
        };
    }

    /// <summary>
    /// Applies the bar fill planned by UpdateXp once no BlockingOperationUI object remains under
    /// the root, checking again each frame. Outside screens whose name starts with GarageUI it also
    /// plays the orange glow, white label and white sweep. The delay is the first fill's time, so
    /// the second fill starts after it. reset empties the first bar before the refill.
    /// </summary>
    private IEnumerator AnimateXpBarNextLevel(bool reset, float delay, float fillAmt, float duration)
    {
        yield return new WaitForEndOfFrame();

        GameObject BlockingOperations = Util.GetObjectExactMatch(transform.root.gameObject, "BlockingOperationUI");
        while (BlockingOperations != null)
        {
            BlockingOperations = Util.GetObjectExactMatch(transform.root.gameObject, "BlockingOperationUI");
            yield return null;
        }
        
        if (ScreenManager.Instance.GetActiveScreen() != null && !ScreenManager.Instance.GetActiveScreen().ToString().StartsWith("GarageUI"))
        {
            GlowText(labelXpCurrent);
            WhiteGlow.transform.localPosition = whiteGlowOrigPos;
            OrangeGlow.SetActive(true);
            OrangeLabelGlow.SetActive(true);
            StartCoroutine(AnimateOrangeGLow());
            labelXpCurrent.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            
            // The orange glow's x change is the filled bar length plus the top bar's x offset from
            // the XP bar. It is applied in By mode over 1 s.
            Vector3 GlowLocalScale = new Vector3(_initialProgressBarLength * fillAmt + (transform.localPosition.x - _XPbar.transform.localPosition.x), OrangeGlow.transform.localScale.y, OrangeGlow.transform.localScale.z);
            AnimateScale.Do(OrangeGlow, EZAnimation.ANIM_MODE.By, GlowLocalScale, new EZAnimation.Interpolator(EZAnimation.sinusInOut), 1.0f, 0.0f, null, null);
        }
       
        yield return new WaitForSeconds(delay);
           
        if (reset)
        {
            _progressBar.ResetFirstBar();
        }
        _progressBar.SetFirstBarValue(_initialProgressBarLength * fillAmt, duration, 0.0f, true);
        
        // Update set _level after UpdateXp returned, so this shows the new level's name.
        Tuning.LevelInfo currentLevelInfo = Tuning.Instance.GetLevelInfo(_level);
        if (labelLevel != null)
        {
            labelLevel.text = currentLevelInfo.Name;
        }
        
        if (ScreenManager.Instance.GetActiveScreen() != null && !ScreenManager.Instance.GetActiveScreen().ToString().StartsWith("GarageUI"))
        {
            yield return new WaitForSeconds(1.0f);
            StartCoroutine(AnimateTextColor());
            
            yield return new WaitForSeconds(1.0f); 
            
            OrangeGlow.SetActive(false);   
            OrangeLabelGlow.SetActive(false);
            OrangeSprite.color = OrigColor;
            Util.FindComponent<UISprite>(OrangeGlow).color = OrigColor;
            
            // This amounts to checking that the XP bar's x scale exceeds 40; only then does the
            // white glow sweep.
            if (whiteGlowOrigPos.x + _XPbar.transform.localScale.x - 40 > whiteGlowOrigPos.x)
            {
                WhiteGlow.SetActive(true);
                StartCoroutine(AnimateWhiteGlow());
            }    
            else
            {
                WhiteGlow.SetActive(false);
                OrangeLabelGlow.SetActive(false);
            }
        }
        
        // An empty fill hides the bar object again.
        if (fillAmt == 0)
        {
            NGUITools.SetActive(_progressBar.gameObject, false);
        }
    }
    
    /// <summary>
    /// Moves WhiteGlow in x by the bar width minus 40 over 0.2 s while its color tween runs. It
    /// then hides the glow and sets its sprite back to opaque white; the position is reset before
    /// the next run.
    /// </summary>
    private IEnumerator AnimateWhiteGlow()
    {
        AnimatePosition.Do(WhiteGlow, EZAnimation.ANIM_MODE.By, new Vector3(WhiteGlow.transform.localPosition.x + _XPbar.transform.localScale.x - 40, WhiteGlow.transform.localPosition.y, WhiteGlow.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.sinusInOut), 0.2f, 0.0f, null, null);
        TweenColor tween = Util.FindComponent<TweenColor>(WhiteGlow);
        UISprite sprite = Util.FindComponent<UISprite>(WhiteGlow);
        tween.enabled = true;
        yield return new WaitForSeconds(0.2f); 
        WhiteGlow.SetActive(false);
        

        sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    }
    
    /// <summary>
    /// Plays both orange color tweens forward for 1 s, then back for 1 s, then disables them. This
    /// covers the 2 s that AnimateXpBarNextLevel waits before hiding the glows.
    /// </summary>
    private IEnumerator AnimateOrangeGLow()
    {
        TweenColor OrangeGlowTween = Util.FindComponent<TweenColor>(OrangeGlow);
        OrangeGlowTween.enabled = true;
        OrangeGlowTween.Play(true);
        TweenColor OrangeGlowLabelTween = Util.FindComponent<TweenColor>(OrangeLabelGlow);
        OrangeGlowLabelTween.enabled = true;
        OrangeGlowLabelTween.Play(true);
        
        yield return new WaitForSeconds(1.0f); 
        
        OrangeGlowTween.Play(false);
        OrangeGlowLabelTween.Play(false);
        
        yield return new WaitForSeconds(1.0f); 
        OrangeGlowTween.enabled = false;
        OrangeGlowLabelTween.enabled = false;
    }
    
    /// <summary>
    /// Adds a temporary color tween that fades the XP label from white back to LabelColor over 0.7
    /// s, then removes it.
    /// </summary>
    private IEnumerator AnimateTextColor()
    {
        TweenColor LabelColorTween = labelXpCurrent.gameObject.AddComponent<TweenColor>();
        LabelColorTween.from = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        LabelColorTween.to = LabelColor;
        LabelColorTween.duration = 0.7f;
        LabelColorTween.Play(true);
        
        yield return new WaitForSeconds(LabelColorTween.duration);
        
        Destroy(LabelColorTween);
    }
    
    /// <summary>
    /// Endless loop that moves each currency row up one slot every 2.5 s. A row at slot 3 wraps to
    /// 0, is placed there and lerps to the next slot over 1 s. Starting from token 0, soft 1, hard
    /// 2, the first pass leaves them at 1, 2 and 3. On the second pass the hard row jumps to y -51
    /// and lerps to -18.
    /// </summary>
    IEnumerator AnimateCurrencyDisplay()
    {
        // Keys are copied once because the loop writes slot values back into the dictionary as it
        // goes.
        List<GameObject> keys = new List<GameObject>(_displayObjsLocs.Keys);
        while(true)
        {
            foreach (GameObject obj in keys)
            {
                if (obj == null)
                    continue;
             
                LerpAnimation anim = obj.GetComponent<LerpAnimation>();
                if (anim == null)
                {
                    anim = obj.AddComponent<LerpAnimation>();
                }
                    
                // While an upgrade or fuel-inventory screen exists, a row stops cycling once it
                // reaches its set slot: soft 1, token 3, hard 2. Rows are matched by the container
                // names Soft, Token and Hard. A row held at 3 is skipped before the wrap, so it
                // stays at the top y.
                if ((ScreenManager.Instance.GetScreen("PerformanceUpgradeUI") != null || ScreenManager.Instance.GetScreen("VisualUpgradeUI") != null || ScreenManager.Instance.GetScreen("FuelInventoryUI")) && obj.name == "Soft" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 1 : 1))
                {
                    continue;
                }
                
                if ((ScreenManager.Instance.GetScreen("PerformanceUpgradeUI") != null || ScreenManager.Instance.GetScreen("VisualUpgradeUI") != null || ScreenManager.Instance.GetScreen("FuelInventoryUI")) && obj.name == "Token" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 3 : 3))
                {
                    continue;
                }
                
                if ((ScreenManager.Instance.GetScreen("PerformanceUpgradeUI") != null || ScreenManager.Instance.GetScreen("VisualUpgradeUI") != null || ScreenManager.Instance.GetScreen("FuelInventoryUI")) && obj.name == "Hard" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 2 : 2))
                {
                    continue;
                }   
                
                // With the car list or car details screen open, the held slots are soft 3, token 2
                // and hard 1.
                if ((ScreenManager.Instance.GetScreen("MyCarsUI") != null || ScreenManager.Instance.GetScreen("CarDetailsUI") != null) && obj.name == "Soft" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 3 : 3))
                {
                    continue;
                }   
                
                if ((ScreenManager.Instance.GetScreen("MyCarsUI") != null || ScreenManager.Instance.GetScreen("CarDetailsUI") != null) && obj.name == "Token" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 2 : 2))
                {
                    continue;
                }  
                
                if ((ScreenManager.Instance.GetScreen("MyCarsUI") != null || ScreenManager.Instance.GetScreen("CarDetailsUI") != null) && obj.name == "Hard" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 1 : 1))
                {
                    continue;
                }  
                
                // On the results screen, soft holds at 1 and hard at 2. Token is moved straight to
                // slot 3 without a lerp and held there.
                if (ScreenManager.Instance.GetScreen("ResultsUI") != null && obj.name == "Soft" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 1 : 1))
                {
                    continue;
                 }
                
                if (ScreenManager.Instance.GetScreen("ResultsUI") != null && obj.name == "Token" && _displayObjsLocs[obj] != ((Tuning.Instance.UseOnlineFuel) ? 3 : 3))
                {
                    _displayObjsLocs[obj] = ((Tuning.Instance.UseOnlineFuel) ? 3 : 3);
                    obj.transform.localPosition = new Vector3(anim.transform.localPosition.x, _Ypositions[_displayObjsLocs[obj]], anim.transform.localPosition.z);
                    continue;
                }
                
                if (ScreenManager.Instance.GetScreen("ResultsUI") != null && obj.name == "Token" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 3 : 3))
                {
                    continue;
                }
                
                if (ScreenManager.Instance.GetScreen("ResultsUI") != null && obj.name == "Hard" && _displayObjsLocs[obj] == ((Tuning.Instance.UseOnlineFuel) ? 2 : 2))
                {
                    continue;
                }
                
                // Wraps slot 3 back to 0 before moving; both sides of the condition test the same
                // bound.
                _displayObjsLocs[obj] = ((Tuning.Instance.UseOnlineFuel && _displayObjsLocs[obj] > 2) || (!Tuning.Instance.UseOnlineFuel && _displayObjsLocs[obj] > 2)) ? 0 : _displayObjsLocs[obj];
                anim.transform.localPosition = new Vector3(anim.transform.localPosition.x, _Ypositions[_displayObjsLocs[obj]], anim.transform.localPosition.z);
                // Lerps from the current slot to the next one. The index is advanced afterwards,
                // so the next pass starts where this one ends.
                anim.startPoint = anim.transform.localPosition;
                anim.endPoint = new Vector3(anim.transform.localPosition.x, _Ypositions[_displayObjsLocs[obj]+1], anim.transform.localPosition.z);
                anim.animationDuration = 1f;
                anim.BeginAnimation();
                _displayObjsLocs[obj]++;
            }
            
            yield return new WaitForSeconds(2.5f);
        }
        
    }

    /// <summary>
    /// Ignored while _backBtnEnabled is false. Otherwise OnBackClicked is sent to the active
    /// screen, and a screen without that method is not an error.
    /// </summary>
    private void OnBack(GameObject caller)
    {
        if (!_backBtnEnabled)
            return;
        
        GameObject currUI = ScreenManager.Instance.GetActiveScreen();
        if (currUI != null)
        {
            UnityEngine.Debug.LogWarning("Sending OnBackClicked");
            currUI.SendMessage("OnBackClicked", SendMessageOptions.DontRequireReceiver); 
        }
    }
    
    private void OnGetMore(GameObject caller)
    {
        ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
    }

    /// <summary>
    /// The soda manager comes from the hub in Awake, the texture path is loaded in Awake and
    /// released in OnDestroy, and Update decides the button's visibility.
    /// </summary>
    private SodaManager _soda;
    private string _sodaTexture = "ui_misc/privetor_rewards_icon";
    private GameObject _sodaBtn;
    private GameObject _sodaIcon;
    
    private void OnSodaClicked(GameObject caller)
    {
        if (_soda != null)
            _soda.ShowUI();
    }

    /// <summary>
    /// Applies the loaded texture only when both the texture and the icon exist, then sizes the
    /// icon to it.
    /// </summary>
    private void OnSodaTextureLoaded(Texture2D texture)
    {
        if (texture != null && _sodaIcon != null)
        {
            UITexture iconTex = _sodaIcon.GetComponent<UITexture>();
            if (iconTex != null)
            {
                iconTex.mainTexture = texture;
                iconTex.MakePixelPerfect();
            }
        }
    }

    private void OnDestroy()
    {
        TexturePoolManager.Instance.ReleaseTexture(_sodaTexture);
    }

    /// <summary>
    /// Removes the top bar from the persistent screens.
    /// </summary>
    private void OnDisconnect()
    {
        ScreenManager.Instance.RmvPersistentScreen("TopBarUI");
    }
    
    /// <summary>
    /// Reruns the XP animation from the stored _xp and _level.
    /// </summary>
    private void OnCloseLevelUpUI()
    {
        UpdateXp();
    }
    
    /// <summary>
    /// Opens the fuel inventory on the PVE tab; the online variant below uses PVP.
    /// </summary>
    private void OnFuelPressed()
    {
        OpenFuelScreen(FuelInventoryTab.FuelType.PVE);
    }
    
    private void OnOnlineFuelPressed()
    {
        OpenFuelScreen(FuelInventoryTab.FuelType.PVP);
    }
    
    /// <summary>
    /// Reuses an open FuelInventoryUI or opens a new one. It then passes whether the back button
    /// was hidden beforehand, so the screen can disable it again on close. Finally it sets the tab
    /// and the "topbar" source and enables the back button.
    /// </summary>
    private void OpenFuelScreen(FuelInventoryTab.FuelType fuelType)
    {
        GameObject fuelUI = ScreenManager.Instance.GetScreen("FuelInventoryUI");
        if (fuelUI == null)
        {
            fuelUI = ScreenManager.Instance.OpenScreen("FuelInventoryUI", false);
        }
        if (fuelUI != null)
        {
            FuelInventoryUI fuelScreen = fuelUI.GetComponent<FuelInventoryUI>();
            if (fuelScreen != null)
            {
                fuelScreen.SetDisableBackButtonOnClose(!IsBackButtonShown());
                fuelScreen.SetTab(fuelType);
                fuelScreen.SetSource("topbar");
                ToggleEnableBackButton(true);
            }
        }
    }
}
