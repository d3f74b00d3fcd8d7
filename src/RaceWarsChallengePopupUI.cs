/*
 * Runs a Race Wars challenge popup that sets the local player's current car against the first
 * listed opponent. The player picks a nitrous bonus, pays with online fuel or jerry cans, and then
 * either starts the race or backs out. Awake reads challenge and player state from RaceWarsManager
 * and Profile, fills the labels, pushes every panel 1000 units off screen and starts
 * DoOpenAnimations, which slides the panels back and only then allows input. Click handlers change
 * _selectedBonus and call UpdateScreen to redraw the widgets. Leaving always goes through
 * DoCloseAnimations, which ends in StartRace or Close.
 */
using UnityEngine;
using System.Collections;
using EB.Sparx;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Awake and Update are Unity messages; the private click and screen handlers have no callers
/// inside this class, so they are reached by message name from outside it.
/// </summary>
public class RaceWarsChallengePopupUI : MonoBehaviour 
{
    /// <summary>
    /// The integer value plus one is each bonus's fuel cost wherever it is used: 1 for NITROUS, 2
    /// for DOUBLE_NITROUS, 3 for SUPER_NITROUS. OnRaceClicked and UpdateFuelDisplay depend on this
    /// order, and telemetry uses the lowercased names.
    /// </summary>
    public enum SELECTED_BONUS 
    {
        NITROUS = 0,
        DOUBLE_NITROUS,
        SUPER_NITROUS
    }

    /// <summary>
    /// Base timing for the open sequence; each step uses a fraction of it (fader 0.3,
    /// player/opponent slide 0.375, footer 0.4). DoCloseAnimations overwrites it with 0.25, so it
    /// stays shortened on this instance afterwards.
    /// </summary>
    public float _animationDuration = 1.25f;
    /// <summary>
    /// Gap in seconds between open and close steps; the footer panels are staggered by half of it,
    /// 0.125 s with the default.
    /// </summary>
    public float _animationDelay = 0.25f;
    /// <summary>
    /// Applied as the localScale of the player and opponent UITextures whenever a thumbnail loads,
    /// whether cached or stock.
    /// </summary>
    private Vector3 _textureScale = new Vector3(497f, 248f, 1f);

    public GameObject _headerHolder;
    public GameObject _playerHolder;
    public GameObject _opponentHolder;
    public GameObject _infoHolder;
    public GameObject _raceBtnHolder;
    public GameObject _fuelHolder;
    public GameObject _nitrousHolder;
    public GameObject _difficultyHolder;
    public GameObject _separatorHolder;
    public GameObject _difficultyArrow;
    /// <summary>
    /// Found by name in Awake and moved off screen there; DoOpenAnimations slides these children in
    /// one by one, while DoCloseAnimations moves their parent holders instead.
    /// </summary>
    private GameObject _streakDisplay;
    private GameObject _raceTypeDisplay;
    private GameObject _rewardDisplay;
    private GameObject _fuelDisplay;
    private GameObject _jCansDisplay;
    private GameObject _refillBtn;
    private GameObject _eliteLabelHolder;
    
    public AudioEvent _challengeAudioEvent;
    private AudioEmitter _audioEmitter;

    private const string BG_TEXTURE_NAME_SELECTED = "Customize_Tray_Button_Selected";
    private const string BG_TEXTURE_NAME_UNSELECTED = "Customize_Tray_Button";
    private const string BG_TEXTURE_NAME_DISABLED = "PerformanceScr_Level_Flipboard";
    
    /// <summary>
    /// Tints for the fuel slots the selected bonus will use: the available color when current fuel
    /// plus jerry cans covers the slot, the other one when it does not.
    /// </summary>
    public Color _fuelAvailableColor;
    public Color _fuelNotAvailableColor;
    /// <summary>
    /// Settings for the label copy that GlowText makes, which grows from the start to the end scale
    /// multiplier and fades from the start to the end alpha over this duration; the duration also
    /// sets the speed of the counting text animations.
    /// </summary>
    public float _textGlowDurationSecs = 0.3f;
    public float _textGlowScaleStart = 1f;
    public float _textGlowScaleEnd = 2f;
    public float _textGlowAlphaStart = 1f;
    public float _textGlowAlphaEnd = 0.0f;
    
    /// <summary>
    /// Cleared at the end of Awake, which does the first refresh itself, so that only later
    /// OnOpenScreen messages refresh the widgets.
    /// </summary>
    private bool _firstLoad = true;
    
    /// <summary>
    /// Changed only by the three nitrous click handlers; read by the update methods,
    /// SetSelectedBonus, telemetry and OnRaceClicked.
    /// </summary>
    private SELECTED_BONUS _selectedBonus = SELECTED_BONUS.NITROUS;
    
    private GameObject _regularNosBtn;
    private GameObject _doubleNosBtn;
    private GameObject _superNosBtn;
    /// <summary>
    /// True when the recipe's engine upgrade entry 7 is not -1; when false, UpdateNitrousDisplay
    /// disables every bonus button.
    /// </summary>
    private bool _nitrousInstalled = false;
    
    private GoalProgressPanel _goalProgressUi;
    private ItemDeliveredPanelUI _itemDeliveredUi;
    
    private RaceWarsManager.ChallengeInfo _challengeInfo;
    private RaceWarsManager.RaceWarsPlayerInfo _playerInfo;
    private RaceWarsManager.RaceWarsOpponent _opponentInfo;

    private UITexture _playerTexture;
    private UITexture _opponentTexture;

    // Texture paths for asset pool
    private string _playerTexturePath;
    /// <summary>
    /// Both paths are replaced by the stock thumbnail path when the cached file fails to load, so
    /// Close releases whichever path was loaded last.
    /// </summary>
    private string _opponentTexturePath;

    /// <summary>
    /// Shown in the labels and divided as opponent over player in UpdateDifficultyDisplay.
    /// </summary>
    private int _playerPI;
    private int _opponentPI;

    /// <summary>
    /// Jerry cans the selected bonus would need beyond current fuel. UpdateFuelDisplay writes it
    /// and UpdateJerryCanCounter reads it, so UpdateScreen must call them in that order.
    /// </summary>
    private int _jCansNeeded = 0;
    
    /// <summary>
    /// Normalized difficulty from UpdateDifficultyDisplay, where 0 and 1 mark the two ends of the
    /// arrow's range. It is also sent in telemetry and compared with the warning threshold in
    /// OnRaceClicked.
    /// </summary>
    private float _challengeDifficulty;
    public float ChallengeDifficulty
    {
        get { return _challengeDifficulty; }
    }

    /// <summary>
    /// Gate for every click handler and for the gamepad race button. It is false during the open
    /// and close animations and is set true only when DoOpenAnimations reaches its end.
    /// </summary>
    private bool _allowInput = false;

    /// <summary>
    /// Set in Awake from ownership of the Super NOS DLC; when true, the nitrous panel shows Super
    /// NOS and every bonus click is ignored.
    /// </summary>
    private bool _pinkSlipSNOS;

    // Use this for initialization
    void Awake()
    {
        // Camera input stays off for as long as the popup is open; Close turns it back on.
        UICameraController.Instance.ToggleEnableInput(false);
        _audioEmitter = EB.Util.FindComponent<AudioEmitter>(gameObject);
        
        _challengeInfo = RaceWarsManager.Instance.RWChallengeInfo;

        _playerInfo = RaceWarsManager.Instance.PlayerInfo;

        // Challenging first opponent for now...
        _opponentInfo = (_challengeInfo != null && _challengeInfo.currOpponents != null) ? _challengeInfo.currOpponents.FirstOrDefault() : null;

        if(_challengeInfo == null || _opponentInfo == null)
        {
            // The error popup only closes the screen when its button is pressed; Awake stops here
            // and Update is disabled meanwhile.
            ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", (PopupScript.CALLBACK_BUTTON callbackButton) =>
            {
                Close();
            });
            enabled = false;
            return;
        }

        // Store this until challenge is over
        RaceWarsManager.Instance.CurrentOpponent = _opponentInfo;

		_challengeInfo.challengeActive = true;
        _challengeInfo.wasChallengeDisplayed = true;  // Stop the screen from auto-polling

		if( _challengeInfo.challengeDisplayedTime == 0 )
		{
            _challengeInfo.SetChallengeDisplayedTimeNow();
		}

        // Fill out info
        UILabel streakVal = EB.Util.GetObjectExactMatch(_infoHolder, "Label_StreakValue").GetComponent<UILabel>();
        streakVal.text = _playerInfo.currentStreak.ToString();

        UISprite raceTypeVal = EB.Util.GetObjectExactMatch(_infoHolder, "Sprite_RaceType").GetComponent<UISprite>();
        // Drag races get the drag icon; every other track type shows the drift icon.
        raceTypeVal.spriteName = _opponentInfo.raceType == CarManager.TrackType.DRAG ? "map_icon_drag" : "map_icon_drift";
        raceTypeVal.MakePixelPerfect();
        raceTypeVal.transform.localScale = raceTypeVal.transform.localScale * 0.5f; // Make it smaller
        
        UILabel rewardVal = EB.Util.GetObjectExactMatch(_infoHolder, "Label_Ep").GetComponent<UILabel>();
        rewardVal.text = _opponentInfo.eventPointScore.ToString();

        // Player Holder
        UILabel playerUserName = EB.Util.GetObjectExactMatch(_playerHolder, "Label_PlayerName").GetComponent<UILabel>();
        // Falls back to a localization key when the local user has no name. The opponent label
        // below does the same when the user lookup returns null or the user has no name.
        playerUserName.text = (EB.Sparx.Hub.Instance.LoginManager.LocalUser.HasName) ? 
            EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name : "ID_UI_HUD_YOU";

        _eliteLabelHolder = EB.Util.GetObjectExactMatch(_playerHolder, "Holder_Elite");
        NGUITools.SetActive(_eliteLabelHolder, false);
        
        UILabel playerCarName = EB.Util.GetObjectExactMatch(_playerHolder, "Label_PlayerCar").GetComponent<UILabel>();
        playerCarName.text = CarDB.GetCarMetaData(Profile.Instance.Recipe.Name).friendlyName.ToUpper();

        UILabel playerPI = EB.Util.GetObjectExactMatch(_playerHolder, "Label_PlayerPI").GetComponent<UILabel>();
        // The PI is computed from the recipe rather than stored, and BonusSelectedTelemetry calls
        // the same helper again.
        _playerPI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
        playerPI.text = _playerPI.ToString();
        
        _playerTexture = EB.Util.GetObjectExactMatch(_playerHolder, "Texture_Player").GetComponent<UITexture>();
        // Cached thumbnail in persistent data, named from the local user id, active car id and
        // visual upgrade string. If it fails to load, OnPlayerTextureLoaded switches to the stock
        // image.
        _playerTexturePath = "file://" + Application.persistentDataPath + "/CarThumb_" + 
            EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value.ToString() + "_" + 
            Profile.Instance.ActiveCarId + "_" + Profile.Instance.Recipe.GetVisualUpgradeString() + "_rw.jpg";
        TexturePoolManager.Instance.LoadTexture(_playerTexturePath, this, OnPlayerTextureLoaded);
        
        // Opponent Holder
        EB.Sparx.User opponentUser = EB.Sparx.Hub.Instance.UserManager.GetUser(
            _opponentInfo.carRecord.ToHashtable() as System.Collections.Hashtable);

        // The opponent user is looked up from its car record converted to a Hashtable; a null
        // result falls back to the opponent name key.
        UILabel opponentUserName = EB.Util.GetObjectExactMatch(_opponentHolder, "Label_OpponentName").GetComponent<UILabel>();
        opponentUserName.text = (opponentUser != null && opponentUser.HasName) ? opponentUser.Name : "ID_UI_HUD_OPPONENT";
        
        UILabel opponentCarName = EB.Util.GetObjectExactMatch(_opponentHolder, "Label_OpponentCar").GetComponent<UILabel>();
        opponentCarName.text = CarDB.GetCarMetaData(_opponentInfo.carRecord.recipe.Name).friendlyName.ToUpper();

        UILabel opponentPI = EB.Util.GetObjectExactMatch(_opponentHolder, "Label_OpponentPI").GetComponent<UILabel>();
        _opponentPI = _opponentInfo.opponentPI;
        opponentPI.text = _opponentPI.ToString();

        GameObject nosSprite2 = EB.Util.GetObjectExactMatch(_opponentHolder, "Sprite_\u0010Nos");
        // The opponent's NOS icon is visible only when the opponent runs double NOS; alpha 0 hides
        // it without deactivating the object.
        if (nosSprite2 != null)
        {
            UISprite nosIcon = nosSprite2.GetComponent<UISprite>();
            nosIcon.alpha = _opponentInfo.doubleNOS == true ? 1f : 0f;
        }
        
        _opponentTexture = EB.Util.GetObjectExactMatch(_opponentHolder, "Texture_Opponent").GetComponent<UITexture>();
        // The opponent thumbnail name also starts with the local user's id, followed by the
        // opponent car's id and visual upgrade string.
        _opponentTexturePath = "file://" + Application.persistentDataPath + "/CarThumb_" + 
            EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value.ToString() + "_" + 
            _opponentInfo.carRecord.carId + "_" + 
            _opponentInfo.carRecord.recipe.GetVisualUpgradeString() + "_rw.jpg";
        TexturePoolManager.Instance.LoadTexture(_opponentTexturePath, this, OnOpponentTextureLoaded);
            
        // Button Holder
        
        UILabel streakProgressLbl = EB.Util.GetObjectExactMatch(_raceBtnHolder, "Label_Streak").GetComponent<UILabel>();
        // Shows progress within each group of three: a streak of 7 gives 1, and a streak of 9
        // gives 0.
        streakProgressLbl.text = EB.Localizer.Format("ID_UI_CHALLENGE_PROGRESS",  
            ((int)RaceWarsManager.Instance.PlayerInfo.currentStreak) % 3);
        
        // Nitrous Holder
        _nitrousInstalled = Profile.Instance.Recipe._engineUpgradeList[7] != -1;
        
        _regularNosBtn = EB.Util.GetObjectExactMatch(_nitrousHolder, "Button_NOS");
        _doubleNosBtn = EB.Util.GetObjectExactMatch(_nitrousHolder, "Button_DoubleNOS");
        _superNosBtn = EB.Util.GetObjectExactMatch(_nitrousHolder, "Button_SuperNOS");
        
        _streakDisplay = EB.Util.GetObjectExactMatch(_infoHolder, "StreakDisplay");
        _raceTypeDisplay = EB.Util.GetObjectExactMatch(_infoHolder, "RaceTypeDisplay");
        _rewardDisplay = EB.Util.GetObjectExactMatch(_infoHolder, "RewardDisplay");
        _fuelDisplay = EB.Util.GetObjectExactMatch(_fuelHolder, "FuelDisplay");
        _jCansDisplay = EB.Util.GetObjectExactMatch(_fuelHolder, "JerryCanDisplay");
        _refillBtn = EB.Util.GetObjectExactMatch(_fuelHolder, "Button_Refill");
        
        // Shift everything off screen for intro animations
        _headerHolder.transform.localPosition = _headerHolder.transform.localPosition + (Vector3.right * 1000f);
        // Each offset direction here must match the vector DoOpenAnimations subtracts for the same
        // object, or the panel will not return to its place. For example, the player holder moves
        // to x-1000 here and is tweened back to x+1000 of that position on open.
        _playerHolder.transform.localPosition = _playerHolder.transform.localPosition + (Vector3.left * 1000f);
        _opponentHolder.transform.localPosition = _opponentHolder.transform.localPosition + (Vector3.right * 1000f);
        _nitrousHolder.transform.localPosition = _nitrousHolder.transform.localPosition + (Vector3.down * 1000f);
        _raceBtnHolder.transform.localPosition = _raceBtnHolder.transform.localPosition + (Vector3.right * 1000f);
        _difficultyHolder.transform.localPosition = _difficultyHolder.transform.localPosition + (Vector3.down * 1000f);
        _separatorHolder.transform.localPosition = _separatorHolder.transform.localPosition + (Vector3.down * 1000f);
        _streakDisplay.transform.localPosition = _streakDisplay.transform.localPosition + (Vector3.right * 1000f);
        _raceTypeDisplay.transform.localPosition = _raceTypeDisplay.transform.localPosition + (Vector3.right * 1000f);
        _rewardDisplay.transform.localPosition = _rewardDisplay.transform.localPosition + (Vector3.right * 1000f);
        _fuelDisplay.transform.localPosition = _fuelDisplay.transform.localPosition + (Vector3.left * 1000f);
        _jCansDisplay.transform.localPosition = _jCansDisplay.transform.localPosition + (Vector3.left * 1000f);
        _refillBtn.transform.localPosition = _refillBtn.transform.localPosition + (Vector3.left * 1000f);
        
        // These shared panels stay hidden while the popup is open. Only OnBackClicked shows them
        // again; StartRace and Close do not call the toggles.
        _goalProgressUi = EB.Util.FindComponent<GoalProgressPanel>(ScreenManager.Instance.gameObject);
        _itemDeliveredUi = EB.Util.FindComponent<ItemDeliveredPanelUI>(ScreenManager.Instance.gameObject);

        if(_goalProgressUi != null)
        {
            _goalProgressUi.ToggleProgressUI(false);
        }

        if(_itemDeliveredUi != null)
        {
            _itemDeliveredUi.ToggleItemDeliveredUI(false);
        }
        
        // Bring popup to the front
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -200f);
        
        // Fires the sequence game event for the popup start before the open animations begin.
        EB.Sequence.Component.Activate(this.gameObject, "OnRaceWarsChallengePopupUIStart", typeof(SequenceEvent_GameEvent));
        
        // Run open animations 
        StartCoroutine(DoOpenAnimations());

        _pinkSlipSNOS = Profile.DlcItemOwned(Profile.DLC_TYPE.SUPER_NOS);

        if(_firstLoad == true) _firstLoad = false;

        // First draw of the bonus, difficulty and fuel widgets, with NITROUS selected by default.
        UpdateScreen();
    }
    
    /// <summary>
    /// Message handler that redraws the widgets when the screen is opened again after Awake, so
    /// fuel and inventory counts are read anew.
    /// </summary>
    void OnOpenScreen()
    {
        if(_firstLoad == false)
        {
            UpdateScreen();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The gamepad activate button goes through OnRaceClicked, so it does nothing until
        // _allowInput is set.
        if(FastGamepad.ActivateButtonPressed())
        {
            OnRaceClicked();
        }

        // When the challenge timer reaches zero, the popup closes itself without close animations
        // and regardless of _allowInput.
        if(_challengeInfo.GetChallengeTimeRemaining() <= 0f)
        {
            Close();
        }
    }
    
    /// <summary>
    /// The order matters because UpdateFuelDisplay sets _jCansNeeded for UpdateJerryCanCounter.
    /// usedJcan is true only after a refill, and it makes the jerry-can count animate down by one
    /// instead of being set at once.
    /// </summary>
    void UpdateScreen(bool usedJcan = false)
    {
        UpdateNitrousDisplay();
        UpdateDifficultyDisplay();
        UpdateFuelDisplay();
        UpdateJerryCanCounter(usedJcan);
    }

    /// <summary>
    /// Skips playback without error when either the emitter or the event is missing.
    /// </summary>
    void PlayAudioEvent(AudioEvent audioEvent)
    {
        if(_audioEmitter != null && audioEvent != null)
        {
            _audioEmitter.Play(audioEvent);
        }
    }
    
    /// <summary>
    /// The requested state is forced off when online fuel is already full, so refilling is offered
    /// only with at least one can and room for fuel. When enabled, the background is set to alpha
    /// 0.75 and its collider accepts clicks; when disabled, the icon and count fade to 0.12.
    /// </summary>
    void ToggleRefillBtn(bool enable)
    {
        enable = (enable == true && Profile.Instance.IsOnlineFuelFull == false) ? true : false;

        GameObject fuelBg = EB.Util.GetObjectExactMatch(_fuelHolder, "BG");
        if(fuelBg != null)
        {
            UISprite fuelBgSprite = fuelBg.GetComponent<UISprite>();
            BoxCollider fuelBgCollider = fuelBg.GetComponent<BoxCollider>();
            fuelBgSprite.alpha = enable == true ? 0.75f : 1f;
            fuelBgCollider.enabled = enable;
        }

        GameObject fuelIcon = EB.Util.GetObjectExactMatch(_fuelHolder, "Fuel_Icon");
        if(fuelIcon != null)
        {
            UISprite fuelIconSprite = fuelIcon.GetComponent<UISprite>();
            fuelIconSprite.alpha = enable == true ? 1f : 0.12f;
        }

        UILabel jCansLbl = EB.Util.GetObjectExactMatch(_jCansDisplay, "Label_JerryCans").GetComponent<UILabel>();
        if(jCansLbl != null)
        {
            jCansLbl.alpha = enable == true ? 1f : 0.12f;
        }
    }
    
    /// <summary>
    /// Only ever turns a RaceManager flag on. NITROUS leaves both flags as they are.
    /// </summary>
    void SetSelectedBonus()
    {
        switch(_selectedBonus)
        {
            case SELECTED_BONUS.NITROUS:
                break;
            case SELECTED_BONUS.DOUBLE_NITROUS:
                RaceManager.Instance.EnableDoubleNOS = true;
                break;
            case SELECTED_BONUS.SUPER_NITROUS:
                RaceManager.Instance.EnableSuperNOS = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// When the warning popup opens, it is given this screen as its parent. If it cannot be opened
    /// or has no RaceWarsWarningUI, the close animations run at once and end by starting the race.
    /// </summary>
    void OpenWarningPopup()
    {
        GameObject ui = ScreenManager.Instance.OpenPopup("RaceWarsWarningUI", true);
        if (ui != null)
        {
            RaceWarsWarningUI warning = ui.GetComponent<RaceWarsWarningUI>();
            if (warning != null)
            {
                warning.SetParentScreen(gameObject);
            }
            else
            {
                StartCoroutine(DoCloseAnimations());
            }
        }
        else
        {
            StartCoroutine(DoCloseAnimations());
        }
    }

    /// <summary>
    /// True when current online fuel is at least minRequired.
    /// </summary>
    bool CheckOnlineFuel (int minRequired)
    {
        return Profile.Instance.OnlineFuel < minRequired ? false : true;
    }

    /// <summary>
    /// Applies the bonus, records the race start, picks the next track and sends telemetry. It then
    /// points the main camera straight down from height 400 before the track-loading sequence
    /// event, and closing every screen, persistent ones included, removes this popup without going
    /// through Close.
    /// </summary>
    public void StartRace()
    {
        if(_challengeInfo != null)
        {
            SetSelectedBonus();
            _challengeInfo.SetRaceStarted();
            
            RaceWarsManager.Instance.SetNextRacewarsTrack();
            
            // The event name ends with the lowercased enum name, for example
            // custom/racewars_double_nitrous.
            BonusSelectedTelemetry(_selectedBonus.ToString().ToLower());
            
            Camera.mainCamera.transform.position = new Vector3(Camera.mainCamera.transform.position.x, 400f, Camera.mainCamera.transform.position.z);
            Camera.mainCamera.transform.eulerAngles = new Vector3(90f, -90f, 0f);

            EB.Sequence.Component.Activate(this.gameObject, "OnRaceTrackLoading", typeof(SequenceEvent_GameEvent));
            
            ScreenManager.Instance.ClearPersistentScreens();
            ScreenManager.Instance.CloseAllScreens();
        }
        else
        {
			EB.Debug.LogError("Start Race failed: _challengeInfo != null = " + (_challengeInfo != null));
        }
    }

    /// <summary>
    /// Runs the close animations with raceStarting false, so they end in Close, and shows again the
    /// panels hidden in Awake.
    /// </summary>
    void OnBackClicked()
    {
        StartCoroutine(DoCloseAnimations(false));
        
        if(_goalProgressUi != null)
        {
            _goalProgressUi.ToggleProgressUI(true);
        }

        if(_itemDeliveredUi != null)
        {
            _itemDeliveredUi.ToggleItemDeliveredUI(true);
        }
    }

    /// <summary>
    /// Broadcasts the close, gives input back to the map screen and the UI camera, closes the
    /// current screen, and releases both pooled thumbnails by their current paths.
    /// </summary>
    void Close()
    {
        ScreenManager.Instance.BroadcastMessage("OnRaceWarsChallengeClosed", SendMessageOptions.DontRequireReceiver);
        
        GameObject mapScreen = ScreenManager.Instance.FindScreen("MapUI", true);
        if(mapScreen != null)
        {
            mapScreen.GetComponent<MapUI>().IgnoreInput = false;
        }

        UICameraController.Instance.ToggleEnableInput(true);
        
        // Close self
        ScreenManager.Instance.CloseScreen();

        TexturePoolManager.Instance.ReleaseTexture(_playerTexturePath);
        TexturePoolManager.Instance.ReleaseTexture(_opponentTexturePath);
        
        // Opens at most one DailyGoalUI: the first complete, unrewarded objective triggers it and
        // the loop stops.
        if (ObjectivesManager.Instance.ShouldShowObjectiveScreen)
        {
            foreach (ObjectivesManager.ObjectiveData ob in ObjectivesManager.Instance.Objectives)
            {
                if (ob.Objective.IsComplete && ob.Rewarded == false)
                {
                    ScreenManager.Instance.OpenScreen("DailyGoalUI", true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Bundles the streak, race type, both PIs and the normalized difficulty. The player PI is
    /// recomputed from the recipe here rather than read from _playerPI.
    /// </summary>
    private void BonusSelectedTelemetry(string bonusType)
    {
        Hashtable arguments = new Hashtable();
        arguments["streak"] = _playerInfo.currentStreak;
        arguments["type"] = _opponentInfo.raceType.ToString();
        arguments["carpi"] = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
        arguments["opppi"] = _opponentInfo.opponentPI;
        arguments["diff"] = _challengeDifficulty;
        Telemetry.Event("custom/racewars_" + bonusType, 1, arguments);
    }
    
    /// <summary>
    /// With the defaults (1.25 s duration, 0.25 s delay) the waits add up to 0.375 + 0.46875 + 0.25
    /// + 6 × 0.125 + 0.5 ≈ 2.34 s before input is allowed. The elite reward animation that may
    /// follow is not waited for.
    /// </summary>
    IEnumerator DoOpenAnimations()
    {
        _allowInput = false;

        // Fader Animation
        TweenScale faderAnimation = EB.Util.GetObjectExactMatch(gameObject, "Fader").GetComponent<TweenScale>();
        faderAnimation.duration = _animationDuration * 0.3f;
        faderAnimation.Play(true);
        yield return new WaitForSeconds(faderAnimation.duration);
        
        // Subtracting the vector that Awake added brings each panel back. The player holder was
        // moved by Vector3.left*1000, so this tween ends 1000 units to the right of where it
        // starts.
        PositionTweener(_playerHolder, 
            _playerHolder.transform.localPosition, 
            _playerHolder.transform.localPosition - (Vector3.left * 1000f),
            0f, _animationDuration * 0.375f, true);
        PositionTweener(_opponentHolder, 
            _opponentHolder.transform.localPosition, 
            _opponentHolder.transform.localPosition - (Vector3.right * 1000f),
            0f, _animationDuration * 0.375f, true);

        yield return new WaitForSeconds(_animationDuration * 0.375f);

        // Show VS ui
        TweenAlpha vsAlpha = EB.Util.GetObjectExactMatch(gameObject, "Panel_VS").GetComponent<TweenAlpha>();
        vsAlpha.duration = _animationDuration * 0.2f;
        vsAlpha.Play(true);

        // VS display animation
        TweenScale vsAnimation = EB.Util.GetObjectExactMatch(gameObject, "VS_Label").GetComponent<TweenScale>();
        vsAnimation.duration = _animationDuration * 0.3f;
        vsAnimation.Play(true);

        ParticleSystem particles = EB.Util.GetObjectExactMatch(gameObject, "fx_p_racewars").GetComponent<ParticleSystem>();
        if(particles != null)
        {
            // The particle object is activated before Play so the effect can show.
            NGUITools.SetActive(particles.gameObject, true);
            particles.Play();
        }

        PlayAudioEvent(_challengeAudioEvent);

        yield return new WaitForSeconds(_animationDelay);

        PositionTweener(_headerHolder, _headerHolder.transform.localPosition, 
            _headerHolder.transform.localPosition - (Vector3.right * 1000f),
            0f, _animationDuration * 0.25f, true);

        yield return new WaitForSeconds(_animationDelay * 0.5f);

        // Each footer pair starts 0.125 s after the previous one with default settings but runs
        // for 0.5 s, so their slides overlap.
        float footerAnimDuration = _animationDuration * 0.4f;

        // Show Fuel and Streak
        PositionTweener(_fuelDisplay, _fuelDisplay.transform.localPosition, 
            _fuelDisplay.transform.localPosition - (Vector3.left * 1000f),
            0f, footerAnimDuration, true);
        PositionTweener(_streakDisplay, _streakDisplay.transform.localPosition, 
            _streakDisplay.transform.localPosition - (Vector3.right * 1000f),
            0f, footerAnimDuration, true);

        yield return new WaitForSeconds(_animationDelay * 0.5f);

        // Show Jerry Cans and Type
        PositionTweener(_jCansDisplay, _jCansDisplay.transform.localPosition, 
            _jCansDisplay.transform.localPosition - (Vector3.left * 1000f),
            0f, footerAnimDuration, true);
        PositionTweener(_raceTypeDisplay, _raceTypeDisplay.transform.localPosition, 
            _raceTypeDisplay.transform.localPosition - (Vector3.right * 1000f),
            0f, footerAnimDuration, true);

        yield return new WaitForSeconds(_animationDelay * 0.5f);

        // Show Refill and Reward
        PositionTweener(_refillBtn, _refillBtn.transform.localPosition, 
            _refillBtn.transform.localPosition - (Vector3.left * 1000f),
            0f, footerAnimDuration, true);
        PositionTweener(_rewardDisplay, _rewardDisplay.transform.localPosition, 
            _rewardDisplay.transform.localPosition - (Vector3.right * 1000f),
            0f, footerAnimDuration, true);

        yield return new WaitForSeconds(_animationDelay * 0.5f);

        PositionTweener(_difficultyHolder, _difficultyHolder.transform.localPosition, 
            _difficultyHolder.transform.localPosition - (Vector3.down * 1000f),
            0f, footerAnimDuration, true);

        yield return new WaitForSeconds(_animationDelay * 0.5f);

        PositionTweener(_separatorHolder, _separatorHolder.transform.localPosition, 
            _separatorHolder.transform.localPosition - (Vector3.down * 1000f),
            0f, footerAnimDuration, true);

        yield return new WaitForSeconds(_animationDelay * 0.5f);
       
        PositionTweener(_nitrousHolder, _nitrousHolder.transform.localPosition, 
            _nitrousHolder.transform.localPosition - (Vector3.down * 1000f),
            0f, footerAnimDuration, true);

        // Show Race Btn
        PositionTweener(_raceBtnHolder, _raceBtnHolder.transform.localPosition, 
            _raceBtnHolder.transform.localPosition - (Vector3.right * 1000f),
            0f, footerAnimDuration, true);

        // Waits for the last footer slide to finish, so input opens only after every panel has
        // landed.
        yield return new WaitForSeconds(footerAnimDuration);

        // animate reward display for team elite
        if(Profile.Instance.Recipe.IsCurrentlyElite() == true)
        {
            UILabel epRewardLbl = EB.Util.GetObjectExactMatch(_infoHolder, "Label_Ep").GetComponent<UILabel>();

            int epReward = _opponentInfo.eventPointScore;
            float eliteMutli = RaceWarsManager.Instance.EliteCarMulti;
            // The reward label counts up from the base event points to the rounded elite amount;
            // for example, 100 points with a multiplier of 1.5 shows 150.
            int eliteReward = Mathf.RoundToInt(epReward * eliteMutli);
            
            // add the glow and animate the scaling...
            
            AnimateText.TextAnimation animText;
            animText = AnimateText.Do(epRewardLbl, epReward, eliteReward, null, null, AnimateText.Formatting.Int, _textGlowDurationSecs);
            // Runs after the count-up ends. The label glows, the elite stamp fades and scales in
            // after _animationDelay, and the elite label holder, hidden in Awake, is shown and its
            // position tween played.
            animText.OnAnimationFinishedDelegate = EB.SafeAction.Wrap<UILabel>(this, (label) =>
            {
                GlowText(epRewardLbl);

                GameObject eliteStampIcon = EB.Util.GetObjectExactMatch(gameObject, "Stamp_Elite");
                if(eliteStampIcon != null)
                {
                    TweenAlpha tweenAlpha = eliteStampIcon.GetComponent<TweenAlpha>();
                    tweenAlpha.delay = _animationDelay;
                    tweenAlpha.duration = _animationDuration * 0.3f;
                    tweenAlpha.Play(true);
                    TweenScale tweenScale = eliteStampIcon.GetComponent<TweenScale>();
                    tweenScale.delay = _animationDelay;
                    tweenScale.duration = _animationDuration * 0.4f;
                    tweenScale.Play(true);
                }
                if(_eliteLabelHolder != null)
                {
                    NGUITools.SetActive(_eliteLabelHolder, true);
                    TweenPosition tweenPos = _eliteLabelHolder.GetComponentInChildren<TweenPosition>();
                    tweenPos.Play(true);
                }
            });
        }

        _allowInput = true;
    }

    /// <summary>
    /// raceStarting picks the ending: true calls StartRace and false calls Close. Panels leave in
    /// the same directions Awake pushed them, here by adding the vector, and the fuel and info
    /// holders move as wholes rather than their children.
    /// </summary>
    IEnumerator DoCloseAnimations(bool raceStarting = true)
    {
        _allowInput = false;
        // Every close tween lasts 0.25 s. The waits total 0.25 + 0.125 + 0.25 = 0.625 s with the
        // default delay before the race starts or the popup closes.
        _animationDuration = 0.25f;

        PositionTweener(_playerHolder, _playerHolder.transform.localPosition, 
            _playerHolder.transform.localPosition + (Vector3.left * 1000f), 0f, _animationDuration, true);
        PositionTweener(_opponentHolder, _opponentHolder.transform.localPosition, 
            _opponentHolder.transform.localPosition + (Vector3.right * 1000f), 0f, _animationDuration, true);
    
        // The elite stamp is hidden at once rather than tweened out.
        GameObject eliteHolder = EB.Util.GetObjectExactMatch(gameObject, "Stamp_Elite");
        if(eliteHolder != null)
        {
            NGUITools.SetActive(eliteHolder, false);
        }
        
        // wait for opponent/player to land
        yield return new WaitForSeconds(_animationDelay);

        // Hide VS ui
        TweenAlpha vsAlpha = EB.Util.GetObjectExactMatch(gameObject, "Panel_VS").GetComponent<TweenAlpha>();
        vsAlpha.duration = _animationDuration;
        vsAlpha.Play(false);

        PositionTweener(_headerHolder, _headerHolder.transform.localPosition, 
            _headerHolder.transform.localPosition + (Vector3.right * 1000f), 
            0f, _animationDuration, true);

        yield return new WaitForSeconds(_animationDelay * 0.5f);
        
        PositionTweener(_fuelHolder, _fuelHolder.transform.localPosition,
        _fuelHolder.transform.localPosition + (Vector3.left*1000f), 0f, _animationDuration, true);
        PositionTweener(_infoHolder, _infoHolder.transform.localPosition, 
            _infoHolder.transform.localPosition + (Vector3.right * 1000f),
            0f, _animationDuration, true);
        PositionTweener(_difficultyHolder, _difficultyHolder.transform.localPosition, 
            _difficultyHolder.transform.localPosition + (Vector3.down*1000f), 0f, _animationDuration, true);
        PositionTweener(_separatorHolder, _separatorHolder.transform.localPosition, 
            _separatorHolder.transform.localPosition + (Vector3.down*1000f), 0f, _animationDuration, true);
        PositionTweener(_nitrousHolder, _nitrousHolder.transform.localPosition, 
            _nitrousHolder.transform.localPosition + (Vector3.down*1000f), 0f, _animationDuration, true);
        PositionTweener(_raceBtnHolder, _raceBtnHolder.transform.localPosition, 
            _raceBtnHolder.transform.localPosition + (Vector3.right * 1000f), 0f, _animationDuration, true);
        
        // Fader animation
        TweenScale faderAnimation = EB.Util.GetObjectExactMatch(gameObject, "Fader").GetComponent<TweenScale>();
        faderAnimation.duration = _animationDuration;
        faderAnimation.Play(false);

        yield return new WaitForSeconds(_animationDelay);

        if (raceStarting == true)
        {
            StartRace();
        }
        else
        {
            Close();
        }
    }
    
    /// <summary>
    /// Reuses the object's TweenPosition when it has one, otherwise adds one. It then sets from,
    /// to, delay and duration before playing in the given direction.
    /// </summary>
    private void PositionTweener(GameObject target, Vector3 from, Vector3 to, float delay = 0.0f,
        float duration = 1.0f, bool forward = true)
    {
        var tween = target.GetComponent<TweenPosition>();
        if (tween == null)
            tween = target.AddComponent<TweenPosition>();

        tween.from = from;
        tween.to = to;
        tween.delay = delay;
        tween.duration = duration;

        tween.Play(forward);
    }
    
    /// <summary>
    /// Copies the label as a sibling with the same local position, scale and rotation, and removes
    /// the copied tweens so the source's animations are not replayed on it. A scale tween (1x to 2x
    /// by default) and an alpha tween (1 to 0) then make the copy grow and fade over the original.
    /// </summary>
    void GlowText(UILabel label)
    {
        var uiText = label.gameObject;
        var clone = Instantiate(uiText) as GameObject;
        clone.name = uiText.name + "GlowClone";
        clone.transform.parent = uiText.transform.parent;
        clone.transform.localPosition = uiText.transform.localPosition;
        clone.transform.localScale = uiText.transform.localScale;
        clone.transform.localRotation = uiText.transform.localRotation;
        
        // Destroy any tweens
        UITweener[] tweens = clone.GetComponents<UITweener>();
        foreach (var tween in tweens)
            Destroy(tween);
        
        var scaleTween = clone.AddComponent<TweenScale>();
        scaleTween.from = clone.transform.localScale * _textGlowScaleStart;
        scaleTween.to = clone.transform.localScale * _textGlowScaleEnd;
        scaleTween.duration = _textGlowDurationSecs;
        scaleTween.enabled = true;
        
        var alphaTween = clone.AddComponent<TweenAlpha>();
        alphaTween.from = _textGlowAlphaStart;
        alphaTween.to = _textGlowAlphaEnd;
        alphaTween.duration = _textGlowDurationSecs;
    }
    
    /// <summary>
    /// Multiplies four factors: the opponent tier (expert or hard), the opponent-to-player PI
    /// ratio, the opponent's NOS factor divided by the factor of the player's selected bonus, and a
    /// drag or drift factor.
    /// </summary>
    private void UpdateDifficultyDisplay()
    {
        float tuning_OpponentDiff = _opponentInfo.opponentDiff == UserSettings.DIFFICULTY.EXPERT ? 
            Tuning.Instance.RWExpertOpponentDiff : Tuning.Instance.RWHardOpponentDiff;
        float tuning_CarPI = (float)_opponentPI / (float)_playerPI;
        float tuning_RaceDiff = _opponentInfo.raceType == CarManager.TrackType.DRAG ? 
            Tuning.Instance.RWDragDiff : Tuning.Instance.RWDriftDiff;
        float tuning_NOSDiff = _opponentInfo.doubleNOS ? Tuning.Instance.RWDoubleNosDiff : Tuning.Instance.RWNosDiff;
        float tuning_BonusDiff = 1f;
        switch(_selectedBonus)
        {
            case SELECTED_BONUS.NITROUS:
                tuning_BonusDiff = Tuning.Instance.RWNosDiff;
                break;
            case SELECTED_BONUS.DOUBLE_NITROUS:
                tuning_BonusDiff = Tuning.Instance.RWDoubleNosDiff;
                break;
            case SELECTED_BONUS.SUPER_NITROUS:
                tuning_BonusDiff = Tuning.Instance.RWSuperNosiff;
                break;
            default:
                tuning_BonusDiff = Tuning.Instance.RWNosDiff;
                break;
        }
        
        // For example, if every tuning factor is 1 and both cars have PI 500, the formula is 1.0.
        float formula = tuning_OpponentDiff * tuning_CarPI * (tuning_NOSDiff / tuning_BonusDiff) * tuning_RaceDiff;
        
        // normalize output
        _challengeDifficulty = (formula - 0.9f) / 0.2f;
        
        // A difficulty of 0 puts the arrow at -155, 0.5 puts it at 0, and 1 puts it at 155.
        // Anything beyond is clamped to ±155, so only formula values between 0.9 and 1.1 move the
        // arrow.
        float arrowOffset = Mathf.Clamp((_challengeDifficulty * 310) - 155, -155, 155);
        
        _difficultyArrow.transform.localPosition = 
            new Vector3(arrowOffset, _difficultyArrow.transform.localPosition.y, _difficultyArrow.transform.localPosition.z);
    }

    /// <summary>
    /// The "-N" label shows how many cans the selected bonus would use, and is blank when none are
    /// needed or none are owned. The refill button is enabled based on the inventory count.
    /// </summary>
    private void UpdateJerryCanCounter(bool usedJcan = false)
    {
        UILabel jCansLbl = EB.Util.GetObjectExactMatch(_fuelHolder, "Label_JerryCans").GetComponent<UILabel>();
        int currentInventoryCount = EB.Sparx.Hub.Instance.InventoryManager.GetCount("jcan");
        
        UILabel usedJcansLbl = EB.Util.GetObjectExactMatch(_fuelHolder, "Label_UsedJerryCans").GetComponent<UILabel>();
        usedJcansLbl.text = _jCansNeeded == 0 || currentInventoryCount == 0 ? string.Empty : "-" + _jCansNeeded.ToString();
        
        ToggleRefillBtn(currentInventoryCount > 0);
        
        // After a refill, the count animates from current + 1 (the can just used) down to the
        // current value with an "x " prefix, then glows. Otherwise the text is set at once.
        if(currentInventoryCount + 1 > 0 && usedJcan == true)
        {
            AnimateText.TextAnimation animText = AnimateText.Do(jCansLbl, 
                currentInventoryCount + 1, currentInventoryCount, "x ", null, 
                AnimateText.Formatting.Int, _textGlowDurationSecs);
            
            animText.OnAnimationFinishedDelegate = EB.SafeAction.Wrap<UILabel>(this, (label) =>
            {
                GlowText(jCansLbl);
            });
        }
        else
        {
            jCansLbl.text = "x " + currentInventoryCount.ToString();
        }
    }

    /// <summary>
    /// Fuel_03 is the fourth slot. Without the fuel upgrade it shows a lock at 32x32; with it, a
    /// half-transparent white square at 16x16 that the loop below then tints.
    /// </summary>
    private void UpdateFuelDisplay()
    {
        GameObject emptyFuelIcon = EB.Util.GetObjectExactMatch(_fuelHolder, "Fuel_03");
        UISprite emptyFuelSprite = emptyFuelIcon != null ? emptyFuelIcon.GetComponent<UISprite>() : null;
        if(emptyFuelSprite != null)
        {
            if(Profile.Instance.IsOnlineFuelUpgraded == false)
            {
                emptyFuelSprite.spriteName = "Lock";
                emptyFuelSprite.alpha = 1f;
                emptyFuelSprite.transform.localScale = new Vector3(32f,32f,1f);
            }
            else
            {
                emptyFuelSprite.spriteName = "white";
                emptyFuelSprite.alpha = 0.5f;
                emptyFuelSprite.transform.localScale = new Vector3(16f,16f,1f);
            }
        }

        // Fuel the player could reach by spending every jerry can owned.
        int potentialPvpFuel = Profile.Instance.OnlineFuel + EB.Sparx.Hub.Instance.InventoryManager.GetCount("jcan");
        int maxPvpFuel = Profile.Instance.IsOnlineFuelUpgraded == true ? 4 : 3;
        // Each slot starts dark grey and turns white when filled; the first slots up to the bonus
        // cost are then recolored available or not available. Example: fuel 1, cans 1 and DOUBLE
        // (cost 2) give potential 2, so slots 0 and 1 get the available color and slot 2 stays
        // grey.
        for(int i=0; i<maxPvpFuel; i++)
        {
            GameObject fuelIcon = EB.Util.GetObjectExactMatch(_fuelHolder, "Fuel_0" + i);
            if(fuelIcon != null)
            {
                UISprite fuelSprite = EB.Util.FindComponent<UISprite>(fuelIcon);
                fuelSprite.color = new Color(0.3f, 0.3f, 0.3f);
                
                if(i < Profile.Instance.OnlineFuel)
                {
                    fuelSprite.color = Color.white;
                }
                
                // For selected type color the spots reqd
                if((int)_selectedBonus+1 > i)
                {
                    fuelSprite.color = i < potentialPvpFuel ? _fuelAvailableColor : _fuelNotAvailableColor;
                }
            }
        }

        // Fuel missing for the selected bonus; for example, SUPER (cost 3) with fuel 1 gives 2,
        // and with enough fuel the result is zero or negative.
        int jCansNeededVariable = ((int)_selectedBonus+1) - Profile.Instance.OnlineFuel;
        _jCansNeeded = Mathf.Clamp(0, jCansNeededVariable, 3);
    }
    
    /// <summary>
    /// Has three display states. Owning the Super NOS DLC locks the panel on Super NOS with the
    /// other two buttons disabled, and no installed nitrous disables all three buttons under a red
    /// header. Otherwise all three are enabled and only the selected one gets the selected
    /// background, with cost text of 1, 2 or 3 matching OnRaceClicked.
    /// </summary>
    private void UpdateNitrousDisplay()
    {
		UILabel nosTypeHeader = EB.Util.GetObjectExactMatch(_nitrousHolder, "Label_NosType").GetComponent<UILabel>();
        UILabel nosDescription = EB.Util.GetObjectExactMatch(_nitrousHolder, "Label_NosDescription").GetComponent<UILabel>();
		UILabel nosCost = EB.Util.GetObjectExactMatch(_nitrousHolder, "Label_NosCost").GetComponent<UILabel>();
        UISprite regularBtnBg = EB.Util.GetObjectExactMatch(_regularNosBtn, "BG").GetComponent<UISprite>();
        UISprite doubleBtnBg = EB.Util.GetObjectExactMatch(_doubleNosBtn, "BG").GetComponent<UISprite>();
        UISprite superBtnBg = EB.Util.GetObjectExactMatch(_superNosBtn, "BG").GetComponent<UISprite>();
        UISprite regularIcon = EB.Util.GetObjectExactMatch(_regularNosBtn, "NOS_Icon").GetComponent<UISprite>();
        UISprite doubleIcon = EB.Util.GetObjectExactMatch(_doubleNosBtn, "DoubleNOS_Icon").GetComponent<UISprite>();
        UISprite superIcon = EB.Util.GetObjectExactMatch(_superNosBtn, "SuperNOS_Icon").GetComponent<UISprite>();
        UIButton regularBtn = EB.Util.GetObjectExactMatch(_regularNosBtn, "BG").GetComponent<UIButton>();
        UIButton doubleBtn = EB.Util.GetObjectExactMatch(_doubleNosBtn, "BG").GetComponent<UIButton>();
        UIButton superBtn = EB.Util.GetObjectExactMatch(_superNosBtn, "BG").GetComponent<UIButton>();
        
        if(_pinkSlipSNOS == true)
        {
            nosTypeHeader.text = "ID_UI_RACEWARS_CHALLENGE_SUPER_NOS";
            nosDescription.text = string.Empty;
            nosCost.text = EB.Localizer.Format("ID_UI_RACEWARS_CHALLENGE_USE_PVP_FUEL", 1);
            regularBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            doubleBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            superBtnBg.spriteName = BG_TEXTURE_NAME_SELECTED;
            doubleIcon.alpha = 0.12f;
            regularIcon.alpha = 0.12f;
            regularBtn.isEnabled = false;
            doubleBtn.isEnabled = false;
        }
        else if(_nitrousInstalled == false)
        {
            nosTypeHeader.text = "ID_UI_RACEWARS_CHALLENGE_DOUBLE_NOS_DISABLED";
            nosTypeHeader.color = Color.red;
            nosDescription.text = string.Empty;
            nosCost.text = EB.Localizer.Format("ID_UI_RACEWARS_CHALLENGE_USE_PVP_FUEL", 1);
            regularBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            doubleBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            superBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            regularIcon.alpha = 0.12f;
            doubleIcon.alpha = 0.12f;
            superIcon.alpha = 0.12f;
            regularBtn.isEnabled = false;
            doubleBtn.isEnabled = false;
            superBtn.isEnabled = false;
        }
        else
        {
            // Every background is reset to unselected first, so only the switch below marks a
            // single button.
            regularBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            doubleBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            superBtnBg.spriteName = BG_TEXTURE_NAME_UNSELECTED;
            regularIcon.alpha = 1f;
            doubleIcon.alpha = 1f;
            superIcon.alpha = 1f;
            regularBtn.isEnabled = true;
            doubleBtn.isEnabled = true;
            superBtn.isEnabled = true;

            switch(_selectedBonus)
            {
                case SELECTED_BONUS.NITROUS:
                    nosTypeHeader.text = "ID_UI_PERF_UPGRADE_NITROUS";
                    nosDescription.text = string.Empty;
                    nosCost.text = EB.Localizer.Format("ID_UI_RACEWARS_CHALLENGE_USE_PVP_FUEL", 1);
                    regularBtnBg.spriteName = BG_TEXTURE_NAME_SELECTED;
                    break;
                case SELECTED_BONUS.DOUBLE_NITROUS:
                    nosTypeHeader.text = "ID_UI_RACEWARS_CHALLENGE_DOUBLE_NOS";
                    nosDescription.text = EB.Localizer.Format("ID_UI_RACEWARS_CHALLENGE_NOS_DESCRIPTION", 100);
                    nosCost.text = EB.Localizer.Format("ID_UI_RACEWARS_CHALLENGE_USE_PVP_FUEL", 2);
                    doubleBtnBg.spriteName = BG_TEXTURE_NAME_SELECTED;
                    break;
                case SELECTED_BONUS.SUPER_NITROUS:
                    nosTypeHeader.text = "ID_UI_RACEWARS_CHALLENGE_SUPER_NOS";
                    nosDescription.text = EB.Localizer.Format("ID_UI_RACEWARS_CHALLENGE_NOS_DESCRIPTION", 300);
                    nosCost.text = EB.Localizer.Format("ID_UI_RACEWARS_CHALLENGE_USE_PVP_FUEL", 3);
                    superBtnBg.spriteName = BG_TEXTURE_NAME_SELECTED;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Shows a blocking overlay while the inventory uses one jerry can, then adds one unit of
    /// online fuel and redraws with the jerry-can count animation.
    /// </summary>
    private IEnumerator DoRefillClicked()
    {
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        yield return EB.Sparx.Hub.Instance.InventoryManager.Wait(
			EB.Sparx.Hub.Instance.InventoryManager.UseItem("jcan", 1));
        ScreenManager.Instance.HideBlockingOperationUI();
        
        Profile.Instance.AddOnlineFuel(1);
        Telemetry.Event("custom/racewars_playerRefill", 1, null);
        UpdateScreen(true);
    }

    /// <summary>
    /// Ignored during animations, when fuel is already at its maximum, or when no jerry cans are
    /// owned.
    /// </summary>
    void OnRefillClicked()
    {
        if (!_allowInput || Profile.Instance.OnlineFuel == Profile.Instance.OnlineFuelMax || EB.Sparx.Hub.Instance.InventoryManager.GetCount("jcan") == 0)
		{
            return;
		}

		StartCoroutine(DoRefillClicked());
    }

    /// <summary>
    /// Choosing the bonus already selected does nothing, so UpdateScreen runs only on a real
    /// change.
    /// </summary>
    void OnRegularNosClicked(GameObject caller)
    {
        if (!_allowInput || _selectedBonus == SELECTED_BONUS.NITROUS || _pinkSlipSNOS)
        {
            return;
        }

        _selectedBonus = SELECTED_BONUS.NITROUS;
        UpdateScreen();
    }

    void OnDoubleNosClicked(GameObject caller)
    {
        // Also ignored whenever the Super NOS DLC is owned, which matches the disabled buttons in
        // UpdateNitrousDisplay.
        if (!_allowInput || Profile.DlcItemOwned(Profile.DLC_TYPE.SUPER_NOS) || _selectedBonus == SELECTED_BONUS.DOUBLE_NITROUS || _pinkSlipSNOS)
        {
            return;
        }

        _selectedBonus = SELECTED_BONUS.DOUBLE_NITROUS;
        UpdateScreen();
    }

    void OnSuperNosClicked(GameObject caller)
    {
        if(!_allowInput || Profile.DlcItemOwned(Profile.DLC_TYPE.SUPER_NOS) || _selectedBonus == SELECTED_BONUS.SUPER_NITROUS || _pinkSlipSNOS)
        {
            return;
        }

        ParticleSystem particles = EB.Util.GetObjectExactMatch(gameObject, "fx_p_uisupernos").GetComponent<ParticleSystem>();
        if(particles != null)
        {
            NGUITools.SetActive(particles.gameObject, true);
            // Stopping before Play restarts the effect from its beginning.
            particles.Stop();
            particles.Play();
        }

        _selectedBonus = SELECTED_BONUS.SUPER_NITROUS;
        UpdateScreen();
    }

    /// <summary>
    /// Pays the selected bonus's cost of 1, 2 or 3 from online fuel alone when possible, otherwise
    /// makes up the shortfall with jerry cans. If neither covers it, the fuel inventory opens on
    /// its PVP tab and the popup stays.
    /// </summary>
    void OnRaceClicked()
    {
        if(!_allowInput)
        {
            return;
        }

        int fuelRequired = (int)_selectedBonus + 1;
        int inventoryJcansAmount = EB.Sparx.Hub.Instance.InventoryManager.GetCount("jcan");
        
        if(CheckOnlineFuel(fuelRequired))
        {
            Profile.Instance.UseOnlineFuel(fuelRequired, "racewars", false);
        }
        else if(inventoryJcansAmount + Profile.Instance.OnlineFuel >= fuelRequired)
        {
            // Example: with a cost of 3, fuel 1 and 4 cans, 2 cans are used and the remaining 1
            // fuel is spent.
            int autoRefill = fuelRequired - Profile.Instance.OnlineFuel;
            EB.Sparx.Hub.Instance.InventoryManager.UseItem("jcan", autoRefill);
            Telemetry.Event("custom/racewars_autoRefill", autoRefill, null);
            Profile.Instance.UseOnlineFuel(Profile.Instance.OnlineFuel, "racewars", false);
        }
        else
        {
            // Reuses an already open FuelInventoryUI before opening a new one; the return leaves
            // the popup open with no fuel spent.
            GameObject ui = ScreenManager.Instance.GetScreen("FuelInventoryUI");
            if(ui == null)
            {
                ui = ScreenManager.Instance.OpenScreen("FuelInventoryUI", false);
            }
            if(ui != null)
            {
                FuelInventoryUI fuelInventoryUi = ui.GetComponent<FuelInventoryUI>();
                if(fuelInventoryUi != null)
                {
                    fuelInventoryUi.SetSource("racewars");
                    fuelInventoryUi.SetDisableBackButtonOnClose(false);
                    fuelInventoryUi.SetTab(FuelInventoryTab.FuelType.PVP);
                }
            }
            
            return;
        }

        // The difficulty warning appears only while the manager's flag is unset and the normalized
        // difficulty reaches the tuning threshold. In both branches the fuel has already been
        // spent at this point.
        if (!RaceWarsManager.Instance.ShowedDifficultyWarning && _challengeDifficulty >= Tuning.Instance.RWDifficultyWarning)
        {
            RaceWarsManager.Instance.ShowedDifficultyWarning = true;
            OpenWarningPopup();
        }
        else
        {
            StartCoroutine(DoCloseAnimations());
        }
    }

    /// <summary>
    /// Callback for the cached thumbnail; it returns early if the UITexture reference is null. A
    /// null texture means the file did not load, so the stock image path replaces
    /// _playerTexturePath and is loaded instead.
    /// </summary>
    void OnPlayerTextureLoaded(Texture2D texture)
    {
		if (_playerTexture == null)
			return;

		if (texture != null)
        {
            _playerTexture.mainTexture = texture;
            _playerTexture.transform.localScale = _textureScale;
        }
        else
        {
            _playerTexturePath = "ui_thumbnails/" + Profile.Instance.Recipe.Name + "_large";
            TexturePoolManager.Instance.LoadTexture(_playerTexturePath, this, OnPlayerStockTextureLoaded);  // Stock image
        }
    }

    /// <summary>
    /// Second-stage callback; a null stock texture leaves the slot unchanged.
    /// </summary>
    void OnPlayerStockTextureLoaded(Texture2D texture)
    {
		if (_playerTexture == null)
			return;

		if (texture != null)
        {
            _playerTexture.mainTexture = texture;
            _playerTexture.transform.localScale = _textureScale;
        }
    }

    /// <summary>
    /// Uses the same two-stage fallback as the player thumbnail, with the stock image of the
    /// opponent's recipe.
    /// </summary>
    void OnOpponentTextureLoaded(Texture2D texture)
    {
		if (_opponentTexture == null)
			return;

		if (texture != null)
        {
            _opponentTexture.mainTexture = texture;
            _opponentTexture.transform.localScale = _textureScale;
        }
        else
        {
            _opponentTexturePath = "ui_thumbnails/" + _opponentInfo.carRecord.recipe.Name + "_large";
            TexturePoolManager.Instance.LoadTexture(_opponentTexturePath, this, OnOpponentStockTextureLoaded);  // Stock image
        }
    }

    void OnOpponentStockTextureLoaded(Texture2D texture)
    {
		if (_opponentTexture == null)
			return;

        if (texture != null)
        {
            _opponentTexture.mainTexture = texture;
            _opponentTexture.transform.localScale = _textureScale;
        }
    }
}
