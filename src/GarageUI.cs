/*
 * Runs the garage hub screen. It wires child buttons to open other screens and popups, loads and
 * releases its icon textures, and keeps notification badges in step with tournament, prize and
 * message data. Awake looks up child objects by exact name and decides whether a return visit
 * should hand off straight to the map. Start wires the click handlers, places the optional tabs
 * and starts a once-a-second upgrade save loop, and OnOpenScreen then either routes to the map or
 * fires the garage-ready sequence event. Badge data flows in one chain: a tournament fetch
 * restyles the tournament icon, then SetPrizeIcon refreshes prizes, updates the message badge and
 * totals everything into the tray badge. Three static fields (_initialLoad, _tournmentStatus,
 * _tournamentUpdate) outlive any one instance, so later visits depend on what earlier instances
 * left in them.
 */
using UnityEngine;
using System;
using EB.Sparx;
using System.Collections;
using EB;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Child objects are found by exact name strings under this object, so the names used in Awake,
/// Start and the click handlers must match the prefab hierarchy.
/// </summary>
public class GarageUI : MonoBehaviour
{
    /// <summary>
    /// GetMessageStatus returns MESSAGE whenever TournamentManager reports a message count above
    /// zero.
    /// </summary>
    public enum MESSAGE_STATUS
    {
        NONE,
        MESSAGE
    }

    /// <summary>
    /// SetPrizeIcon picks PRIZE when unclaimed prize items plus unseen raffle tickets add up to
    /// more than zero.
    /// </summary>
    public enum PRIZE_STATUS
    {
        NONE,
        PRIZE
    }

    /// <summary>
    /// GetTournamentStatus derives this from the latest tournament's end time and ended flag, and
    /// OnTournamentFetch styles the tournament icon and badge from it.
    /// </summary>
    public enum TOURNAMENT_STATUS
    {
        NONE,
        LIVE,
        CALCULATING_RESULTS,
        ENDED
    }

    /// <summary>
    /// Keys into _trialTabLocations; Start picks one from ShouldShowTrialPay and
    /// CheckForSale.SaleOn.
    /// </summary>
    public enum TRIAL_PLAY_STATUS
    {
        HIDE,
        SHOW,
        SHOW_SALE_ON
    }

    /// <summary>
    /// Hashes passed to CarDB.GetVisualUpgradeMetaData to fetch the two visual upgrade items that
    /// Awake grants once.
    /// </summary>
    private const int HOLIDAY_HOOD_DECAL_HASH = -1444774063;
    private const int HOLIDAY_BODY_DECAL_HASH = -1444774062;

    private Dictionary<TOURNAMENT_STATUS, Vector3>  _tournamentTabLocations
        = new Dictionary<TOURNAMENT_STATUS, Vector3>()
    {
        {TOURNAMENT_STATUS.NONE, new Vector3(210, 36, 0)},
        {TOURNAMENT_STATUS.LIVE, new Vector3(-35, 36, 0)},
        {TOURNAMENT_STATUS.CALCULATING_RESULTS, new Vector3(-156, 36, 0)},
        {TOURNAMENT_STATUS.ENDED, new Vector3(70, 36, 0)}
    };

    private GameObject _tournamentSliderGameObj = null;
    private GameObject _tournamentTabGameObj = null;
    private GameObject _trialSliderGameObj = null;

    private UIButton _tournamentButton = null;
    private UITexture _tournamentBgTexture = null;
    private UITexture _tournamentIconTexture = null;
    private UILabel _tournamentTitleLabel = null;
    private UILabel _tournamentDescLabel = null;

    private Dictionary<PRIZE_STATUS, Vector3>       _prizeTabLocations
        = new Dictionary<PRIZE_STATUS, Vector3>()
    {
        {PRIZE_STATUS.NONE, new Vector3(210, 110, 0)},
        {PRIZE_STATUS.PRIZE, new Vector3(70, 110, 0)}
    };

    private Dictionary<MESSAGE_STATUS, Vector3>     _messageTabLocations
        = new Dictionary<MESSAGE_STATUS, Vector3>()
    {
        {MESSAGE_STATUS.NONE, new Vector3(210, 184, 0)},
        {MESSAGE_STATUS.MESSAGE, new Vector3(70, 184, 0)}
    };

    /// <summary>
    /// Local positions for the trial slider content. Awake snaps it to HIDE so Start's animation
    /// always begins there, and SHOW_SALE_ON sits 45 units below SHOW.
    /// </summary>
    private Dictionary<TRIAL_PLAY_STATUS, Vector3>     _trialTabLocations
        = new Dictionary<TRIAL_PLAY_STATUS, Vector3>()
    {
        {TRIAL_PLAY_STATUS.HIDE,                new Vector3(220, 0, 0)},
        {TRIAL_PLAY_STATUS.SHOW,                new Vector3(-95, 0, 0)},
        {TRIAL_PLAY_STATUS.SHOW_SALE_ON,        new Vector3(-95, -45, 0)}
    };

    private UIButton _prizeButton = null;
    private UITexture _prizeIconTexture = null;
    private UIButton _messageButton = null;
    private UITexture _messageIconTexture = null;
    private UITexture _motdIconTexture = null;
    private UITexture _gamecenterIconTexture = null;
    private UITexture _leaderboardsIconTexture = null;
    private UITexture _achievementsIconTexture = null;
    private UITexture _challengesIconTexture = null;
    private UITexture _gachaIconTexture = null;
    private UITexture _trayMenuIconTexture = null;
    private UITexture _dailyGoalTexture = null;
    private UIButton _loginRewardButton = null;
    private UITexture _loginRewardIconTexture = null;
    private GameObject _badgeObj = null;
    private GameObject _raceWarsInfoTab = null;
    private GameObject _raceWarsTimerObj = null;

    private UITutorialArrow _gachaArrow = null;

    /// <summary>
    /// Flipped on every OnTrayMenuClicked call; OpenTrayOnFirstLoad reads it to decide whether it
    /// still has to close the tray.
    /// </summary>
    private bool _trayMenuOpen = false;

    /// <summary>
    /// _mainTrayBadge shows the total that SetTrayNotifications builds from these three badges.
    /// </summary>
    private NotificationBadge _messageBadge;
    private NotificationBadge _prizeBadge;
    private NotificationBadge _tournmentBadge;
    private NotificationBadge _mainTrayBadge;

    /// <summary>
    /// Every texture name requested from TexturePoolManager is recorded here so ReleaseTexture can
    /// release it in OnDestroy; the connect and revoke handlers add a name only if it is not
    /// already present.
    /// </summary>
    private List<string> texturesLoaded = new List<string>();

    private bool _motdOnDemand = false;

    /// <summary>
    /// When true, ShouldShowTrialPay returns true whatever the tuning, revenue, cohort, country and
    /// tutorial checks say; being static, it stays set for every later instance.
    /// </summary>
    public static bool debugForceShowTrialPay = false;

    /// <summary>
    /// Set in Awake for a return visit, then read and cleared once in OnOpenScreen.
    /// </summary>
    bool _shouldGoToMap = false;

    private bool _shouldShowObjectives = false;

    /// <summary>
    /// Named after its type; it is taken from the hub when the component is constructed, and
    /// SetPrizeIcon uses this captured instance.
    /// </summary>
    private PrizesManager PrizesManager = EB.Sparx.Hub.Instance.PrizesManager;
    /// <summary>
    /// Last status applied to the tournament icon. Because it is static it keeps its value after
    /// this component is destroyed, so a new instance restyles the icon and badge only when the
    /// fetched status differs from the one last applied.
    /// </summary>
    private static TOURNAMENT_STATUS _tournmentStatus = TOURNAMENT_STATUS.NONE;

    /// <summary>
    /// Slide distance for the tray LerpAnimation; Start lowers it from 460 to 320 when the prize
    /// and tournament buttons are hidden.
    /// </summary>
    private float trayMenuDeltaY = 460;

    public float gameCenterDeltaY_iOS = 290;
    /// <summary>
    /// OnGameCenterClicked and OnGooglePlayRevokePermissions both use this value as the slide
    /// distance for the game-center options panel.
    /// </summary>
    public float gameCenterDeltaY_Android = 220;

    /// <summary>
    /// Kept so Update can check its collider and treat a gamepad activate press as a Next click.
    /// </summary>
    private UIButtonTextureOnClick _nextBtn = null;

    /// <summary>
    /// Interval handle shared by all instances; it is cleared at the start of every
    /// OnTournamentFetch and again in OnDestroy.
    /// </summary>
    private static object _tournamentUpdate = null;
    /// <summary>
    /// Passed to TournamentManager.Fetch by SetTournmentIcon, which resets it to false right after
    /// the call.
    /// </summary>
    private bool _forceUpdate = false;

    /// <summary>
    /// True until the first garage Start of the process finishes, then false for good. While it is
    /// true, Awake never schedules the jump to the map, Start opens the tray briefly and
    /// ShouldShowChartboost returns false.
    /// </summary>
    private static bool _initialLoad = true;
    private void Awake()
    {

        // Keeps the item-delivered, goal-progress and top-bar screens registered as persistent;
        // SetupMOTDButton later finds GoalProgressPanelUI by name.
        ScreenManager.Instance.AddPersistentScreen("ItemDeliveredPanelUI", 0f);
        ScreenManager.Instance.AddPersistentScreen("GoalProgressPanelUI", 0f);
        ScreenManager.Instance.AddPersistentScreen("TopBarUI", 0f);

        AudioControl.EnableJukebox(true);

        GameObject trialPayGameObj = Util.GetObjectExactMatch(gameObject, "TrialPay_btn");
        this._trialSliderGameObj = Util.GetObjectExactMatch(trialPayGameObj,"Content");
        // Puts the trial slider at the hidden position first, so the animation chosen in Start
        // always moves out from there.
        this._trialSliderGameObj.transform.localPosition = this._trialTabLocations[TRIAL_PLAY_STATUS.HIDE];

        GameObject gachaGameObj = Util.GetObjectExactMatch(gameObject, "Gacha_btn");
        this._gachaIconTexture = Util.GetObjectExactMatch(gachaGameObj, "Background").GetComponent<UITexture>();

        GameObject dailyGoalGameObj = Util.GetObjectExactMatch(gameObject, "DailyGoal_btn");
        this._dailyGoalTexture = Util.GetObjectExactMatch(dailyGoalGameObj, "Background").GetComponent<UITexture>();

        GameObject trayMenuGameObj = Util.GetObjectExactMatch(gameObject, "TrayMenu_btn");
        this._trayMenuIconTexture = Util.GetObjectExactMatch(trayMenuGameObj, "Background").GetComponent<UITexture>();

        GameObject mainBadgeHolder = Util.GetObjectExactMatch(gameObject, "MainBadgeHolder");
        // Badge components are found on holder objects under the garage root, not under the
        // buttons they count for.
        _mainTrayBadge = Util.FindComponent<NotificationBadge>(mainBadgeHolder);

        // The MOTD, tournament, prize, message and login reward controls are all looked up under
        // the tray menu button.
        this._motdIconTexture = Util.GetObjectExactMatch(trayMenuGameObj, "Motd_icon").GetComponent<UITexture>();
        this._tournamentButton = Util.GetObjectExactMatch(trayMenuGameObj, "Tournment_btn").GetComponent<UIButton>();
        this._tournamentIconTexture = Util.GetObjectExactMatch(trayMenuGameObj, "Tournment_icon").GetComponent<UITexture>();
        var _tournamentBadgeHolder = Util.GetObjectExactMatch(gameObject, "TournmentBadgeHolder");
        this._tournmentBadge = Util.FindComponent<NotificationBadge>(_tournamentBadgeHolder);

        this._prizeButton = Util.GetObjectExactMatch(trayMenuGameObj, "Prize_btn").GetComponent<UIButton>();
        this._prizeIconTexture = Util.GetObjectExactMatch(trayMenuGameObj, "Prize_icon").GetComponent<UITexture>();
        var _prizeBadgeHolder = Util.GetObjectExactMatch(gameObject, "PrizeBadgeHolder");
        this._prizeBadge = Util.FindComponent<NotificationBadge>(_prizeBadgeHolder);

        this._messageButton = Util.GetObjectExactMatch(trayMenuGameObj, "Message_btn").GetComponent<UIButton>();
        this._messageIconTexture = Util.GetObjectExactMatch(trayMenuGameObj, "Message_icon").GetComponent<UITexture>();

        this._loginRewardButton = Util.GetObjectExactMatch(trayMenuGameObj, "LoginReward_btn").GetComponent<UIButton>();
        this._loginRewardIconTexture = Util.GetObjectExactMatch(trayMenuGameObj, "LoginReward_icon").GetComponent<UITexture>();

        var _messageBadgeHolder = Util.GetObjectExactMatch(gameObject, "MessageBadgeHolder");
        this._messageBadge = Util.FindComponent<NotificationBadge>(_messageBadgeHolder);

        GameObject gamecenterGameObj = Util.GetObjectExactMatch(gameObject, "Gamecenter_btn");
        this._gamecenterIconTexture = Util.GetObjectExactMatch(gamecenterGameObj, "Background").GetComponent<UITexture>();

        GameObject leaderboardGameObj = Util.GetObjectExactMatch(gameObject, "Leaderboards_btn");
        this._leaderboardsIconTexture = Util.GetObjectExactMatch(leaderboardGameObj, "Background").GetComponent<UITexture>();

        GameObject achievementsGameObj = Util.GetObjectExactMatch(gameObject, "Achievements_btn");
        this._achievementsIconTexture = Util.GetObjectExactMatch(achievementsGameObj, "Background").GetComponent<UITexture>();

        GameObject challengesGameObj = Util.GetObjectExactMatch(gameObject, "Challenges_btn");
        this._challengesIconTexture = Util.GetObjectExactMatch(challengesGameObj, "Background").GetComponent<UITexture>();

        // The game-center button starts hidden; Start wires its handler and shows it again on
        // every platform except "amazonapp".
        NGUITools.SetActive(gamecenterGameObj, false);

        // Sale and new banners come from tuning. The car New banner is shown only when the car
        // Sale banner is not, so the two never appear together.
        InitFlag("Cars_btn", "SaleBanner", Tuning.Instance.GarageShowCarSaleFlag);
        InitFlag("Cars_btn", "NewBanner", !Tuning.Instance.GarageShowCarSaleFlag && Tuning.Instance.GarageShowNewCarFlag);
        InitFlag("Gacha_btn", "SaleBanner", Tuning.Instance.GarageShowGachaSaleFlag);
        InitFlag("Parts_btn", "SaleBanner", Tuning.Instance.GarageShowPUSaleFlag);
        InitFlag("Style_btn", "SaleBanner", Tuning.Instance.GarageShowVUSaleFlag);

        // A return visit (not just logged in, not the first garage load, tutorial done and no
        // active flash sale) marks the garage to forward straight to the map in OnOpenScreen.
        if (Setup.Instance.loginListener.JustLoggedIn == false && _initialLoad == false && TutorialManager.Instance.IsTutorialCompleted() && FlashSaleManager.Instance.ActiveSale.IsActive == false)
        {
            _shouldGoToMap = true;
        }

        // Starts the tournament fetch chain; its callback ends in SetPrizeIcon, which also
        // refreshes the message and tray badges.
        SetTournmentIcon();

        RaceWarsManager.Instance.Refresh();

        // Grants the two decal items once per player after the tutorial. The "hol_dec" unlock is
        // set right after the grant, so later Awakes skip this block.
        if (TutorialManager.Instance.IsTutorialCompleted() && !UnlocksManager.Instance.IsUnlocked("hol_dec"))
        {
            Profile.AddItemToInventory(Profile.Instance.Recipe.Name, CarDB.GetVisualUpgradeMetaData(HOLIDAY_HOOD_DECAL_HASH));
            Profile.AddItemToInventory(Profile.Instance.Recipe.Name, CarDB.GetVisualUpgradeMetaData(HOLIDAY_BODY_DECAL_HASH));
            UnlocksManager.Instance.Unlock("hol_dec");
        }

        if ( EB.Sparx.Device.MobilePlatform != "amazonapp" )
        {
            // Registered only off "amazonapp"; OnDestroy unregisters under the same platform
            // check.
            PlayGamesPlatform.Instance.RegisterRevokeCallback(OnGooglePlayRevokePermissions);
        }

        var openXManager = OpenXManager.Instance;
        // Hands the player's level and tutorial state to OpenXManager before any interstitial is
        // requested in Start.
        openXManager.UserLevel = Profile.Instance.Level;
        openXManager.TutorialComplete = TutorialManager.Instance.IsTutorialCompleted();
        
        EB.Debug.Log("Setting OpenX Level and Tutorial Complete to = " + openXManager.UserLevel + ", " + openXManager.TutorialComplete);
    }

    /// <summary>
    /// Sets a banner child's active state. A missing button or flag object is skipped without
    /// error, so buttons that lack a given banner are allowed.
    /// </summary>
    private void InitFlag(string buttonName, string flagName, bool show)
    {
        GameObject buttonObj = Util.GetObjectExactMatch(gameObject, buttonName);
        if (buttonObj != null)
        {
            GameObject flagObj = Util.GetObjectExactMatch(buttonObj, flagName);
            if (flagObj != null)
            {
                NGUITools.SetActive(flagObj, show);
            }
        }
    }

    private void Start()
    {
        // With web-view buttons switched off in tuning, the prize and tournament buttons are
        // hidden and the tray slides the shorter 320 distance instead of 460.
        if(!Tuning.Instance.ToggleWebViewButtons)
		{
			GameObject prize = Util.GetObjectExactMatch(gameObject, "Prize_btn");
			GameObject tournament = Util.GetObjectExactMatch(gameObject, "Tournment_btn");
            NGUITools.SetActive(prize, false);
            NGUITools.SetActive(tournament, false);

            trayMenuDeltaY = 320;
        }

        // Only the first garage of the process opens the tray briefly, because _initialLoad is
        // cleared at the end of this method.
        if (_initialLoad) {
            StartCoroutine (OpenTrayOnFirstLoad());
        }

        _raceWarsTimerObj = Util.GetObjectExactMatch(gameObject,"RaceWarsChallengeTimer");

        Profile.Instance.GrantAllCachedRewards();
        RaceManager.Instance.IsOnlineOpponent = false;
        // Hides the back button on every screen that handles ShowBackButton; screens without that
        // handler are ignored because of DontRequireReceiver.
        ScreenManager.Instance.BroadcastMessage("ShowBackButton", false, SendMessageOptions.DontRequireReceiver);

        GameObject goObj = Util.GetObjectExactMatch(gameObject, "Options_btn");
        UIButtonTextureOnClick script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnOptionsClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "Parts_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnPartsClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "Style_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnStyleClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "Cars_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnCarsClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "Next_btn");
        this._nextBtn = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        this._nextBtn.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnNextClicked);
        
        // Cars_btn was already subscribed above. Removing one copy and adding it again leaves a
        // single OnCarsClicked subscription from this method.
        goObj = Util.GetObjectExactMatch(gameObject, "Cars_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick -= new UIButtonTextureOnClick.buttonEventHandler(OnCarsClicked);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnCarsClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "Gacha_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnGachaClicked);
        // The gacha button's tutorial arrow is kept so OnGachaClicked can hold back the gacha
        // screen while the arrow is showing.
        _gachaArrow = goObj.GetComponent<UITutorialArrow>();

        goObj = Util.GetObjectExactMatch(gameObject, "DailyGoal_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnDailyGoalClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "TrialPay_btn");
        // Trial pay slides to the sale position when a sale is on, to the normal position when
        // shown without a sale, and back to hidden otherwise.
        if(ShouldShowTrialPay())
        {
            if (CheckForSale.SaleOn())
            {
                AnimatePosition.Do(this._trialSliderGameObj,EZAnimation.ANIM_MODE.To,this._trialTabLocations[TRIAL_PLAY_STATUS.SHOW_SALE_ON],EZAnimation.sinusOut,0.2f,1f,null,null);
            }
            else
            {
                AnimatePosition.Do(this._trialSliderGameObj, EZAnimation.ANIM_MODE.To, this._trialTabLocations[TRIAL_PLAY_STATUS.SHOW], EZAnimation.sinusOut, 0.2f, 1f, null, null);
            }
        }
        else
        {
            AnimatePosition.Do(this._trialSliderGameObj, EZAnimation.ANIM_MODE.To, this._trialTabLocations[TRIAL_PLAY_STATUS.HIDE], EZAnimation.sinusOut, 0.2f, 1f, null, null);
        }

        // The game-center button is wired and shown only off "amazonapp", which matches the revoke
        // callback registration in Awake.
        if(EB.Sparx.Device.MobilePlatform != "amazonapp")
        {
            goObj = Util.GetObjectExactMatch(gameObject, "Gamecenter_btn");
            script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
            script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnGameCenterClicked);
            NGUITools.SetActive(goObj, true);
        }

        goObj = Util.GetObjectExactMatch(gameObject, "ButtonControls");
        NGUITools.SetActive(goObj, false);

        goObj = Util.GetObjectExactMatch(gameObject, "Achievements_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnAchievementClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "Leaderboards_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnLeaderboardClicked);

        goObj = Util.GetObjectExactMatch(gameObject, "Challenges_btn");
        NGUITools.SetActive(goObj, false);

        // The game-center arrow stays visible only when Google Play Games is already signed in;
        // OnGpgConnected turns it on after a later sign-in.
        goObj = Util.GetObjectExactMatch(gameObject, "Gamecenter_arrow");
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            NGUITools.SetActive(goObj, false);
        }

        // The challenge badge starts hidden until UpdateMessageBadge finds active challenges.
        _badgeObj = Util.GetObjectExactMatch(gameObject, "badge");
        NGUITools.SetActive(_badgeObj, false);

        goObj = Util.GetObjectExactMatch(gameObject, "TrayMenu_btn");
        script = Util.FindComponent<UIButtonTextureOnClick>(goObj);
        script.onButtonClick += new UIButtonTextureOnClick.buttonEventHandler(OnTrayMenuClicked);

        MapManager.Instance.ShowMap(false);

        // With no login state yet, a login starts. Otherwise a signed-in user without a name is
        // asked for one once their last completed tutorial id is 17 or more.
        if (Hub.Instance.LoginManager.LoginState == LoginState.None)
        {
            Setup.Instance.Login(false);
        }
        else if (!Hub.Instance.LoginManager.LocalUser.HasName && Profile.Instance.LastCompletedTutorialId >= 17)
        {
            Hub.Instance.LoginManager.ChangeName();
        }

        EB.Debug.Log("isActive = " + gameObject.activeSelf);

        // Runs for as long as this component lives and saves pending upgrades once a second.
        StartCoroutine(CheckUpgrades());
        EB.Sequence.Component.Activate(gameObject, "OnGarageStart", typeof(SequenceEvent_GameEvent));

        UserGuideManager.Instance.StartGuideInGarage();
        
        LoadMiscTextures();

        // The gacha box texture is recorded with the others so ReleaseTexture releases it too.
        string giftGachaTexture = "ui_gacha/Gacha_Box_3";
        this.texturesLoaded.Add(giftGachaTexture);
        TexturePoolManager.Instance.LoadTexture(giftGachaTexture, this, this.OnGachaTextureLoaded);

        // Checked before _initialLoad is cleared below, so the first garage of the process never
        // shows the interstitial.
        if (ShouldShowChartboost())
        {
            OpenXManager.Instance.ShowInterstitial();
        }

        // The race wars timer is shown only when the info tab should display and a challenge
        // display time has been recorded (non-zero).
        if(RaceWarsManager.Instance.ShouldDisplayInfoTab())
        {
            if(RaceWarsManager.Instance.RWChallengeInfo.challengeDisplayedTime != 0)
            {
                NGUITools.SetActive(_raceWarsTimerObj,true);
            }
            else
            {
                NGUITools.SetActive(_raceWarsTimerObj,false);
            }
        }
        else
        {
            NGUITools.SetActive(_raceWarsTimerObj,false);
        }

        // From here on every later garage instance treats itself as a return visit.
        _initialLoad = false;
    }

    /// <summary>
    /// Both focus gain and focus loss lead to a forced tournament refresh.
    /// </summary>
    void OnApplicationFocus()
    {
        DoTournamentRefresh();
    }

    /// <summary>
    /// Refreshes after a web view closes so the tournament, prize and message badges match what the
    /// player just saw.
    /// </summary>
    void OnWebViewClosed()
    {
        DoTournamentRefresh();
    }

    /// <summary>
    /// Forces a tournament fetch and, in the callback, recomputes the tournament status and the
    /// tray total. OnTournamentFetch also starts SetPrizeIcon, which totals the tray badge a second
    /// time once prizes arrive.
    /// </summary>
    void DoTournamentRefresh()
    {
        TournamentManager.Instance.Fetch(true, EB.SafeAction.Wrap(this, () =>
        {
            OnTournamentFetch();
            SetTrayNotifications();
        }));
    }


    // Update is called once per frame
    void Update()
    {
        // The timeout check runs every frame; its own static flag keeps the expiry popup from
        // opening twice.
        ManageRWChallengeTimeOut();

        // A gamepad activate press counts as Next only while the Next button's collider is
        // enabled, no popup is open and the garage is the active screen.
        if (this._nextBtn != null)
        {
            BoxCollider buttonCollider = this._nextBtn.gameObject.GetComponentInChildren<BoxCollider>();
            if (buttonCollider != null)
            {
                if(buttonCollider.enabled)
                {
                    if(FastGamepad.ActivateButtonPressed())
                    {
                        if(ScreenManager.Instance.GetActivePopup() == null)
                        {
                            if(ScreenManager.Instance.GetActiveScreen() == this.gameObject)
                            {
                                this.OnNextClicked(this.gameObject);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports whether the race just finished was a won story race that reached the last slot of
    /// its class map, so OnOpenScreen keeps the player in the garage instead of jumping to the map.
    /// </summary>
    bool CheckForClassComplete()
    {
        string race = Profile.Instance.JustFinishedRaceId;
        bool isWon = false;
        int raceIndex = 0;
        int maxRaceIndex = 0;
      
        // No recorded race (null or empty) means nothing was just finished, so there is no class
        // to complete.
        if (race == null || race == string.Empty)
        {
            return false;
        }

        RaceDB.RACE_MODE rm = RaceDB.GetRaceMode(race);

        if (rm != RaceDB.RACE_MODE.STORY)
        {
            return false;
        }

        // The map id is built from the race's class, its story mode and the DRAG race type.
        string mapId = MapManager.GetMapId(RaceDB.GetClass(race), rm, RaceDB.RACE_TYPE.DRAG);
        isWon = Profile.Instance.IsRaceWon(race);
        raceIndex = MapManager.Instance.GetRaceIndex(race);
        maxRaceIndex = MapManager.Instance.GetMapRaceCount(mapId);

        // Maps with zero or one race never count as a completed class here.
        if (maxRaceIndex <= 1)
        {
            return false;
        }

        // Example: a map with 5 races gives maxRaceIndex 5, so a won race at index 4 returns true,
        // while index 3 returns false even when won.
        return isWon && raceIndex >= (maxRaceIndex - 1);
    }

    /// <summary>
    /// True while race wars is on, its first-time experience is not completed and the last tutorial
    /// is running; OnOpenScreen then stays in the garage.
    /// </summary>
    bool CheckForRacewarsFTE()
    {
        return RaceWarsManager.Instance.RaceWarsOn && !RaceWarsManager.Instance.CompletedFTE && RaceWarsManager.Instance.RuningLastTutorial == true;
    }

    /// <summary>
    /// Opens the expiry popup once a displayed race wars challenge has run out of time, but only
    /// while no popup is open.
    /// </summary>
    void ManageRWChallengeTimeOut()
    {
        if(Tuning.Instance.RaceWarsToggle && RaceWarsManager.Instance.RaceWarsOn && !ScreenManager.Instance.PopupOpen)
        {
            if(RaceWarsManager.Instance.RWChallengeInfo.GetChallengeTimeRemaining() < 0 && !RaceWarsTimeExpiredPopupUI._timeoutOpen &&
                RaceWarsManager.Instance.RWChallengeInfo.challengeDisplayedTime != 0)
            {
                // The static flag is set before the popup opens so later frames see it and do not
                // queue the popup again.
                RaceWarsTimeExpiredPopupUI._timeoutOpen = true;
                ScreenManager.Instance.OpenPopup("RaceWarsTimeExpiredPopupUI",true);
                NGUITools.SetActive(_raceWarsTimerObj,false);
            }
        }
    }

    /// <summary>
    /// Requests each garage icon texture and records its name for release. The tournament,
    /// game-center and daily-goal icons pick their variant from the state at load time, and a later
    /// state change does not reload them here.
    /// </summary>
    void LoadMiscTextures()
    {
        string texName = (TournamentManager.Instance.Latest != null && TournamentManager.Instance.Latest.isTestTrackEvent) ? "ui_misc/test_track_banner_icon" : "ui_misc/tournament_icon";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnTournamentIconTextureLoaded);

        texName = "ui_misc/prize_icon";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnPrizeIconTextureLoaded);

        texName = "ui_misc/message_icon";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnMessageIconTextureLoaded);

        texName = "ui_misc/motd_icon";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnMessageOfTheDayTextureLoaded);

        texName = "ui_misc/daily_login_reward_icon";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnLoginRewardTextureLoaded);

        texName = "ui_misc/tray_icon";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnTrayMenuTextureLoaded);

        string gamecenterIcon = string.Empty;
        // The signed-in game-center icon is used only when Google Play Games is already
        // authenticated; OnGpgConnected and the revoke handler swap it later.
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            gamecenterIcon = "ui_misc/googleplay_icon";
        }
        else
        {
            gamecenterIcon = "ui_misc/googleplus_icon";
        }
        texturesLoaded.Add(gamecenterIcon);
        TexturePoolManager.Instance.LoadTexture(gamecenterIcon, this, OnGamecenterTextureLoaded);

        texName = "ui_misc/gc_leaderboards";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnLeaderboardsTextureLoaded);
        
        texName = "ui_misc/gc_achievements";
        texturesLoaded.Add(texName);
        TexturePoolManager.Instance.LoadTexture(texName, this, OnAchievementsTextureLoaded);

        // All daily objectives complete selects the completed-goals icon; both branches share the
        // same callback.
        if (ObjectivesManager.Instance.AllObjectivesComplete() == true)
        {
            texName = "ui_misc/daily_goals_icon_completed";
            texturesLoaded.Add(texName);
            TexturePoolManager.Instance.LoadTexture(texName, this, OnDailyGoalTextureLoaded);
        }
        else
        {
            texName = "ui_misc/daily_goals_icon";
            texturesLoaded.Add(texName);
            TexturePoolManager.Instance.LoadTexture(texName, this, OnDailyGoalTextureLoaded);
        }
    }

    /// <summary>
    /// Each texture callback below ignores a null texture, so a failed load leaves the widget's
    /// current texture in place.
    /// </summary>
    void OnTournamentIconTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            // For a test-track tournament the icon's rotation is reset and it is scaled to 52 by
            // 52 before the texture is applied.
            if (TournamentManager.Instance.Latest != null && TournamentManager.Instance.Latest.isTestTrackEvent)
            {
                _tournamentIconTexture.gameObject.transform.rotation = new Quaternion(0f, 0f, 0f, 0f);
                _tournamentIconTexture.gameObject.transform.localScale = new Vector3(52, 52, 1);
            }

            _tournamentIconTexture.mainTexture = texture;
        }
    }

    void OnPrizeIconTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _prizeIconTexture.mainTexture = texture;
            // The prize icon uses a fixed 112 by 112 scale instead of MakePixelPerfect.
            _prizeIconTexture.gameObject.transform.localScale = new Vector3(112, 112, 1);
        }
    }

    void OnMessageIconTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _messageIconTexture.mainTexture = texture;
            // MakePixelPerfect resizes the NGUI widget to the texture's native size, so the icon's
            // prefab size is replaced.
            _messageIconTexture.MakePixelPerfect();
        }
    }

    void OnMessageOfTheDayTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _motdIconTexture.mainTexture = texture;
            _motdIconTexture.MakePixelPerfect();
        } 
    }

    void OnLoginRewardTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _loginRewardIconTexture.mainTexture = texture;
            _loginRewardIconTexture.MakePixelPerfect();
        }
    }

    void OnTrayMenuTextureLoaded(Texture2D texture)
    {
        _trayMenuIconTexture.mainTexture = texture;
    }

    void OnGamecenterTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _gamecenterIconTexture.mainTexture = texture;
            _gamecenterIconTexture.MakePixelPerfect();
        }
    }

    void OnLeaderboardsTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _leaderboardsIconTexture.mainTexture = texture;
            _leaderboardsIconTexture.MakePixelPerfect();
        }
    }

    void OnAchievementsTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _achievementsIconTexture.mainTexture = texture;
            _achievementsIconTexture.MakePixelPerfect();
        }
    }

    void OnChallengesTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _challengesIconTexture.mainTexture = texture;
            _challengesIconTexture.MakePixelPerfect();
        }
    }

    void OnGachaTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            // The gacha texture is applied without resizing, so the button keeps its prefab size.
            this._gachaIconTexture.mainTexture = texture;
        }
    }

    void OnDailyGoalTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _dailyGoalTexture.mainTexture = texture;
            _dailyGoalTexture.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Runs each time the garage screen opens: it either forwards a return visit to the map or
    /// prepares the garage and fires the ready event.
    /// </summary>
    void OnOpenScreen()
    {
        ScreenManager.Instance.DisplayLoadingScreen(false, "ResetGarage");
        ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", false, SendMessageOptions.DontRequireReceiver);

        // Init is broadcast to every child component of the garage on each open.
        gameObject.BroadcastMessage("Init");

        EB.Debug.Log("isActive = " + gameObject.activeSelf);

        // Either queues the while-away rewards popup or marks that screen as already displayed so
        // it is not offered later.
        if (OnlineRaceManager.Instance.ShouldDisplayWhileAwayRewardScreen())
        {
            ScreenManager.Instance.QueuePopup("OnlineRaceWhileAwayUI");
        }
        else
        {
            OnlineRaceManager.Instance.SetWhileAwayRewardScreenDisplayed();
        }
	
		UpdateDailyGoalBadge();
        GameCenterChallengeManager.Instance.RefreshReceivedChallenges();
        GameCenterChallengeManager.Instance.GameCenterChallengeDisplayUI();

        // The map flag from Awake is consumed here, so a single garage instance forwards to the
        // map at most once.
        if (_shouldGoToMap)
        {
            _shouldGoToMap = false;
            // The user guide, the race wars first-time experience or a just-completed class keep
            // the player in the garage; any other return visit goes straight to the map.
            if (UserGuideManager.Instance.ShouldStayInGarage || CheckForRacewarsFTE() || CheckForClassComplete())
            {
                OnGarageReady();
                ScreenManager.Instance.DisplayLoadingScreen(false, "ResetGarage");
            }
            else
            {
                OnNextClicked(this.gameObject);
            }
        }
        else
        {
            // Copies the static flag, which Start clears; objectives are also shown on first load
            // only when at least one objective exists.
            bool _firstLoad = _initialLoad;
            
            if (!CheckForRacewarsFTE() && TutorialManager.Instance.IsTutorialCompleted())
            {
                // If this is the first time loading and there are objectives, show them or
                // when any objective is complete
                if ((_firstLoad && ObjectivesManager.Instance.Objectives.Count > 0) || ObjectivesManager.Instance.AnyObjectiveComplete(true))
                {
                    _shouldShowObjectives = true;
                }
            }

            // The MOTD button and goal panel are set up only on this path, not when the garage
            // stays put after a forward check.
            SetupMOTDButton();
            OnGarageReady();
        }

        // The user guide's "Show me" on a race's results loaded the garage for the parts screen.
        if (UserGuideManager.Instance.MustLoadPerformanceUpgrade())
        {
            OnPartsClicked(gameObject);
        }
    }
    
    /// <summary>
    /// Loops for the life of the component and saves upgrades once a second, skipping any second in
    /// which a popup is active.
    /// </summary>
    IEnumerator CheckUpgrades()
    {
        while (true)
        {
            bool noPopupOpen = ScreenManager.Instance.GetActivePopup() == null;
            if (noPopupOpen == true)
            {
                // Don't upgrade with popup open to try and prevent race conditions
                Profile.Instance.Recipe.savingUpgrades(EB.SafeAction.Wrap(this, (bool success) =>
                {
                    
                }));
            }
            
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// A locked class shows an OK-only confirmation popup and stays in the garage; otherwise the
    /// map opens and the camera and sequence get the Next event.
    /// </summary>
    void OnNextClicked(GameObject caller)
    {
        if (!MapManager.Instance.IsUnlocked(Profile.Instance.Recipe.CarClass))
        {
            // The popup's script may be missing, in which case the popup opens without its title
            // and body being set.
            GameObject obj = ScreenManager.Instance.OpenPopup("ConfirmationUI");

            ConfirmationUI script = obj.GetComponent<ConfirmationUI>();
            if (script != null)
            {
                script.SetParameters("ID_UI_UNLOCK_REQUIRED_TITLE", "ID_UI_UNLOCK_REQUIRED_BODY", PopupScript.POPUP_TYPE.OK, "ID_UI_COMMON_OK", string.Empty, null);
            }
        }
        else
        {
            ScreenManager.Instance.OpenScreen("MapUI");
            
            // The camera is told by message, so the map camera move follows the screen change.
            UICameraController.Instance.SendMessage("NextSelected");
            ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);

            EB.Sequence.Component.Activate(this.gameObject, "OnGarageNextClicked", typeof(SequenceEvent_GameEvent));
        }
    }

    bool ShouldOpenAndroidRewardScreen()
    {
        return false;
    }
    
    void OnBackClicked()
    {
        ScreenManager.Instance.OpenPopup("BackConfirmationUI");
    }

    void OnCameraClicked()
    {
        ScreenManager.Instance.OpenScreen("CameraUI");
        UICameraController.Instance.SelectionMade("CAMERA");
        ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
    }

    void OnFBClicked()
    {
        // A blocking wait popup is shown only when Facebook is not logged in; nothing is done for
        // a player who is already logged in.
        if (!Hub.Instance.FacebookManager.IsLoggedIn)
        {
            ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
            Hub.Instance.LoginManager.LoginFacebook();
        }
    }

    /// <summary>
    /// The back button is re-enabled only after the tutorial is complete, so style stays a one-way
    /// step during the tutorial.
    /// </summary>
    void OnStyleClicked(GameObject caller)
    {
        ScreenManager.Instance.OpenScreen("VisualUpgradeUI");
        UICameraController.Instance.SelectionMade("VISUAL");
        if (TutorialManager.Instance.IsTutorialCompleted() == true)
        {
            ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
        }
        EB.Sequence.Component.Activate(this.gameObject, "OnStyleClicked", typeof(SequenceEvent_GameEvent));
    }

    /// <summary>
    /// Also reached from OnOpenScreen when the user guide asks for the performance upgrade screen.
    /// </summary>
    void OnPartsClicked(GameObject caller)
    {
        ScreenManager.Instance.OpenScreen("PerformanceUpgradeUI");
        UICameraController.Instance.SelectionMade("PERFORMANCE");
        ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);

        EB.Sequence.Component.Activate(this.gameObject, "OnGaragePartsClicked", typeof(SequenceEvent_GameEvent));
    }

    void OnCarsClicked(GameObject caller)
    {
        ScreenManager.Instance.OpenScreen("MyCarsUI");
        UICameraController.Instance.SelectionMade("MY_CARS");
        ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
    }

    /// <summary>
    /// The sequence event fires on every click, but the gacha screen opens only when the tutorial
    /// arrow is not active; the back button is enabled either way.
    /// </summary>
    void OnGachaClicked(GameObject caller)
    {
        EB.Sequence.Component.Activate(null, "OnGachaClicked", typeof(SequenceEvent_GameEvent));
		bool shouldOpen = true;
		if(_gachaArrow != null && _gachaArrow.isArrowActive)
		{
			shouldOpen = false;
		}

       
		if(shouldOpen)
			ScreenManager.Instance.OpenScreen("NewGachaUI");

        ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
    }

    /// <summary>
    /// Sets OnClose so the daily goal badge is recomputed when the goal screen closes.
    /// </summary>
    void OnDailyGoalClicked(GameObject caller)
    {
        GameObject goalObj = ScreenManager.Instance.OpenScreen("DailyGoalUI", true);

        DailyGoalUI goalUI = goalObj.GetComponent<DailyGoalUI>();
        goalUI.OnClose = UpdateDailyGoalBadge;
    }
	
    void OnMotdClicked(GameObject caller)
    {
        EB.Debug.LogWarning("OnMotdClicked");
        ScreenManager.Instance.OpenPopup("MotdPopupUI");
    }

    /// <summary>
    /// Requests an offer URL and hides the blocking popup when the reply comes; the browser opens
    /// only when a non-empty URL comes back.
    /// </summary>
    void OnTrialPayClicked(GameObject caller)
    {
        string trialPaySource = "TrialPay_Android";
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        Hub.Instance.WalletManager.GetOfferUrl(trialPaySource, EB.SafeAction.Wrap(this, (string err, string url) =>
        {
            ScreenManager.Instance.HideBlockingOperationUI();
            if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
            }
        }));
    }

    void OnOptionsClicked(GameObject caller)
    {
        ScreenManager.Instance.OpenScreen("OptionsUI");
        ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
    }

    /// <summary>
    /// Each call toggles the tray by reversing its LerpAnimation. With endPoint.y 0 and delta 460,
    /// the slide runs from 0 to 460; the next call runs from 460 to -460 + 460 = 0. A call during a
    /// running animation does not move the tray.
    /// </summary>
    void OnTrayMenuClicked(GameObject caller)
    {
        _trayMenuOpen = !_trayMenuOpen;

        GameObject trayMenuObj = Util.GetObjectExactMatch(gameObject, "Tray_menu");
        GameObject trayArrow = Util.GetObjectExactMatch(gameObject, "TrayMenu_arrow");

        float delta = trayMenuDeltaY;

        if (trayMenuObj != null)
        {
            LerpAnimation script = Util.FindComponent<LerpAnimation>(trayMenuObj);
            if (!script.IsAnimating())
            {
                script.startPoint.y = script.endPoint.y;
                script.endPoint.y = -script.startPoint.y + delta;
                script.BeginAnimation();
            }
        }

        if (trayArrow != null)
        {
            // The arrow turns 180 degrees on z per call, so two calls bring it back to its
            // starting angle.
            LerpRotationAnimation script = Util.FindComponent<LerpRotationAnimation>(trayArrow);
            if (!script.IsAnimating())
            {
                script.startPoint = trayArrow.transform.eulerAngles;
                script.endPoint = trayArrow.transform.eulerAngles - new Vector3(0f, 0f, 180f);
                script.BeginAnimation();
            }
        }

    }

    void OnControlsClicked()
    {
        if (EBGamepad.Instance.GamepadType == EBGamepad.GAMEPAD_TYPE.KEYBOARD)
        {
            ScreenManager.Instance.OpenPopup("KeyboardControlsUI");
        }
        else
        {
            ScreenManager.Instance.OpenPopup("ControlsUI");
        }
    }

    /// <summary>
    /// Slides the game-center options panel open or shut with the same reversal as the tray,
    /// signing in to Google Play Games first when needed.
    /// </summary>
    void OnGameCenterClicked(GameObject caller)
    {
        GameObject gcOptionsObj = Util.GetObjectExactMatch(gameObject, "Gamecenter_options");
        GameObject gcArrow = Util.GetObjectExactMatch(gameObject, "Gamecenter_arrow");
        float delta = 0f;
        
        delta = gameCenterDeltaY_Android;
        
        // When not signed in, it authenticates and returns; on success it swaps the icon, shows
        // the arrow and calls itself again, which now skips this block and slides the panel. On
        // failure only the blocking popup is hidden.
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
            PlayGamesPlatform.Instance.Authenticate((bool success) =>
            {
                ScreenManager.Instance.HideBlockingOperationUI();
                if (success)
                {
                    OnGpgConnected();

                    OnGameCenterClicked(this.gameObject);
                }
            });
            return;
        }
        
        if (gcOptionsObj != null)
        {
            LerpAnimation script = Util.FindComponent<LerpAnimation>(gcOptionsObj);
            if (!script.IsAnimating())
            {
                script.startPoint.y = script.endPoint.y;
                script.endPoint.y = -script.startPoint.y + delta;
                script.BeginAnimation();
            }
        }
        
        if (gcArrow != null)
        {
            LerpRotationAnimation script = Util.FindComponent<LerpRotationAnimation>(gcArrow);
            if (!script.IsAnimating())
            {
                script.startPoint = gcArrow.transform.eulerAngles;
                script.endPoint = gcArrow.transform.eulerAngles - new Vector3(0f, 0f, 180f);
                script.BeginAnimation();
            }
        }
    }

    /// <summary>
    /// Runs on a Google Play Games revoke and acts only when the player is no longer authenticated:
    /// it hides the arrow, swaps in the signed-out icon and toggles the options panel with the same
    /// slide logic as OnGameCenterClicked.
    /// </summary>
    void OnGooglePlayRevokePermissions()
    {
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            EB.Debug.LogWarning("Google Play Games is not authenticated!");

            GameObject gcArrow = Util.GetObjectExactMatch(gameObject, "Gamecenter_arrow");
            NGUITools.SetActive(gcArrow, false);

            string gamecenterIcon = "ui_misc/googleplus_icon";
            if (!texturesLoaded.Contains(gamecenterIcon))
            {
                texturesLoaded.Add(gamecenterIcon);
            }
            TexturePoolManager.Instance.LoadTexture(gamecenterIcon, this, OnGamecenterTextureLoaded);

            GameObject gcOptionsObj = Util.GetObjectExactMatch(gameObject, "Gamecenter_options");
            gcArrow = Util.GetObjectExactMatch(gameObject, "Gamecenter_arrow");
            float delta = 0f;

            delta = gameCenterDeltaY_Android;

            if (gcOptionsObj != null)
            {
                LerpAnimation script = Util.FindComponent<LerpAnimation>(gcOptionsObj);
                if (!script.IsAnimating())
                {
                    script.startPoint.y = script.endPoint.y;
                    script.endPoint.y = -script.startPoint.y + delta;
                    script.BeginAnimation();
                }
            }

            if (gcArrow != null)
            {
                LerpRotationAnimation script = Util.FindComponent<LerpRotationAnimation>(gcArrow);
                if (!script.IsAnimating())
                {
                    script.startPoint = gcArrow.transform.eulerAngles;
                    script.endPoint = gcArrow.transform.eulerAngles - new Vector3(0f, 0f, 180f);
                    script.BeginAnimation();
                }
            }
        }
    }

    /// <summary>
    /// Switches to the signed-in game-center icon and shows the arrow after a successful sign-in.
    /// </summary>
    void OnGpgConnected()
    {
        string gamecenterIcon = "ui_misc/googleplay_icon";
        if (!texturesLoaded.Contains(gamecenterIcon))
        {
            texturesLoaded.Add(gamecenterIcon);
        }
        TexturePoolManager.Instance.LoadTexture(gamecenterIcon, this, OnGamecenterTextureLoaded);

        GameObject gcArrow = Util.GetObjectExactMatch(gameObject, "Gamecenter_arrow");
        if (gcArrow != null)
        {
            NGUITools.SetActive(gcArrow, true);
        }
    }

    void OnAchievementClicked(GameObject caller)
    {
        Hub.Instance.GameCenterManager.ShowAchievementsUI();
    }

    void OnChallengeClicked(GameObject caller)
    {
        Hub.Instance.GameCenterManager.DisplayGcChallengeUI();
    }

    void OnLeaderboardClicked(GameObject caller)
    {
        Hub.Instance.GameCenterManager.ShowLeaderboardUI();
    }

    /// <summary>
    /// Before the tutorial is done, the MOTD button is dimmed and disabled and the method returns
    /// early, so the goal progress panel is not shown. With no MOTD templates it is also dimmed,
    /// but the goal panel still shows.
    /// </summary>
    void SetupMOTDButton()
    {
        if (!TutorialManager.Instance.IsTutorialCompleted())
        {
            _motdIconTexture.gameObject.collider.enabled = false;
            _motdIconTexture.alpha = 0.3f;
            return;
        }

        if (Hub.Instance.MOTDManager.Templates.Count == 0)
        {
            _motdIconTexture.gameObject.collider.enabled = false;
            _motdIconTexture.alpha = 0.3f;
        }
        
        // Show the goal progress panel persistently
        GameObject goalProgress = GameObject.Find("GoalProgressPanelUI");
        if (goalProgress != null)
        {
            goalProgress.GetComponent<GoalProgressPanel>().ShowProgress();
        }
    }

    /// <summary>
    /// Fires the OnGarageReady sequence event that marks the garage as settled.
    /// </summary>
    void OnGarageReady()
    {
        EB.Debug.Log("Daily reward not shown, firing OnGarageReady");
        EB.Sequence.Component.Activate(gameObject, "OnGarageReady", typeof(SequenceEvent_GameEvent));
    }

    /// <summary>
    /// True only when a latest tournament exists, has time left and is marked NOT_SEEN.
    /// </summary>
    bool WillShowNewTournamentPopup()
    {
        TournamentManager.TournamentInfo info = TournamentManager.Instance.Latest;
        if (info == null) return false;
        int t = info.ends - EB.Time.Now;
        if (t > 0 && info.SeenStatus == TournamentManager.TournamentInfo.TOURNAMENT_SEEN_STATUS.NOT_SEEN)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Example: with ends 1000 and now 900, t is 100 and the result is LIVE. At now 1000, t is 0,
    /// so the result is CALCULATING_RESULTS until the ended flag is set, then ENDED.
    /// </summary>
    TOURNAMENT_STATUS GetTournamentStatus()
    {
        TournamentManager.TournamentInfo info = TournamentManager.Instance.Latest;

        if (info == null) return TOURNAMENT_STATUS.NONE; // hide all

        int t = info.ends - EB.Time.Now;
        if (t > 0) return TOURNAMENT_STATUS.LIVE;
        if (info.ended == false) return TOURNAMENT_STATUS.CALCULATING_RESULTS;
        if (info.rank == -1) return TOURNAMENT_STATUS.ENDED;
        return TOURNAMENT_STATUS.ENDED;
    }

    /// <summary>
    /// Badge shows completed goals minus newly completed ones. With 5 completed and 2 new the label
    /// reads "3" at full alpha; at 0 or below the label text is still set but the panel is hidden
    /// through alpha 0.
    /// </summary>
    private void UpdateDailyGoalBadge()
    {
        int goalsComplete = ObjectivesManager.Instance.GetCompletedCount() - Profile.Instance.NewGoalsCompleted;

        GameObject badge = Util.GetObjectExactMatch(this.gameObject, "DailyGoal_badge");
        UIPanel panel = badge.GetComponent<UIPanel>();

        UILabel label = Util.GetObjectExactMatch(badge, "label_circle").GetComponent<UILabel>();
        label.text = goalsComplete.ToString();

        panel.alpha = goalsComplete > 0 ? 1.0f : 0;
    }

    void UpdateTournamentCounter()
    {
        TournamentManager.TournamentInfo info = TournamentManager.Instance.Latest;

        if (info != null)
        {
            // Clamped at zero, so a tournament past its end shows a zero time rather than a
            // negative one.
            int t = Mathf.Max(0, info.ends - EB.Time.Now);
            _tournamentDescLabel.text = EB.Localizer.FormatTime(t, true);
        }
    }

    MESSAGE_STATUS GetMessageStatus()
    {
        if ( TournamentManager.Instance.MessageCount > 0 )
            return MESSAGE_STATUS.MESSAGE;
        return MESSAGE_STATUS.NONE;
    }

    /// <summary>
    /// Counts prizes to show once PrizesManager finishes refreshing, styles the prize icon from
    /// that count, then updates the message badge and the tray total from inside the same callback.
    /// </summary>
    void SetPrizeIcon()
    {
        int prizeDisplayCount = 0;
        int unclaimedPrizes = 0;
        int unseenTickets = 0;

        PRIZE_STATUS status = PRIZE_STATUS.NONE;

        _forceUpdate = true;
        
        PrizesManager.Refresh(EB.SafeAction.Wrap(this, (bool prizes) =>
        {
            // Counting is per item, not per box: a box holding three unclaimed items adds 3.
            foreach (PrizeBox box in PrizesManager.Prizes)
            {
                foreach (RedeemerItem item in box.Items)
                {
                    // A raffle ticket received after the last prize check counts as unseen. Older
                    // raffle tickets, like every other item, count only when their box is
                    // unclaimed (Claimed == -1).
                    if (item.Data == "raffle_ticket" && Profile.Instance.LastPrizeCheckTime < box.Received)
                    {
                        ++unseenTickets;
                    }
                    else if (box.Claimed == -1)
                    {
                        ++unclaimedPrizes;
                    }
                    
                }
            }

            // Example: 2 unclaimed items plus 1 unseen ticket gives 3, so the badge reads 3 and
            // the icon is full alpha and clickable; 0 dims it to 0.3 and disables its collider.
            prizeDisplayCount = unclaimedPrizes + unseenTickets;

            if (prizeDisplayCount > 0) status = PRIZE_STATUS.PRIZE;

            if (status == PRIZE_STATUS.PRIZE)
            {
                _prizeBadge.Notifications = prizeDisplayCount;
                _prizeIconTexture.alpha = 1f;
                _prizeIconTexture.gameObject.collider.enabled = true;
            }
            else
            {
                _prizeBadge.Notifications = 0;
                _prizeIconTexture.alpha = 0.3f;
                _prizeIconTexture.gameObject.collider.enabled = false;
            }

            SetMessageIcon();

            SetTrayNotifications();
        }));

        _forceUpdate = false;
    }

    /// <summary>
    /// The message badge always mirrors TournamentManager's message count.
    /// </summary>
    void SetMessageIcon()
    {
        MESSAGE_STATUS status = GetMessageStatus();
        _messageBadge.Notifications = TournamentManager.Instance.MessageCount;
    }

    /// <summary>
    /// Fetches tournament data and hands the result to OnTournamentFetch.
    /// </summary>
    void SetTournmentIcon()
    {
        TournamentManager.Instance.Fetch(_forceUpdate, EB.SafeAction.Wrap(this, OnTournamentFetch));
        _forceUpdate = false;
    }

    /// <summary>
    /// Recomputes the tournament status and restyles the icon and badge only when it differs from
    /// the static last status, then always moves on to SetPrizeIcon.
    /// </summary>
    void OnTournamentFetch()
    {
        EB.Coroutines.ClearInterval(_tournamentUpdate);

        TOURNAMENT_STATUS status = GetTournamentStatus();
        if (_tournmentStatus != status)
        {
            _tournmentStatus = status;

            switch (_tournmentStatus)
            {
                // NONE dims the icon and disables clicks; ENDED is clickable without a badge; LIVE
                // and CALCULATING_RESULTS are clickable and show a badge of 1.
                case TOURNAMENT_STATUS.NONE:
                    _tournmentBadge.Notifications = 0;
                    _tournamentIconTexture.gameObject.collider.enabled = false;
                    _tournamentIconTexture.alpha = 0.3f;
                    break;
                case TOURNAMENT_STATUS.ENDED:
                    _tournmentBadge.Notifications = 0;
                    _tournamentIconTexture.gameObject.collider.enabled = true;
                    _tournamentIconTexture.alpha = 1f;
                    break;
                case TOURNAMENT_STATUS.LIVE:
                    _tournmentBadge.Notifications = 1;
                    _tournamentIconTexture.gameObject.collider.enabled = true;
                    _tournamentIconTexture.alpha = 1f;
                    break;
                case TOURNAMENT_STATUS.CALCULATING_RESULTS:
                    _tournmentBadge.Notifications = 1;
                    _tournamentIconTexture.gameObject.collider.enabled = true;
                    _tournamentIconTexture.alpha = 1f;
                    break;
            }
        }

        SetPrizeIcon();
    }

    /// <summary>
    /// Opens the tournament web view and clears the tournament badge locally, then recomputes the
    /// tray total so it drops at once.
    /// </summary>
    void OnTabClicked(GameObject caller)
    {
        EnableGlow(caller.transform.parent.gameObject);
        ScreenManager.OpenWebView(ScreenManager.PageType.TournamentInfo, false);
        _tournmentBadge.Notifications = 0;
        SetTrayNotifications();
    }

    void OnPrizeTabClicked(GameObject caller)
    {
        // Records the check time first, so raffle tickets received before now stop counting as
        // unseen in the next SetPrizeIcon.
        Profile.Instance.SetLastPrizeCheckTimeNow();
        EnableGlow(caller.transform.parent.gameObject);
        ScreenManager.OpenWebView(ScreenManager.PageType.Prizes, false);
    }

    void OnMessageTabClicked(GameObject caller)
    {
        // Clears the message badge after opening the messages web view, then recomputes the tray
        // total.
        EnableGlow(caller.transform.parent.gameObject);
        ScreenManager.OpenWebView(ScreenManager.PageType.Messages, false);
        _messageBadge.Notifications = 0;
        SetTrayNotifications();
    }

    void OnDailyRewardTabClicked(GameObject caller)
    {
        EnableGlow(caller.transform.parent.gameObject);
        ScreenManager.Instance.OpenPopup("DailyRewardUI");
    }

    /// <summary>
    /// Brings the race wars timer back once the challenge screen closes.
    /// </summary>
    void OnRaceWarsChallengeClosed()
    {
        NGUITools.SetActive(_raceWarsTimerObj,true);
    }

    /// <summary>
    /// Releases each recorded name once; names come from LoadMiscTextures, the gacha texture and
    /// the game-center icon swaps.
    /// </summary>
    void ReleaseTexture()
    {
        foreach (string texName in texturesLoaded)
        {
            TexturePoolManager.Instance.ReleaseTexture(texName);
        }
    }

    /// <summary>
    /// Clears the shared interval, releases the pooled textures and, off "amazonapp", unregisters
    /// the revoke callback added in Awake, then creates a new interstitial from the Android
    /// landscape tuning values.
    /// </summary>
    void OnDestroy()
    {
        EB.Coroutines.ClearInterval(_tournamentUpdate);

        ReleaseTexture();

        if (EB.Sparx.Device.MobilePlatform != "amazonapp")
        {
            PlayGamesPlatform.Instance.UnregisterRevokeCallback();
        }
        
        OpenXManager.Instance.CreateInterstitial(Tuning.Instance.OpenXHostNameAndroid,
 Tuning.Instance.OpenXAdIdAndroidLandscape, Tuning.Instance.OpenXAdIdAndroidLandscape, 0.6f, ClosePosition.TOP_RIGHT);
    }

    /// <summary>
    /// Shows the challenge badge only with active challenges. The displayed count is capped: 150
    /// active challenges show "99".
    /// </summary>
    void UpdateMessageBadge()
    {
        int badgeCount = GameCenterChallengeManager.Instance.ActiveChallengeData.Count;

        if (badgeCount > 0)
        {
            NGUITools.SetActive(_badgeObj, true);

            // limit the displayed number to 99
            badgeCount = Mathf.Min(99, badgeCount);
            UIUtils.SetLabelContents(_badgeObj, "label_circle", badgeCount.ToString());
        }
        else
        {
            NGUITools.SetActive(_badgeObj, false);
        }
    }

    void OnInboxClicked(GameObject caller)
    {
        ScreenManager.Instance.OpenPopup("GameCenterChallengeActiveChallengesUI");
    }

    /// <summary>
    /// The checks run left to right and stop at the first false: tuning flag, zero revenue, cohort
    /// age, country list, then tutorial completion. The debug flag overrides the whole result.
    /// </summary>
    bool ShouldShowTrialPay()
    {
        bool showTrialPay =
            // Tuning checks
            (Tuning.Instance.EnableTrialPay
                // QA checks, zero the cash, go to tutorial complete
                && TrialPayCheckRevenue()

                // Passthrough the ones we can't easily debug
                && TrialPayCheckCohortDate()
                && TrialPayCheckCountry()
                && TutorialManager.Instance.IsTutorialCompleted());

        return showTrialPay || debugForceShowTrialPay;
    }

    void ShowControls()
    {
        if(EBGamepad.Instance.GamepadType == EBGamepad.GAMEPAD_TYPE.KEYBOARD )
        {
            ScreenManager.Instance.OpenPopup("KeyboardControlsUI");
        }
        else
        {
            ScreenManager.Instance.OpenPopup("ControlsUI");
        }
    }

    bool TrialPayCheckRevenue()
    {
        // Only a player with revenue equal to 0 qualifies.
        bool trialPayFlagRevenueCheck = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Revenue == 0;
        return trialPayFlagRevenueCheck;
    }

    /// <summary>
    /// Matches the device country against the comma-separated tuning list, ignoring case. Example:
    /// "us,,GB" splits into "us" and "GB" because empty entries are dropped, so country "gb"
    /// matches. "all" matches any country, and an empty list matches none.
    /// </summary>
    bool TrialPayCheckCountry()
    {
        string countryCode = EB.Version.GetCountry().ToString().ToLower();

        char[] delimiters = new char[] { ',' };

        string[] countries = Tuning.Instance.TrialPayCountries.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
        foreach(string country in countries)
        {
            if (country.ToLower().Equals("all") || country.ToLower().Equals(countryCode))
            {
                return true;
            }
        }

        return false;
    }

    bool TrialPayCheckCohortDate()
    {
        // Strictly greater: a player whose cohort age equals TrialPayTime exactly does not qualify
        // yet.
        return (EB.Time.Now - EB.Sparx.Hub.Instance.LoginManager.LocalUser.CohortDate) > Tuning.Instance.TrialPayTime;
    }

    bool ShouldShowChartboost()
    {
        // Also false on the first garage load, because _initialLoad is still true when Start calls
        // this.
        return Tuning.Instance.EnableChartboost && !_initialLoad && TutorialManager.Instance.IsTutorialCompleted();
    }

    /// <summary>
    /// Example: 2 messages, 3 prizes and 1 tournament notification total 6 when web-view buttons
    /// are on; with them off only the 2 messages count. The badge object is hidden whenever the
    /// total is 0.
    /// </summary>
    void SetTrayNotifications()
    {
        _mainTrayBadge.Notifications = _messageBadge.Notifications;
        if (Tuning.Instance.ToggleWebViewButtons)
        {
            _mainTrayBadge.Notifications += (_prizeBadge.Notifications + _tournmentBadge.Notifications);
        }

        NGUITools.SetActive(_mainTrayBadge.gameObject, _mainTrayBadge.Notifications > 0);
    }

    /// <summary>
    /// Opens the tray, waits the tuned number of seconds, then closes it only if it is still open,
    /// so a player who already closed it is not toggled back open.
    /// </summary>
    IEnumerator OpenTrayOnFirstLoad() {
        OnTrayMenuClicked(gameObject);
        yield return new WaitForSeconds(Tuning.Instance.GarageTrayOpenSeconds);
        if (_trayMenuOpen) {
            OnTrayMenuClicked(gameObject);
        }
    }

    /// <summary>
    /// Shows the tab's glow and schedules it to turn off one second later.
    /// </summary>
    void EnableGlow(GameObject parent)
    {
        GameObject glow = Util.GetObjectExactMatch(parent, "glow");
        if (glow != null)
        {
            NGUITools.SetActive(glow, true);
        }
        StartCoroutine(DisableAfterSeconds(glow, 1f));
    }

    /// <summary>
    /// The null check covers a tab without a glow child and an object destroyed during the wait.
    /// </summary>
    IEnumerator DisableAfterSeconds(GameObject aGameObject, float seconds) {
        yield return new WaitForSeconds(seconds);
        if (aGameObject != null) {
            NGUITools.SetActive(aGameObject, false);
        }
    }
}
