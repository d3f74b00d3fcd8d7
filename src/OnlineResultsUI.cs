/*
 * Shows the end-of-race results for an online streak race and reports the player's next step
 * through Callback. Awake finds the labels, sets up audio and the streak bar, and shows restart
 * after a loss or share after a win. Start works out the XP and respect, caches them in the
 * profile, reports them, and starts DoAnimations. DoAnimations plays the streak bar, then
 * StartBonusStampAnimation reveals the stamps; one stamp's finish callback counts up the reward
 * labels and fills the XP bar. A tap, touch or gamepad press calls FinishAllAnimations, which
 * jumps everything to its end and grants the cached rewards; only after that can the gamepad
 * trigger Next.
 */
using UnityEngine;
using System.Collections;

public class OnlineResultsUI : ResultsUI
{
	/// <summary>
	/// Passed to Callback: NEXT when the screen is dismissed, RESTART from either restart path.
	/// </summary>
	public enum ONLINE_RESULT_ACTION
	{
		NEXT,
		RESTART
	}

	/// <summary>
	/// Revealed in array order. Entry i first waits stampAnimationDelays[i] seconds, or no time
	/// when the delays array is shorter.
	/// </summary>
	public StampAnimation[] stampAnimations;
	public float[] stampAnimationDelays;
	public Color _bonusStampLostColor = Color.white;
	public Color _bonusStampWonColor = Color.white;
	/// <summary>
	/// Length in seconds of each streak bar step and of each reward count-up.
	/// </summary>
	public float _animationDuration = 1.0f;
	
	private EB.Action<ONLINE_RESULT_ACTION> _callback;
	private StreakProgress _streakProgress;
	/// <summary>
	/// _prevXPReward and _prevRespectReward are the values before the online multiplier and are
	/// shown first. The _new values include it and are the ones cached and reported.
	/// </summary>
	private int _newRespectReward;
	private int _prevRespectReward;
	private int _newXPReward;
	private int _prevXPReward;
	/// <summary>
	/// Gates FinishAllAnimations. DoAnimations sets this before its first yield, so it is already
	/// true once Start's StartCoroutine call returns.
	/// </summary>
	private bool _animationStarted;
	/// <summary>
	/// Lets either DoAnimations or a skip start StartBonusStampAnimation, whichever comes first.
	/// </summary>
	private bool _bonusAnimationStarted;

	// Labels
	private UILabel _xpLabel;
	private UILabel _xpExtraLabel;
	private UILabel _respectLabel;
	private UILabel _respectExtraLabel;
	
	// Callback
	public EB.Action<ONLINE_RESULT_ACTION> Callback { get { return _callback; } set { _callback = value; } }
	
	void Awake()
	{
		// Compile some references and load components
		
		_emitter = GetComponent<AudioEmitter>();
		// This extra emitter is passed to the streak bar together with the object's own emitter.
		_generalEmitter = gameObject.AddComponent<AudioEmitter>();
		_generalEmitter.m_PlayMode = AudioEmitter.PlayMode.Preload;
		
		GameObject labelContainer = gameObject;
		_xpLabel = EB.Util.GetObjectExactMatch(labelContainer, "LabelXPVal").GetComponent<UILabel>();
		_xpExtraLabel = EB.Util.GetObjectExactMatch(labelContainer, "LabelXPExtraVal").GetComponent<UILabel>();
		_respectLabel = EB.Util.GetObjectExactMatch(labelContainer, "LabelRespectVal").GetComponent<UILabel>();
		_respectExtraLabel = EB.Util.GetObjectExactMatch(labelContainer, "LabelRespectExtraVal").GetComponent<UILabel>();
		
		_streakProgress = EB.Util.GetObjectExactMatch(gameObject, "StreakProgress").GetComponent<StreakProgress>();
		_streakProgress.InitAudio(_emitter, _generalEmitter, _textFlash);
		
		// The streak bar gets the total streak minus one and whether the race was lost.
		_streakProgress.Init(4, OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() - 1, EB.Util.GetObjectExactMatch(gameObject, "bestStreak"), LostOnlineRace(), true, false);
		if(_restartButton != null)
		{
			// Restart is offered only after a loss and share only after a win.
			NGUITools.SetActive(_restartButton, LostOnlineRace());
		}
		if(_shareButton != null)
		{
			NGUITools.SetActive(_shareButton, !LostOnlineRace());
		}
		
		_tournamentXp = EB.Util.GetObjectExactMatch(gameObject, "TournamentXp");
		NGUITools.SetActive(_tournamentXp, false);
		
		// Disable vip analysis widgets, regardless of criteria
		GameObject vipContainer = EB.Util.GetObjectExactMatch(_topInfo, "VipContainer");
		NGUITools.SetActive(vipContainer, false);
		SetupVipStamp();
		
		// When photo share is off in tuning, the share button stays visible but stops taking
		// clicks and is faded to 0.2 alpha.
		if(!LostOnlineRace() && !Tuning.Instance.EnableFacebookPhotoShare)
		{
			_shareButton.collider.enabled = false;
			UIWidget[] widgets = _shareButton.GetComponentsInChildren<UIWidget>();
			foreach(var w in widgets)
			{
				w.alpha = 0.2f;
			}
		}
		
		EB.Util.GetObjectExactMatch(gameObject, "LabelBonusValue").GetComponent<UILabel>().text = EB.Localizer.Format("ID_UI_MAP_ONLINE_BONUS", OnlineRaceUIHelper.GetCurrentDisplayBonus());
	}
	
	void Start()
	{
		// The bonus frame and value use the lost or won tint from the inspector.
		EB.UIUtils.SetWidgetColor(EB.Util.GetObjectExactMatch(gameObject, "LabelBonusFrame"), LostOnlineRace()? _bonusStampLostColor:_bonusStampWonColor);
		EB.UIUtils.SetWidgetColor(EB.Util.GetObjectExactMatch(gameObject, "LabelBonusValue"), LostOnlineRace()? _bonusStampLostColor:_bonusStampWonColor);
		
		// Calculate the rewards, but don't give them out until user hits NEXT or skip the screen 
		calculateRewards();
		
		// Disable vip analysis widgets, regardless of criteria
		GameObject vipContainer = EB.Util.GetObjectExactMatch(_topInfo, "VipContainer");
		NGUITools.SetActive(vipContainer, false);	
		
		// Initialize the xp bar
		InitXpBar();
		
	    _menuIsSkippable = true;
		
		// Hide stamps (animations will be enabled later, one by one)
		for (int i = 0; i < stampAnimations.Length; i++)
		{
			if (stampAnimations[i] != null)
			{
				NGUITools.SetActive(stampAnimations[i].gameObject, false);
			}
		}
		// The base labels start at the pre-multiplier values. The extra labels show "--" until the
		// reward stamp's callback counts them up.
		_xpLabel.text = EB.Localizer.FormatNumber(_prevXPReward, true);
		_xpExtraLabel.text = "--";
		_respectLabel.text = EB.Localizer.FormatNumber(_prevRespectReward, true);
		_respectExtraLabel.text = "--";
		
		// Cache rewards
		CacheOnlineRaceResults();

		_levelLabel.text = Profile.Instance.Level.ToString();

        // Coroutines here are started by method name, so renaming DoAnimations,
        // StartBonusStampAnimation or AnimateXPBar breaks them without a compile error.
        StartCoroutine("DoAnimations");
    }
	
    void Update()
    {
        if(!_animFinished)
        {
	        // Before the animations end, any click, touch or gamepad activate skips them.
	        // Returning keeps the same press from also acting as Next in this frame.
	        if(Input.GetMouseButtonDown(0) || Input.touchCount > 0 || FastGamepad.ActivateButtonPressed())
	        {
                FinishAllAnimations();
                return;
	        }
        }
        
        // After the end, gamepad activate acts as Next only when no popup is open and the Next
        // button is enabled.
        if (_animFinished && FastGamepad.ActivateButtonPressed() && _nextButton != null && ScreenManager.Instance.GetActivePopup() == null)
        {
            UIButton buttonOk = _nextButton.GetComponent<UIButton>();
            if (buttonOk != null && buttonOk.isEnabled)
			{
				OnNextClicked();
			}
		}
    }
    
    private void FinishAllAnimations()
    {
		if(!_animationStarted)
		{
			return;
        }
		// Once finished, repeat skips return here, so this path grants the cached rewards only
		// once.
		if(_animFinished)
		{
			return;
		}
		_streakProgress.ForceFinishAnimations();
		
		if(!_bonusAnimationStarted)
		{
			StartCoroutine("StartBonusStampAnimation");
		}
		// For members the displayed XP is scaled by one plus the bonus, e.g. 120 with a 0.5 bonus
		// shows +180, and the VIP stamp plays.
		if(PremiumAccountManager.Instance.IsMember() && Tuning.Instance.PremiumAccountXpBonus > 0.0f)
		{
			_xpReward = Mathf.RoundToInt(_xpReward * (1.0f+Tuning.Instance.PremiumAccountXpBonus));
			
			GameObject label = EB.Util.GetObjectExactMatch(_topInfo, "XP_Added_Label");
			EB.UIUtils.SetLabelContents(label, "+" + _xpReward);
			DoVipStamp();
		}
		
		CalculateNewXpAndLevel();
		ForceXPBar();
		
		// Award cached rewards
		Profile.Instance.GrantCachedRewards("result");
		
		_animFinished = true;
	}
	
    /// <summary>
    /// Uses xpReward2 once the race has been won more than once, otherwise xpReward, and rounds
    /// after each scaling. Example: base 100 on a loss with LossXpMultiplier 0.5 and
    /// RaceXpMultiplier 1.2 gives 60 (_prevXPReward); an online Multiplier of 2 then gives 120
    /// (_newXPReward).
    /// </summary>
    private void calculateRewards()
    {
        _xpReward = (Profile.Instance.TotalWon(Profile.Instance.CurrentRaceId) > 1) ? RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).xpReward2 : RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).xpReward;
		// Player has lost
	    if(RaceManager.Instance.HasPlayerWon() == false)
	    {
			_xpReward = Mathf.RoundToInt(_xpReward * Tuning.Instance.LossXpMultiplier);
	    }
		// Apply global XP multiplier from tuning (applicable for both win and loss)
		_xpReward = Mathf.RoundToInt(_xpReward * Tuning.Instance.RaceXpMultiplier);
		_prevXPReward = _xpReward;
		
		// Apply online race XP multiplier
        _xpReward = Mathf.RoundToInt(_xpReward * OnlineRaceManager.Instance.Multiplier);
		_newXPReward = _xpReward;
		
		// Respect calculation
        if(RaceManager.Instance.HasPlayerWon() == true)
        {
			// On a win, the race's respect reward is scaled by the win table, looked up with the
			// player's current respect points, then by the online multiplier.
			int winRespectReward = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).respectReward;
			_prevRespectReward = Mathf.RoundToInt(winRespectReward * Tuning.Instance.GetRespectMultiplier(Tuning.Instance.RespectTableForWin, Profile.Instance.RespectPoints));
			_newRespectReward = Mathf.RoundToInt(_prevRespectReward * OnlineRaceManager.Instance.Multiplier);
        }
        else
        {
            // Their respect points will go down in case of losing the race
            int lossRespectReward = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).respectPenalty;
            // On a loss the race's respect penalty goes through the loss table in the same way.
            _prevRespectReward = Mathf.RoundToInt(lossRespectReward * Tuning.Instance.GetRespectMultiplier(Tuning.Instance.RespectTableForLoss, Profile.Instance.RespectPoints));
            _newRespectReward = Mathf.RoundToInt(_prevRespectReward * OnlineRaceManager.Instance.Multiplier);
        }
    }

    private void CacheOnlineRaceResults()
    {
		// The _xpAwarded guard caches XP at most once. Members get a second entry of XP times the
		// bonus, e.g. 120 * 0.5 = 60. Respect has no guard.
		if(!_xpAwarded)
		{
	        // Cache XP - will be awarded later
	        Profile.Instance.CacheXp("result", _newXPReward);
	        if (PremiumAccountManager.Instance.IsMember())
	        {
	            Profile.Instance.CacheXp("result", Mathf.RoundToInt(_newXPReward * Tuning.Instance.PremiumAccountXpBonus));
	        }
			_xpAwarded = true;
		}
        Profile.Instance.CacheRespect("result", _newRespectReward);
		
		// Reporting runs from Start, so tournament stats and telemetry are sent whether or not the
		// player skips.
		ReportTournamentStats();
		ReportTelemetry();
    }

    private IEnumerator DoAnimations()
    {
        float delay = 0;
        if(!LostOnlineRace())
		{
	        // On a win the bar plays the previous bonus, the arrow, then the move from previous to
	        // current bonus, starting at 0, d and 2d; with d = 1 the coroutine waits 3 s. On a
	        // loss only the current bonus plays and the wait is d.
	        _streakProgress.AnimatePrevBonusStreak(OnlineRaceUIHelper.GetPreviousDisplayBonus(), _animationDuration, 0.0f, !LostOnlineRace());
	        delay += _animationDuration;

	        _streakProgress.AnimateCurrentArrow(_animationDuration, delay);
	        delay += _animationDuration;

	        _streakProgress.AnimateCurrentBonusStreak(OnlineRaceUIHelper.GetPreviousDisplayBonus(), OnlineRaceUIHelper.GetCurrentDisplayBonus(), _animationDuration, delay);
	        delay += _animationDuration;
		}
		else
		{
			_streakProgress.AnimateCurrentBonusStreak(OnlineRaceUIHelper.GetCurrentDisplayBonus(), OnlineRaceUIHelper.GetCurrentDisplayBonus(), _animationDuration, delay);
	        delay += _animationDuration;
		}
		// Set animation started flag
		_animationStarted = true;
		
		yield return new WaitForSeconds(delay);
		
		if(!_bonusAnimationStarted)
		{
			StartCoroutine("StartBonusStampAnimation");
		}
    }

    private IEnumerator StartBonusStampAnimation()
    {
		if(_bonusAnimationStarted)
			yield return null;
		_bonusAnimationStarted = true;
		
	    for (int i = 0; i < stampAnimations.Length; i++)
	    {
			float stampTotalDelay = 0.0f;
			if(i < stampAnimationDelays.Length)
			{
				stampTotalDelay = stampAnimationDelays[i];
			}
			yield return new WaitForSeconds(stampTotalDelay);
	        if (stampAnimations[i] != null)
	        {
	            // Only one stamp drives the reward count-up: Animate2 when the multiplier is at
	            // its maximum, otherwise Animate1. Its delegate is set before Begin, so it is in
	            // place when that stamp finishes.
	            if(((OnlineRaceManager.Instance.IsMultiplierMax && stampAnimations[i].name == ("Animate2"))
				|| (!OnlineRaceManager.Instance.IsMultiplierMax && stampAnimations[i].name == ("Animate1")))) 
	            {
	                stampAnimations[i].OnAnimationFinishedDelegate = EB.SafeAction.Wrap<EZAnimation>(this,
	                (ezAnim) =>
	                {
						// Respect counts from 0 to _newRespectReward with a "+" prefix only on a
						// win. XP always gets "+".
						AnimateText.TextAnimation respectAnimation = AnimateText.Do(_respectExtraLabel, 0, _newRespectReward, LostOnlineRace() ? string.Empty : "+", null, AnimateText.Formatting.Int, _animationDuration, 0.0f);
						AnimateText.TextAnimation xpAnimation = AnimateText.Do(_xpExtraLabel, 0, _newXPReward, "+", null, AnimateText.Formatting.Int, _animationDuration, 0.0f);
						// When the XP count-up ends, both extra labels glow and the base class's
						// AnimateXPBar coroutine starts with 0.0 as its argument.
						xpAnimation.OnAnimationFinishedDelegate = EB.SafeAction.Wrap<UILabel>(this, (label)=>
						{
							GlowText(_respectExtraLabel);
							GlowText(_xpExtraLabel);
							StartCoroutine("AnimateXPBar", 0.0);
						});
	               });
	            }
				// Animate2 plays only at the maximum multiplier; every other non-null stamp plays.
				if(stampAnimations[i].name != "Animate2" || OnlineRaceManager.Instance.IsMultiplierMax)
	            {
					stampAnimations[i].Begin(1.0f);	
				}
			}
		}
	}

    private void OnNextClicked()
    {
		// Ok, clean up this photo shit
		PhotoManager.Instance.RemovePhoto("sharing");
		
        // Just close the screen
        if (Callback != null)
        {
            // With no Callback set, Next only removes the sharing photo.
            Callback(ONLINE_RESULT_ACTION.NEXT);
        }
    }

    private void OnShareClicked()
    {
		// The permission check answers through a callback. If publish_actions is granted,
		// PhotoShareUI opens; if refused, a permission warning appears. Without a Facebook login,
		// a login warning is shown instead.
		if(EB.Sparx.Hub.Instance.FacebookManager.IsLoggedIn)
		{
			EB.Sparx.Hub.Instance.FacebookManager.SDK.CheckPermissions(new string[]{"publish_actions"},
			EB.SafeAction.Wrap<bool>(this,
			(success) =>
			{
				if(success)
            {
					ScreenManager.Instance.OpenScreen("PhotoShareUI", false);
            }
            else
            {
					ScreenManager.Instance.ShowConfirmation("ID_UI_FB_PERMISSION_TITLE", "ID_UI_FB_PERMISSION_WARNING", true);	
            }
			}));
		}
	    else
	    {
			ScreenManager.Instance.ShowConfirmation("ID_UI_LOGIN_FACEBOOK_TITLE", "ID_UI_LOGIN_FACEBOOK_WARNING_LONG", true);	
	    }
    }

    /// <summary>
    /// Opens the streak ended popup if the streak must be reset, otherwise asks the player to confirm the restart.
    /// </summary>
    private void OnRestartClicked()
    {
		if(ShouldResetStreak())
		{
			// StreakEndedUI returns OK after a paid continue or CANCEL after a decline, and both
			// lead to RESTART here. The CLOSE it reports on back or close has no case, so nothing
			// is sent.
			GameObject popup = ScreenManager.Instance.OpenPopup("StreakEndedUI");
			StreakEndedUI seUI = popup.GetComponent<StreakEndedUI>();
			seUI.SetCallback(
				(PopupScript.CALLBACK_BUTTON cbButton) =>
				{
					EB.Debug.Log("streak ended UI callback: " + cbButton.ToString());
					switch(cbButton)
					{
						case PopupScript.CALLBACK_BUTTON.OK:
							// Calculate if player respect must be increased
							if(_prevRespectReward < 0)
							{
								// When _prevRespectReward is negative, the magnitude of
								// _newRespectReward is added back, e.g. -20 adds 20, and that
								// amount goes to telemetry.
								int rescue = Mathf.Abs(_newRespectReward);
								Profile.Instance.AddRespectPoints(rescue);
								
								Hashtable eventArgs = new Hashtable();
								eventArgs["respect"] = rescue;
								Telemetry.Event("custom/streak_continue", 1, eventArgs);
							}
							// Callback is called here without a null check, so it must be set
							// before restart can be pressed.
							Callback(ONLINE_RESULT_ACTION.RESTART);
							break;
							
						case PopupScript.CALLBACK_BUTTON.CANCEL:
							Callback(ONLINE_RESULT_ACTION.RESTART);
							break;
					}
				});
    	}
		else
		{
			// Otherwise restart happens only after OK on the confirmation; cancel leaves the
			// screen open.
			ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_RESULTS_CONFIRM_RESTART_TITLE", "ID_UI_RESULTS_CONFIRM_RESTART_DESC", true, 
				(callbackButton) => 
				{
					if(callbackButton == PopupScript.CALLBACK_BUTTON.OK)
					{
						Callback(ONLINE_RESULT_ACTION.RESTART);
					}
				}
			);
		}
    }

    // Handle back button press (close the UI by clicking restart)
    private void OnBackClicked()
    {
        GameObject restartButton = EB.Util.GetObjectExactMatch(gameObject, "Restart_btn");
        // Back acts as restart only when that button is active and its collider is enabled;
        // otherwise it does nothing.
        if (restartButton.activeInHierarchy && restartButton.collider.enabled)
        {
            OnRestartClicked();
        }
    }

    private bool LostOnlineRace()
    {
        return OnlineRaceManager.Instance.RaceState == OnlineRaceManager.RACE_STATE.LOST;
    }
    
    private bool ShouldResetStreak()
    {
		// The streak resets only for an online race with a streak above zero, and then only when
		// the expiry time has passed (difference of zero or less) or the race was lost.
		if(RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.ONLINE && OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() > 0)
		{
			// Streak should reset if expired race timer or if the race was lost since the player can only get reset online streak if he finishes one race
			if(((OnlineRaceManager.Instance.OnlineExpiryTime - EB.Time.Now) <= 0) || LostOnlineRace())
			{
    			return true;
			}
			return false;
		}
		else
			return false;
    }
	
	private void ReportTournamentStats()
	{
		Hashtable deltas = new Hashtable();
		Hashtable analytics = new Hashtable();
		Hashtable debug = new Hashtable();

		// XP is reported with the member bonus included, e.g. 120 with a 0.5 bonus reports 180.
		// Tier is the car class enum value plus one.
		var extraXP = PremiumAccountManager.Instance.IsMember() ? Mathf.RoundToInt(_newXPReward * (1.0f+Tuning.Instance.PremiumAccountXpBonus)) : _newXPReward;
		deltas["xp"] = extraXP;
		deltas["respect"] = _newRespectReward;
		analytics["raceid"] = RaceManager.Instance.RaceData.raceID;
		debug["recipe"] = RaceManager.Instance.PlayerCarRecipe.ToHashtable();
		debug["tier"] = (int)RaceManager.Instance.PlayerCarRecipe.CarClass + 1;
				
		TournamentManager.Instance.Report(deltas, analytics, debug);
	}
	
	private void ReportTelemetry()
	{
		Hashtable eventArgs = new Hashtable();
		eventArgs["respect"] = _newRespectReward;
		var extraXP = PremiumAccountManager.Instance.IsMember() ? Mathf.RoundToInt(_newXPReward * (1.0f+Tuning.Instance.PremiumAccountXpBonus)) : _newXPReward;
		eventArgs["xp"] = extraXP;
		// Cached XP is granted later, in FinishAllAnimations, so the total is projected by adding
		// it to the current profile XP.
		eventArgs["totalXp"] = Profile.Instance.XP + extraXP;
		eventArgs["totalCoins"] = Profile.Instance.SoftCurrency;
		eventArgs["ors"] = OnlineRaceManager.Instance.GetOnlineRaceTotalStreak();
		
		Telemetry.Event("custom/online_race_complete", 1, eventArgs);
	}
}
