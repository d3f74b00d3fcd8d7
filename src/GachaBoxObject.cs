/*
 * Drives one purchasable gacha box card in the gacha screen. Awake finds child widgets by exact
 * name. InitBox then binds a box record: it sets the name, artwork and multiplier banner, and for
 * event boxes also the featured prizes and countdown. RefreshCost decides which currency the buy
 * button shows and which selection a click reports to the owning NewGachaUI. Every texture path
 * requested from the texture pool is recorded in _loadedTextures and released in OnDestroy, while
 * Update redraws the countdown each frame for event boxes once a box is bound.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GachaBoxObject : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector through Type. EVENT boxes also get prize icons and a countdown, and
    /// BONUS boxes pick fallback art by box index.
    /// </summary>
    public enum BOX_TYPE
    {
        BONUS = 0,
        EVENT = 1
    }

    /// <summary>
    /// The currency a buy-button click commits to. RefreshCost picks it in the order tokens, then
    /// hard, then soft, and leaves Unselected when the box has no price.
    /// </summary>
    public enum Selection
    {
        SelectedHard = 0,
        SelectedSoft,
		SelectedTokens,
        Unselected
    }

    public BOX_TYPE         Type;
    public NewGachaUI       _gachaUI;

    /// <summary>
    /// Inspector defaults in seconds, overwritten from Tuning in InitBox and compared against the
    /// remaining time in UpdateTimerLabel.
    /// </summary>
    public float            _timerRedWarning = 7200.0f; // 2 Hours
    public float            _timerYellowWarning = 86400.0f; // 24 hours

    /// <summary>
    /// Seconds until the box ends, computed as EndTime minus now, and negative once that moment has
    /// passed.
    /// </summary>
    private float           _timeLeft = 0.0f;

    /// <summary>
    /// Can be assigned in the scene; when left empty, Awake looks up the child named Holder_Global.
    /// </summary>
    [HideInInspector]
    public GameObject       _globalHolder;
    private GameObject      _buyBtnHolder;
    private GameObject      _expBonusHolder;
    private GameObject      _heroCarInfoHolder;
    private GameObject      _prizeDisplayHolder;
    private GameObject      _saleBannerHolder;

    private UISprite        _clockIcon;
    private UILabel         _timerLbl;
    private UILabel         _boxNameLbl;
    private UILabel         _bannerLbl;
    private UILabel         _mutliplierLbl;
    private UILabel         _freeSpinLabel;
	
    private UIButton        _buyUIButton;
	
    private UITexture       _boxTexture;
    private UITexture       _bgTexture;
	private UITexture		_tokenTexture;
	private UITexture[]		_prizeTextures;
    
    /// <summary>
    /// One entry per LoadTexture request, repeats included, so each request gets its own
    /// ReleaseTexture call in OnDestroy.
    /// </summary>
    private List<string>    _loadedTextures = new List<string>();
	
	/// <summary>
	/// Held count of this box's token, re-read on every RefreshCost call.
	/// </summary>
	public int 				_availableTokens = 0;
	private bool 			_isHardSale = false;
    /// <summary>
    /// Latched true once the countdown stops, either because there is no end time or because time
    /// ran out, so later frames skip UpdateTimerLabel's work.
    /// </summary>
    private bool            _expired = false;

    private Selection       _selected;
    public Selection        Selected
    {
        get { return _selected; }
        // Ignored entirely when there is no owning UI or it blocks input, so the stored value
        // stays as it was. Storing Unselected does not notify the UI.
        set
        {
            if(_gachaUI == null || !_gachaUI.AllowInput)
            {
                return;
            }

            _selected = value;
            if(_selected != Selection.Unselected)
            {
                _gachaUI.SetSelectedBox(this);
            }
        }
    }
    
    /// <summary>
    /// Null until InitBox receives a non-null box, which is why Update checks it before running the
    /// timer.
    /// </summary>
    public EB.Sparx.GachaBox    _box { get; private set; }
    
    public void ToggleButton(bool enable)
    {
        _buyUIButton.isEnabled = enable;
    }

    /// <summary>
    /// Expects Awake to have run, since it writes to the widgets Awake looks up. A null box leaves
    /// everything untouched.
    /// </summary>
    public void InitBox(EB.Sparx.GachaBox box, int index)
    {
        if(box == null)
        {
            return;
        }
        
        _box = box;

        _boxNameLbl.text = _box.DisplayName;
        _boxNameLbl.color = _box.BannerColor;
        // The Tuning values replace the inspector thresholds, so edits to those fields stop
        // mattering once a box is bound.
        _timerRedWarning = Tuning.Instance.GachaRedWarningTime;
        _timerYellowWarning = Tuning.Instance.GachaYellowWarningTime;

        string iconPath = GetBoxIconPath(_box);
        // Recorded for release in OnDestroy whether or not the load has completed by then.
        _loadedTextures.Add(iconPath);
        TexturePoolManager.Instance.LoadTexture(iconPath,this,OnBoxTextureLoaded);

        string bgPath = GetBackgroundPath(_box);
        _loadedTextures.Add(bgPath);
        TexturePoolManager.Instance.LoadTexture(bgPath, this, OnBackgroundTextureLoaded);

        SetHeroCarMultiplierInfo(_box.Multiplier);
        RefreshCost();

        // Box is an event special gacha, so we want to try and show the prizes
        if(Type == BOX_TYPE.EVENT)
        {
            SetFeaturedPrizes(_box);
        }

        // Initial value only; UpdateTimerLabel recomputes it every frame for event boxes.
        _timeLeft = _box.EndTime - EB.Time.Now;

        // Tutorial components on this object are keyed by the box's Name, so tutorial steps can
        // target one specific box.
        TutorialHook hook = gameObject.GetComponent<TutorialHook>();
        if(hook != null)
        {
            hook._tutorialId = box.Name;
        }

        UITutorialArrow arrow = gameObject.GetComponent<UITutorialArrow>();
        if(arrow != null)
        {
            arrow.tutorialId = box.Name;
        }
    }

    /// <summary>
    /// The prize panel, timer label and clock icon are looked up only for EVENT boxes and stay null
    /// on BONUS boxes. The null checks in UpdateTimerLabel and SetFeaturedPrizes rely on that.
    /// </summary>
    private void Awake()
    {
        if(_globalHolder == null)
        {
            _globalHolder = EB.Util.GetObjectExactMatch(gameObject, "Holder_Global");
        }
        _boxNameLbl = EB.Util.GetObjectExactMatch(gameObject, "Label_BoxName").GetComponent<UILabel>();

        _buyBtnHolder = EB.Util.GetObjectExactMatch(gameObject, "Panel_Button");
        _buyUIButton = _buyBtnHolder.GetComponent<UIButton>();

        _expBonusHolder = EB.Util.GetObjectExactMatch(gameObject, "Bonus"); 
        _heroCarInfoHolder = EB.Util.GetObjectExactMatch(gameObject, "Panel_HeroCar");
        _bannerLbl = EB.Util.GetObjectExactMatch(_heroCarInfoHolder, "Label_HeroChance").GetComponent<UILabel>();
        _mutliplierLbl = EB.Util.GetObjectExactMatch(_heroCarInfoHolder, "Label_Multiplier").GetComponent<UILabel>();

        _saleBannerHolder = EB.Util.GetObjectExactMatch(_buyBtnHolder, "SaleBannerHard");
        _freeSpinLabel = EB.Util.GetObjectExactMatch(_buyBtnHolder, "Label_FreeSpin").GetComponent<UILabel>();

        _boxTexture = EB.Util.GetObjectExactMatch(gameObject, "Texture_GachaBox").GetComponent<UITexture>();
        _bgTexture = EB.Util.GetObjectExactMatch(gameObject, "Texture_BG").GetComponent<UITexture>();
        _tokenTexture = EB.Util.GetObjectExactMatch(_buyBtnHolder, "Texture_Token").GetComponent<UITexture>();

        // Type must already be serialized before Awake runs, because it decides which widgets are
        // fetched.
        if (Type == BOX_TYPE.EVENT)
        {
            _prizeDisplayHolder = EB.Util.GetObjectExactMatch(gameObject, "Panel_PrizeItems");
            _prizeTextures = _prizeDisplayHolder.GetComponentsInChildren<UITexture>();

            _timerLbl = EB.Util.GetObjectExactMatch(gameObject, "Label_Timer").GetComponent<UILabel>();
            _clockIcon = EB.Util.GetObjectExactMatch(gameObject, "Sprite_ClockIcon").GetComponent<UISprite>();
        }
    }

    /// <summary>
    /// Can be called again, for example after a purchase. It re-reads the token count and sale
    /// state each time and assigns the click handler with =, replacing the previous one rather than
    /// adding another.
    /// </summary>
    public void RefreshCost()
    {
        // Cost object holders
        GameObject softBtn = EB.Util.GetObjectExactMatch(_buyBtnHolder, "Sprite_IconSoft");
        GameObject hardBtn = EB.Util.GetObjectExactMatch(_buyBtnHolder, "Sprite_IconHard");
        GameObject freeSpinHolder = EB.Util.GetObjectExactMatch(_buyBtnHolder, "FreeSpinBG");
        GameObject bonusObj = EB.Util.GetObjectExactMatch(_buyBtnHolder, "Bonus");

        _availableTokens = FastGachaManager.Instance.GetTokenCount(_box.Token);
        _isHardSale = _box.HardCurrency.IsOnSale;

        // The sale banner first follows the hard-currency sale flag whatever branch runs; only the
        // hard branch sets it again.
        NGUITools.SetActive(_saleBannerHolder, _isHardSale);
        // The button is reactivated first, so a box that had no price before shows up again once
        // it has one. Only the final branch hides it.
        NGUITools.SetActive(_buyBtnHolder, true);
        Selection targetSelection = Selection.Unselected;

        //Order of what to display, tokens > hardcurrency > softcurrency
        if (_availableTokens > 0 && _box.Tokens.Cost > 0)
        {
            EB.UIUtils.SetLabelContents(_buyBtnHolder, "Amount", "X" + _availableTokens.ToString());

            NGUITools.SetActive(_tokenTexture.gameObject, true);
            NGUITools.SetActive(freeSpinHolder, true);
            NGUITools.SetActive(bonusObj, false);
            NGUITools.SetActive(softBtn, false);
            NGUITools.SetActive(hardBtn, false);				

            string tokeniconPath = GetFreeSpinTokenIconPath(_box);
            _loadedTextures.Add(tokeniconPath);
            // Each pass through this branch adds another path to _loadedTextures, so repeated
            // refreshes add matching releases at destroy.
            TexturePoolManager.Instance.LoadTexture(tokeniconPath, this, OnTokenTextureLoaded);

            targetSelection = Selection.SelectedTokens;
        }
        else if(_box.HardCurrency.Cost > 0)
        {
            _isHardSale = _box.HardCurrency.IsOnSale;
            _freeSpinLabel.text = string.Empty;
            // On sale, Amount shows the sale price and LabelCostSale the regular one. For example,
            // Cost 100 and Sale 80 show 80 with 100 beside it.
            EB.UIUtils.SetLabelContents(_buyBtnHolder, "Amount", (_isHardSale ? _box.HardCurrency.Sale : _box.HardCurrency.Cost).ToString());
            EB.UIUtils.SetLabelContents(_buyBtnHolder, "LabelCostSale", _box.HardCurrency.Cost.ToString());
            NGUITools.SetActive(_saleBannerHolder, _isHardSale);

            NGUITools.SetActive(softBtn, false);
			NGUITools.SetActive(_tokenTexture.gameObject, false);
            NGUITools.SetActive(freeSpinHolder, false);				
            NGUITools.SetActive(bonusObj, true);
            NGUITools.SetActive(hardBtn, true);

            targetSelection = Selection.SelectedHard;
        }
        else if (_box.SoftCurrency.Cost > 0)
        {
            _freeSpinLabel.text = string.Empty;
            EB.UIUtils.SetLabelContents(_buyBtnHolder, "Amount", _box.SoftCurrency.Cost.ToString());
            NGUITools.SetActive(softBtn, true);
			NGUITools.SetActive(_tokenTexture.gameObject, false);			
            NGUITools.SetActive(freeSpinHolder, false);				
            NGUITools.SetActive(bonusObj, false);
            NGUITools.SetActive(hardBtn, false);

            targetSelection = Selection.SelectedSoft;
        }
        else
        {
            // No price in any currency hides the button, and targetSelection stays Unselected.
            NGUITools.SetActive(_buyBtnHolder, false);
        }

        SetupXp();

        // The closure captures targetSelection from this call, so a click reports the currency
        // chosen at the latest refresh. The tutorial event fires first, even when the Selected
        // setter then ignores the click.
        UIEventListener.Get(_buyBtnHolder).onClick = delegate(GameObject ignored)
        {
            EB.Sequence.Component.Activate(this.gameObject, "OnTutorialBoxClicked", typeof(SequenceEvent_GameEvent));

            Selected = targetSelection;
        };
    }

    /// <summary>
    /// XP comes from whichever source is checked first: held tokens, then a hard price, then a soft
    /// price. With none of these the label reads +0. Premium members then see the value count up to
    /// the boosted amount.
    /// </summary>
    private void SetupXp()
    {
        string label = EB.Localizer.GetString("ID_UI_HUD_BONUS");

        bool hasPremiumMembership = PremiumAccountManager.Instance.IsMember();

        int xp = 0;

        UILabel xpBonusLabel = EB.Util.FindComponent<UILabel>(_expBonusHolder);


        if (_availableTokens > 0)
        {
            xp = _box.Tokens.Xp;
        }
        else if (_box.HardCurrency.Cost > 0)
        {
            xp = _box.HardCurrency.Xp;
        }
        else if (_box.SoftCurrency.Cost > 0)
        {
            xp = _box.SoftCurrency.Xp;
        }

        // Set label to base XP value
        xpBonusLabel.text = label + " +" + xp;

        if (hasPremiumMembership)
        {
            // Worked example: with PremiumAccountXpBonus 0.25 and xp 40, the multiplier is 1.25
            // and premiumXp is 50.
            float premiumMultiplier = 1.0f + Tuning.Instance.PremiumAccountXpBonus;
            int premiumXp = Mathf.RoundToInt(premiumMultiplier * xp);

            // When the animation is complete show the glow
            EB.Action<UILabel> glowFinished = EB.SafeAction.Wrap<UILabel>(this, (UILabel l) => { GlowText(l, premiumXp.ToString(), true); });

            // Animate the actual text
            AnimateText.Do(xpBonusLabel, xp, premiumXp, label + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, glowFinished);
        }
    }

    private void Update()
    {
        // BONUS boxes never run the timer, and event boxes wait until InitBox has bound a box.
        if(Type == BOX_TYPE.EVENT && _box != null)
        {
            UpdateTimerLabel();
        }
    }

    private void UpdateTimerLabel()
    {
        if(_expired || _timerLbl == null || _clockIcon == null)
        {
            return;
        }
        // An EndTime of -1 hides the timer and clock and latches _expired, so such a box never
        // counts down.
        if(_box.EndTime == -1)
        {
            NGUITools.SetActive(_timerLbl.gameObject, false);
            NGUITools.SetActive(_clockIcon.gameObject, false);
            _expired = true;
            return;
        }

        _timeLeft = _box.EndTime - EB.Time.Now;

        int secondsInDay = 86400;

        // Worked example: 93784 seconds left gives 1 day, and the remaining 7384 seconds (2 h 3 m
        // 4 s) are passed to FormatTime.
        int days = Mathf.RoundToInt(_timeLeft) / secondsInDay;
        string hours = EB.Localizer.FormatTime(Mathf.RoundToInt(_timeLeft) % secondsInDay, true);

        _timerLbl.text = EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_EXPIRE", new object[]{days, hours});

        // On expiry the label and button are updated and the UI is refreshed once, and _expired
        // stops later frames. The colour step below still runs this frame, and since negative time
        // is under the red threshold the label turns red.
        if(_timeLeft < 0.0f)
        {
            _timerLbl.text = "ID_UI_BEGINNERSALE_EXPIRED";
            NGUITools.SetActive(_buyBtnHolder, false);
            _expired = true;

            _gachaUI.RefreshInfo(false);
        }

        // Red is checked first. For example, with thresholds of 2 h and 24 h, 1 h left is red, 3 h
        // is yellow and 25 h is green.
        if(_timeLeft < _timerRedWarning)
        {
            _timerLbl.color = Color.red;
            _clockIcon.color = Color.red;
        }
        else if(_timeLeft < _timerYellowWarning)
        {
            _timerLbl.color = Color.yellow;
            _clockIcon.color = Color.yellow;
        }
        else
        {
            _timerLbl.color = Color.green;
            _clockIcon.color = Color.green;
        }
    }

    private void SetHeroCarMultiplierInfo(int multiplierValue)
    {
        // Without banner text, the panel shows the chance hint and multiplier and is hidden when
        // the multiplier is 0 or less. With banner text, the panel shows that text and a blank
        // multiplier, and its active state is left as it was.
        if (string.IsNullOrEmpty(_box.BannerText))
        {
            _bannerLbl.text = "ID_UI_GACHA_CHANCE_HINT";
            _mutliplierLbl.text = "x" + multiplierValue.ToString();
            NGUITools.SetActive(_heroCarInfoHolder, multiplierValue > 0);
        }
        else
        {
            _bannerLbl.text = _box.BannerText;
            _mutliplierLbl.text = string.Empty;    
        }


        GameObject stampHolder = EB.Util.GetObjectExactMatch(_heroCarInfoHolder, "Holder_Stamp");
        // The stamp shows only on bonus boxes that have no custom banner text.
        NGUITools.SetActive(stampHolder, Type == BOX_TYPE.BONUS && string.IsNullOrEmpty(_box.BannerText));    
    }

    private void SetFeaturedPrizes(EB.Sparx.GachaBox box)
    {
        if(_prizeDisplayHolder == null)
        {
            return;
        }

        // Slots past the prize count, or holding a null prize, are hidden. Loaded textures go to
        // slots in arrival order, not by index, so if loads complete out of order the slots differ
        // from FeaturedPrizes order.
        for(int c = 0; c < _prizeTextures.Length; ++c)
        {
            if(c < box.FeaturedPrizes.Count && box.FeaturedPrizes[c] != null)
            {
                string texturePath = EB.Sparx.Hub.Instance.RedeemerManager.GetTextureName(box.FeaturedPrizes[c]);
                _loadedTextures.Add(texturePath);
                TexturePoolManager.Instance.LoadTexture(texturePath,this,OnPrizeTextureLoaded);
            }
            else
            {
                NGUITools.SetActive(_prizeTextures[c].gameObject, false);
            }
        }
    }

    private void GlowText(UILabel label, string labelText = null, bool scaleGlow = false)
    {
        if(label == null)
        {
            return;
        }

        // The glow is a temporary clone placed over the label under the same parent; the original
        // label is not changed.
        GameObject origTextObj = label.gameObject;

        // Create the glow and position it
        GameObject textGlowObj = Instantiate(origTextObj) as GameObject;
        textGlowObj.name = origTextObj.name + "GlowClone";
        textGlowObj.transform.parent = origTextObj.transform.parent;
        textGlowObj.transform.localPosition = origTextObj.transform.localPosition;
        textGlowObj.transform.localScale = origTextObj.transform.localScale;
        textGlowObj.transform.localRotation = origTextObj.transform.localRotation;

        // If the text needs to be updated, do so
        if(labelText != null)
        {
            textGlowObj.GetComponent<UILabel>().text = labelText;
        }

        // Remove the copied tweeners
        UITweener[] tweenClearers = textGlowObj.GetComponents<UITweener>();
        foreach (UITweener tween in tweenClearers)
        {
            Destroy(tween);
        }

        // If required, add the scale tweener
        if (scaleGlow)
        {
            // Grows the clone from its current scale to 2.5 times that over 0.4 seconds, matching
            // the fade below.
            TweenScale glowScaler = textGlowObj.AddComponent<TweenScale>();
            glowScaler.from = textGlowObj.transform.localScale * 1.0f;
            glowScaler.to = textGlowObj.transform.localScale * 2.5f;
            glowScaler.duration = 0.4f;
            glowScaler.enabled = true;   
        }
        
        // Add the alpha tweener
        TweenAlpha glowAlpha = textGlowObj.AddComponent<TweenAlpha>();
        glowAlpha.from = 1.0f;
        glowAlpha.to = 0.0f;
        glowAlpha.duration = 0.4f;
        glowAlpha.enabled = true;

        // Add the completion call back to destroy the object
        glowAlpha.onFinished = EB.SafeAction.Wrap<UITweener>(glowAlpha, (UITweener tween) => { GameObject.Destroy(tween.gameObject); });
    }

    private void OnDestroy()
    {
        // Releases every path recorded by InitBox, RefreshCost and SetFeaturedPrizes, once per
        // recorded request.
        UnloadTextures(_loadedTextures);
    }

    private void OnPrizeTextureLoaded(Texture2D texture)
    {
        if(_prizeTextures == null || texture == null)
        {
            return;
        }
        // Fills the first slot that still has no texture, so each arriving texture takes the next
        // empty slot.
        foreach(UITexture prizeTexture in _prizeTextures)
        {
            if ( prizeTexture.mainTexture == null )
            {
                prizeTexture.mainTexture = texture;
                break;
            }
        }
    }
	
    private void OnTokenTextureLoaded(Texture2D texture)
    {
        if(texture == null || _tokenTexture == null)
        {
            return;
        }
        _tokenTexture.mainTexture = texture;
    }
	
    private void OnBackgroundTextureLoaded(Texture2D texture)
    {
        if(texture == null || _bgTexture == null)
        {
            return;
        }
        _bgTexture.mainTexture = texture;
    }

    private void OnBoxTextureLoaded(Texture2D texture)
    {
        if(texture == null || _boxTexture == null)
        {
            return;
        }
        _boxTexture.mainTexture = texture;
    }    
    private void UnloadTextures(List<string> textures)
    {
        foreach(string texturePath in textures)
        {
            TexturePoolManager.Instance.ReleaseTexture(texturePath);
        }
    }

    private string GetFreeSpinTokenIconPath(EB.Sparx.GachaBox box)
    {
        // A token image set on the box wins; otherwise a shared default icon is used.
        if(!string.IsNullOrEmpty(box.TokenImage))
        {
            return box.TokenImage;
        }
		
        return "ui_gacha/free_gagha_spin_black";
    }

    private string GetBoxIconPath(EB.Sparx.GachaBox box)
    {
        if(!string.IsNullOrEmpty(box.ClosedImage))
        {
            return box.ClosedImage;
        }

        // Bonus boxes fall back to art named by their index, and event boxes share the index 0
        // art.
        if(Type == BOX_TYPE.BONUS)
        {
            return "ui_gacha/Gacha_Box_"+box.Index;
        }

        return "ui_gacha/Gacha_Box_0"; 
    }

    private string GetBackgroundPath(EB.Sparx.GachaBox box)
    {
        if(!string.IsNullOrEmpty(box.BackgroundImage))
        {
            return box.BackgroundImage;
        }
        if(Type == BOX_TYPE.BONUS)
        {
            // Worked example: a bonus box with index 2 and no BackgroundImage gets the silver art,
            // and any index outside 0–3 gets gold.
            switch(box.Index)
            {
                case 3:
                    return "ui_gacha/gacha_img_gold";
                case 2:
                    return "ui_gacha/gacha_img_silver";
                case 1:
                    return "ui_gacha/gacha_img_bronze";
                case 0:
                    return "ui_gacha/gacha_img_black";
                default:
                    return "ui_gacha/gacha_img_gold";
            }
        }

        return "ui_gacha/gacha_img_event_default";
    }
}
