/*
 * Runs the HUD side of drift corners and oncoming-traffic swerves, reading and writing the local
 * player controller reached through _callBackHudManager. For a corner, OnDriftLeadUp resets the
 * shared flags. OnDriftTurnPressed then grades the press by _currentDriftApproachPercent, or
 * OnDrifting fails a corner that was never pressed. OnDriftTurnReleased grades the exit by whether
 * _inDriftExitPerfectZone is set, and OnDriftExitPerfectEnd and EndDrift close the corner out.
 * Results go to the corner's root object as SendMessage calls and to sequence events. For traffic,
 * ShowTrafficArrows starts the arrow hint, ListenForTrafficSwipe turns a horizontal touch drag
 * into a swipe, and CheckForSwipeInput plays the matching swerve animation.
 */
using System.Collections;
using System.Collections.Generic;
using EB;
using UnityEngine;

public partial class GameHud : MonoBehaviour
{
	#region Boost Success Feedback
	/// <summary>
	/// Coroutine that plays the boost-success animation in timed phases: the bars and text grow in,
	/// then the color bar overshoots at 0.2 s, swells slowly from 0.4 s, and everything fades or
	/// collapses after 1.4 s. It ends by clearing _driftTutorialOn.
	/// </summary>
	private IEnumerator BoostSuccess()
	{
		_boostFeedbackText.color = Color.white;
		// Zeroing the grey bar and the text first makes them start hidden; the grey bar's own grow
		// animation only begins after a 0.2 s delay.
		_boostFeedbackGreyBar.transform.localScale = Vector3.zero;
		_boostFeedbackText.transform.localScale = Vector3.zero;
		_boostFeedbackText.text = "ID_UI_HUD_DRIFT_METER_BOOST_TEXT";
		
		// Vector3.Scale multiplies per component, so only height changes: an original scale of
		// (2,4,1) animates from (2,0,1) to (2,6,1) in 0.2 s.
		AnimateScale.Do(_boostFeedbackColorBar.gameObject,
			EZAnimation.ANIM_MODE.FromTo,
			Vector3.Scale(_boostFeedbackColorBarOrigScale, new Vector3(1f, 0f, 1f)),
			Vector3.Scale(_boostFeedbackColorBarOrigScale, new Vector3(1f, 1.5f, 1f)),
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.2f);
		
		// The second timing argument delays this grow until the color bar's first 0.2 s stretch
		// has finished.
		AnimateScale.Do(_boostFeedbackGreyBar.gameObject,
			EZAnimation.ANIM_MODE.FromTo,
			Vector3.Scale(_boostFeedbackGreyBarOrigScale, new Vector3(1f, 0f, 1f)),
			_boostFeedbackGreyBarOrigScale, 
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.2f, 0.2f);
		
		AnimateScale.Do(_boostFeedbackText.gameObject,
			EZAnimation.ANIM_MODE.FromTo,
			Vector3.zero, 
			_boostFeedbackTextOrigScale, 
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.3f);
		
		_boostFeedbackText.color = Color.white;
		// Two overlapping fades make the text flicker: a dip toward half alpha after 0.2 s, then a
		// return from 0.3 alpha to opaque after 0.4 s.
		FadeRenderer.Do(_boostFeedbackText.gameObject, Color.white, new Color(1f, 1f, 1f, 0.5f), 0.1f, 0.2f);
		FadeRenderer.Do(_boostFeedbackText.gameObject, new Color(1f, 1f, 1f, 0.3f), Color.white, 0.2f, 0.4f);
		
		// The two flares cross the screen in opposite directions over 0.6 s, keeping their
		// original y and z; only x runs between -1500 and 1500.
		AnimatePosition.Do(_boostFeedbackLeftFlare,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(-1500f, _boostFeedbackLeftFlareOrigLoc.y, _boostFeedbackLeftFlareOrigLoc.z), 
			new Vector3(1500f, _boostFeedbackLeftFlareOrigLoc.y, _boostFeedbackLeftFlareOrigLoc.z), 
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.6f);
		
		AnimatePosition.Do(_boostFeedbackRightFlare,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(1500f, _boostFeedbackRightFlareOrigLoc.y, _boostFeedbackRightFlareOrigLoc.z), 
			new Vector3(-1500f, _boostFeedbackRightFlareOrigLoc.y, _boostFeedbackRightFlareOrigLoc.z), 
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.6f);		
		
		foreach(GameObject flame in _boostFeedbackFlames)
		{
			// Empty slots in _boostFeedbackFlames are skipped, so an unassigned entry does not
			// stop the other flames from fading in.
			if(flame != null)
			{
				FadeRenderer.Do(flame, new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0.5f), 0.1f, 0.1f);
			}
		}
		
		yield return new WaitForSeconds(0.2f);
		
		// At 0.2 s the color bar snaps to twice its height and eases back to its original height.
		AnimateScale.Do(_boostFeedbackColorBar.gameObject,
			EZAnimation.ANIM_MODE.FromTo,
			Vector3.Scale(_boostFeedbackColorBarOrigScale, new Vector3(1f, 2f, 1f)),
			Vector3.Scale(_boostFeedbackColorBarOrigScale, new Vector3(1f, 1f, 1f)),
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.1f, 0.1f);
		
		yield return new WaitForSeconds(0.2f);
		
		// At 0.4 s the bar swells to 1.25 times its height over one second, while the text pulses
		// again.
		AnimateScale.Do(_boostFeedbackColorBar.gameObject,
			EZAnimation.ANIM_MODE.FromTo,
			Vector3.Scale(_boostFeedbackColorBarOrigScale, new Vector3(1f, 1f, 1f)),
			Vector3.Scale(_boostFeedbackColorBarOrigScale, new Vector3(1f, 1.25f, 1f)),
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			1f);
		
		FadeRenderer.Do(_boostFeedbackText.gameObject, Color.white, new Color(1f, 1f, 1f, 0.5f), 0.2f, 0f);
		FadeRenderer.Do(_boostFeedbackText.gameObject, new Color(1f, 1f, 1f, 0.3f), Color.white, 0.2f, 0.2f);
		
		yield return new WaitForSeconds(1f);
		
		// At 1.4 s the flames, text and both bars are faded or collapsed to zero height, ending
		// the effect.
		foreach(GameObject flame in _boostFeedbackFlames)
		{
			if(flame != null)
			{
				FadeRenderer.Do(flame, new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 0f), 0.1f, 0f);
			}
		}
		
		TweenColor.Begin(_boostFeedbackText.gameObject, 0.1f, new Color(1f, 1f, 1f, 0f));
		
		AnimateScale.Do(_boostFeedbackColorBar.gameObject,
			EZAnimation.ANIM_MODE.To,
			Vector3.Scale(_boostFeedbackColorBarOrigScale, new Vector3(1f, 0f, 1f)),
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.3f, 0.1f);
		AnimateScale.Do(_boostFeedbackGreyBar.gameObject,
			EZAnimation.ANIM_MODE.To,
			Vector3.Scale(_boostFeedbackGreyBarOrigScale, new Vector3(1f, 0f, 1f)),
			new EZAnimation.Interpolator(EZAnimation.sinusInOut),
			0.3f, 0.1f);
		
		// Clearing the tutorial flag here means later presses and releases follow the normal
		// grading rules in OnDriftTurnPressed and OnDriftTurnReleased.
		_driftTutorialOn = false;
	}
	#endregion
	
	#region Drift State Handling
	/// <summary>
	/// Records a missed drift entry: shows the miss feedback, tells the corner it failed, resets
	/// drift values and appends a 0 to DriftBonuses. Setting _driftAttempted makes
	/// OnDriftTurnPressed ignore further presses until OnDriftLeadUp runs for the next corner.
	/// </summary>
	private void FailDrift()
	{	
		if(_callBackHudManager == null)
			return;
		
		// Any non-zero value also stops OnDrifting from failing the corner again, because it tests
		// for an entry percent of exactly 0.
		_callBackHudManager._localPlayerController.CurrentDriftEntryPercent = 0.8f; //Miss
	
		SetFeedback("ID_UI_HUD_FEEDBACK_MISSED_DRIFT_ENTRY", _good, 1f, 0, false, _badDrift);
		
		// With Unity's default SendMessage options, an error is logged if nothing on that root
		// object has a FailCorner method.
		_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("FailCorner");
		Sequence.Component.Activate(null, "OnDriftMiss", typeof(SequenceEvent_GameEvent));
		
		TweenColor.Begin(_driftButtonLight.gameObject, 0.2f, _good);
		
		//tell executer
		_callBackHudManager._localPlayerController.NumDriftEarly++;
		// A miss is also reported as an early entry, so it increments NumDriftEarly as well as
		// sending FailCorner.
		_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("EnterCornerEarly");

		// NO_BUTTON_PRESS makes OnDriftTurnReleased skip exit grading for this corner.
		_callBackHudManager._localPlayerController.PressedDriftType = PlayerController.DRIFT_TYPE.NO_BUTTON_PRESS;
		_driftExitPerfectFired = false;
		ToggleEnableBrake(false);
		ToggleClearShiftPrompts();
		
		_boostChecked = false;
		
		_approachingDrift = false;
		_driftAttempted = true;
		
		if(_callBackHudManager._localPlayerController != null)
		{
			_callBackHudManager._localPlayerController.ResetDriftValues();
			//tell executer that that part failed
			_callBackHudManager._localPlayerController.DriftBonuses.Add(0);
		}
		else
		{
			EB.Debug.LogError("_callBackHudManager._localPlayerController is null!!!");
		}
	}
	
	/// <summary>
	/// Handles a release made before the turn was complete and outside the exit-perfect zone. It
	/// does nothing once _boostChecked is set.
	/// </summary>
	private void EarlyExit()
	{
		if(_callBackHudManager == null)
			return;
		
		if(_boostChecked)
			return;
		
		// R180 and R90 turns fire the right-exit event and L90 fires the left-exit event; any
		// other turn type fires neither.
		if(_callBackHudManager._localPlayerController.TurnType == PlayerController.TURN_TYPE.R180 
			|| _callBackHudManager._localPlayerController.TurnType == PlayerController.TURN_TYPE.R90)
		{
			Sequence.Component.Activate(null, "OnDriftRightExit", typeof(SequenceEvent_GameEvent));
		}
		else if (_callBackHudManager._localPlayerController.TurnType == PlayerController.TURN_TYPE.L90)
		{
			Sequence.Component.Activate(null, "OnDriftLeftExit", typeof(SequenceEvent_GameEvent));
		}
							
		ToggleEnableBrake(false);
		
		// Under half the turn gets a hold-the-button prompt for 3 s; for example, progress 30
		// shows that prompt, while progress 70 shows the early-exit message for 2 s.
		if(_callBackHudManager._localPlayerController.DriftTotalTurnProgress  < 50f)
		{
			SetFeedback("ID_UI_HUD_FEEDBACK_HOLD_DRIFT_BUTTON", _miss, 3f, 0, false, _badDrift);
		}	
		else
		{
			SetFeedback("ID_UI_HUD_FEEDBACK_EARLY_DRIFT_EXIT", _miss, 2f, 0, false, _badDrift);
		}
				
		_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("FailCorner");
	}
	
	/// <summary>
	/// Handles a release made after the turn progress reached 100 outside the exit-perfect zone.
	/// </summary>
	private void LateExit()
	{
		if(_callBackHudManager == null)
			return;
		
		// The comparison is exact, so the feedback and FailCorner are skipped only when the light
		// is exactly transparent white.
		if(_driftButtonLight.color != new Color(1f, 1f, 1f, 0f))
		{
			SetFeedback("ID_UI_HUD_FEEDBACK_LATE_DRIFT_EXIT", _miss, 2f, 0, false, _badDrift);
			_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("FailCorner");
		}
		ToggleEnableBrake(false);
	}
	
	/// <summary>
	/// Grades an accepted press as PERFECT or GOOD, shows the matching feedback, updates the
	/// counters and notifies the corner. It then resets _boostChecked and _driftExitPerfectFired so
	/// the exit phase starts fresh.
	/// </summary>
	public void ShowDriftEntranceFeedback()
	{
		if(_callBackHudManager == null)
			return;
		
		EB.Debug.Log("Current Drift Approach Percent: " + _currentDriftApproachPercent);
		
		// The threshold is strict: 92 is perfect, while 87.5 itself is graded GOOD and shown as an
		// early entry.
		if(_currentDriftApproachPercent > 87.5f)
		{
			_callBackHudManager._localPlayerController.PressedDriftType = PlayerController.DRIFT_TYPE.PERFECT;
				
			// The bonus is the perfect-drift bonus times the player's car-class multiplier,
			// truncated to int; for example, 75 × 1.3 = 97.5 gives 97.
			SetFeedback("ID_UI_HUD_FEEDBACK_PERFECT_DRIFT_ENTRY", _perfect, 1f, (int)(Tuning.Instance.DriftBonusPerfect * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]), true, _perfectDrift);			
			TweenColor.Begin(_driftButtonLight.gameObject, 0.2f, _perfect);
			
			//tell executer
			_callBackHudManager._localPlayerController.NumDriftPerfect++;
			_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("EnterCornerPerfect");
		}
		else
		{
			_callBackHudManager._localPlayerController.PressedDriftType = PlayerController.DRIFT_TYPE.GOOD;
			
			SetFeedback("ID_UI_HUD_FEEDBACK_EARLY_DRIFT_ENTRY", _good, 1f, 0, false, _badDrift);
			TweenColor.Begin(_driftButtonLight.gameObject, 0.2f, _good);

			//tell executer
			_callBackHudManager._localPlayerController.NumDriftEarly++;
			_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("EnterCornerEarly");
		}				
		_driftExitPerfectFired = false;
		ToggleClearShiftPrompts();
		
		_boostChecked = false;
		
		_callBackHudManager._localPlayerController.ResetDriftValues();
	}
	
	public void ToggleDriftTutorial(bool isTutorial)
	{
		_driftTutorialOn = isTutorial;
		EB.Debug.LogWarning("WE'RE SETTING THIS DRIFT TUTORIAL THINGY TO: " + isTutorial);
	}
	
	/// <summary>
	/// Opens the exit-perfect window; a release while the window is open counts as a successful
	/// exit in OnDriftTurnReleased.
	/// </summary>
	public void OnDriftExitPerfectStart()
	{
		_inDriftExitPerfectZone = true;
		Sequence.Component.Activate(this.gameObject, "DriftExitPerfect", typeof(SequenceEvent_GameEvent));
	}
	
	public void OnDriftExitPerfectEnd()
	{
		// The zone flag is cleared before OnDriftTurnReleased is called below, so that call grades
		// the exit as early or late rather than successful.
		_inDriftExitPerfectZone = false;
		if(!_awardDriftBonus)
		{
			_awardDriftBonus = false;
			_showBonusFeedback = false;
		}
		
		// Still holding the button, or never having resolved the boost, when the window closes
		// counts as a failed boost.
		if(_driftTurnPressed || !_boostChecked)
		{
			ShowBoostFailFeedback();
			OnDriftTurnReleased();
			_driftTurnPressed = false;

			Sequence.Component.Activate(null, "OnDriftCameraExit", typeof(SequenceEvent_GameEvent));
		}
	}
	
	/// <summary>
	/// Handles a drift-button press: it resumes a paused tutorial, then grades the first press of a
	/// corner by the approach percent.
	/// </summary>
	private void OnDriftTurnPressed()
	{
		if(_resuming)
		{
			_driftTurnPressed = true;
		}
		
		if(_driftTutorialPaused)
		{
			Sequence.Component.Activate(this.gameObject, "TutorialDriftResumed", typeof(SequenceEvent_GameEvent));
			
			_driftTutorialPaused = false;
			
			if(!_inDriftExitPerfectZone) //if it's tutorial it doesn't count as a second press
				return;
		}
		
		// _driftAttempted is cleared only in OnDriftLeadUp, so each corner gets at most one graded
		// press.
		if(_callBackHudManager == null || _driftAttempted)
			return;
		
		// The press is accepted only while the approach percent is below 100 or the tutorial is
		// on; for example, 60 is accepted as GOOD and 100 calls FailDrift.
		if(_currentDriftApproachPercent < 100f || _driftTutorialOn)
		{
			Sequence.Component.Activate(this.gameObject, "OnDriftTurnPressed", typeof(SequenceEvent_GameEvent));
			// A stored entry percent, together with _driftAttempted, stops OnDrifting from
			// auto-failing this corner.
			_callBackHudManager._localPlayerController.CurrentDriftEntryPercent = _currentDriftApproachPercent;
			ShowDriftEntranceFeedback();
		}
		else
		{
			FailDrift();
			return;
		}
		
		_driftAttempted = true;
		
		_driftTurnPressed = true;
		
		_approachingDrift = false;
		
		_callBackHudManager._localPlayerController.DriftValue = 1.0f;
	}
	
	/// <summary>
	/// Handles a drift-button release. In the tutorial, outside the exit zone, it pauses instead of
	/// grading. Otherwise it grades the exit if a press was registered, and on the last corner of
	/// non-lap races it switches to shift mode.
	/// </summary>
	private void OnDriftTurnReleased()
	{	
		if(_driftTutorialOn && !_inDriftExitPerfectZone)
		{
			_driftTutorialPaused = true;
			Sequence.Component.Activate(this.gameObject, "TutorialDriftPaused", typeof(SequenceEvent_GameEvent));
			return;
		}
		
		if(_callBackHudManager == null || _callBackHudManager._localPlayerController.DriftState == PlayerController.DRIFT_STATE.NONE)
		{
			return;
		}
		
		_callBackHudManager._localPlayerController.DriftValue = 1.0f;
		
		ToggleEnableBrake(false);
		
		Sequence.Component.Activate(this.gameObject, "OnDriftTurnReleased", typeof(SequenceEvent_GameEvent));

		_driftTurnPressed = false;
		
		EB.Debug.LogWarning("PRESSED DRIFT TYPE = " + _callBackHudManager._localPlayerController.PressedDriftType);
		if(_callBackHudManager._localPlayerController.PressedDriftType != PlayerController.DRIFT_TYPE.NO_BUTTON_PRESS)
		{
			EB.Debug.LogWarning("_inDriftExitPerfectZone = {0}, _driftTutorialOn = {1}",_inDriftExitPerfectZone, _driftTutorialOn);
			
			if(_inDriftExitPerfectZone)  
			{
				_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("ExitCornerSuccessfully");
			
				_awardDriftBonus = true;
				
				if(_callBackHudManager._localPlayerController.PressedDriftType == PlayerController.DRIFT_TYPE.PERFECT)
				{
					ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFECT_DRIFT);
				}
				
				_showBonusFeedback = false;
				ShowBoostSuccessFeedback();
			}
			else
			{
				// Below 100 the turn is unfinished and goes to EarlyExit, so progress 70 goes
				// there; 120 goes to LateExit.
				if(_callBackHudManager._localPlayerController.DriftTotalTurnProgress < 100f)
				{
					EarlyExit();
				}
				else
				{
					LateExit();
				}	
				
				_awardDriftBonus = false;
				_showBonusFeedback = false;
				ShowBoostFailFeedback();
			}
		}	
		
		// Only LAP and DRIFT_LAP races skip this handoff; EndDrift makes the same check, but only
		// this path also clears the shift checks.
		if(_callBackHudManager._localPlayerController.OnLastCorner && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.LAP && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT_LAP)
		{	
			_callBackHudManager.ClearShiftChecks();
			StartShiftMode();
		}	
	}
	
	public void OnDriftModeEnter() 
	{	
		if(_callBackHudManager == null)
			return;
		
		// Drift mode is started only when the controller reports SHIFTING mode.
		if (_callBackHudManager._localPlayerController.CurrentGameMode == PlayerController.GAME_MODE.SHIFTING)
		{
			StartDriftMode();
		}
	}
	
	/// <summary>
	/// Prepares the HUD for a new corner and must run before that corner's press is handled,
	/// because it is the only place _driftAttempted is cleared. An entry percent of 0 marks that no
	/// press has happened yet.
	/// </summary>
	public void OnDriftLeadUp()
	{ 
		if(_callBackHudManager == null)
			return;
		
		_callBackHudManager._localPlayerCar.InitializeAngles();
		
		_callBackHudManager._localPlayerController.CurrentDriftEntryPercent = 0f;
		
		//Show brake button!
		EnableButtonImmediate(_eBrake, true);
		ToggleEnableBrake(true);
		
		Sequence.Component.Activate(null, "OnDriftButtonShown", typeof(SequenceEvent_GameEvent));
		
		_approachingDrift = true;
		_currentDriftApproachPercent = 0f;
		_bonusAmt = 0f;
		_driftAttempted = false;		
		
		_awardDriftBonus = false;
		_showBonusFeedback = false;
		
		ToggleShiftFeedback(0);
	}
	
	public void OnDrifting()
	{	
		if(_callBackHudManager == null)
			return;
						
		// In the tutorial the press is simulated. Otherwise an entry percent still at 0, with no
		// attempt or press, means the player never pressed, and the corner is failed.
		if(_driftTutorialOn && !_driftTurnPressed)
		{
			OnDriftTurnPressed();	
		}
		else if(_callBackHudManager._localPlayerController.CurrentDriftEntryPercent == 0f && !_driftAttempted && !_driftTurnPressed)
		{
			_callBackHudManager._localPlayerController.CurrentDriftEntryPercent = 0.8f; //MISS
			FailDrift();
		}
	}
	
	/// <summary>
	/// When started as a coroutine, this calls OnDriftTurnPressed once at the end of the current
	/// frame.
	/// </summary>
	private IEnumerator DoThis()
	{
		yield return new WaitForEndOfFrame();
		OnDriftTurnPressed();
	}
	
	/// <summary>
	/// Closes a drift: it leaves the exit zone, shows boost failure if the boost was never
	/// resolved, and clears the pressed flag and bonus amount.
	/// </summary>
	public void EndDrift()
	{	
		_inDriftExitPerfectZone = false;
		
		if(!_boostChecked)
		{
			ShowBoostFailFeedback();
		}
		ToggleEnableBrake(false);
		
		_driftTurnPressed = false;
		
		_bonusAmt = 0f;
		
		if(_callBackHudManager != null && _callBackHudManager._localPlayerController.OnLastCorner && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.LAP && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT_LAP)
		{
			StartShiftMode();
		}
	}
	
	/// <summary>
	/// Makes three checks 0.1 s apart, shifting up once each time RPM is above the perfect-shift
	/// RPM, then enables the gear control. The gear control is enabled even when
	/// _callBackHudManager is null.
	/// </summary>
	private IEnumerator WaitToTurnShiftingOn()
	{
		if(_callBackHudManager != null)
		{
			for(int i = 0; i < 3 ; i++)
			{
				if(_callBackHudManager._localPlayerCar.RPM > _callBackHudManager._localPlayerCar.PerfectShiftRPM)
				{
					_callBackHudManager._localPlayerCar.ShiftUp();
				}
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		//YOU BETTER BE SHIFTING NOW
		ToggleEnableGear(true);
	}
	#endregion
	
	#region Oncoming Traffic Handling
	public void ShowOnComingTrafficTransition()
	{
		// The negative depths keep the arrow and background behind other widgets while the panel
		// slides in; the coroutine later raises them to 7 and 6.
		_driftTransitionArrow.depth = -13;
		_driftTransitionBG.depth = -14;
		
		_driftTransitionArrow.spriteName = "shift_feedback_arrow";
		
		_driftTransitionArrow.transform.localEulerAngles = new Vector3(0,0,0);
		
		// Starting the coroutine by name lets it be stopped with StopCoroutine using the same
		// string.
		StartCoroutine("OncomingTrafficTransition");
	}
	
	/// <summary>
	/// Slides the transition panel up 350 units in 0.3 s and blinks it twice, 0.1 s off and 0.1 s
	/// on each time. It then slides the panel back while fading it to full transparency.
	/// </summary>
	private IEnumerator OncomingTrafficTransition()
	{
		AnimatePosition.Do(_driftTransition, 
			EZAnimation.ANIM_MODE.FromTo,
			Vector3.zero, 
			new Vector3(0f , 350f, 0f),
			new EZAnimation.Interpolator(EZAnimation.sinusInOut), 
			0.3f);
		
		yield return new WaitForSeconds(.3f);
		
		_driftTransitionArrow.depth = 7;
		_driftTransitionBG.depth = 6;
		
		for(int i=0; i<2; i++)
		{
			TweenColor.Begin(_driftTransitionBG.gameObject, 0.1f, new Color(1f, 1f, 1f, 0f));
			TweenColor.Begin(_driftTransitionArrow.gameObject, 0.1f, new Color(1f, 1f, 1f, 0f));
			yield return new WaitForSeconds(0.1f);
			TweenColor.Begin(_driftTransitionBG.gameObject, 0.1f, new Color(1f, 1f, 1f, 1f));
			TweenColor.Begin(_driftTransitionArrow.gameObject, 0.1f, new Color(1f, 1f, 1f, 1f));
			yield return new WaitForSeconds(0.1f);
		}
		
		AnimatePosition.Do(_driftTransition, 
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(0f , 350f, 0f),
			Vector3.zero, 
			new EZAnimation.Interpolator(EZAnimation.sinusInOut), 
			0.3f);
		
		TweenColor.Begin(_driftTransitionBG.gameObject, 0.3f, new Color(127f/255f, 222f/255f, 42f/255f, 0f));
		TweenColor.Begin(_driftTransitionArrow.gameObject, 0.3f, new Color(127f/255f, 222f/255f, 42f/255f, 0f));
		
		yield return new WaitForSeconds(.2f);
	}
	
	/// <summary>
	/// Works only on iPhone and Android and reads only the first touch. Once the horizontal drag
	/// from the touch-start point exceeds _swipeThreshold, it records the direction and stops
	/// listening. For example, with a threshold of 50, a drag from x=200 to x=130 gives -70, which
	/// is a left swipe.
	/// </summary>
	private void ListenForTrafficSwipe()
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{ 
		    if(Input.touchCount > 0)
		    {
		        if(Input.GetTouch(0).phase == TouchPhase.Began)
		        {
		            // ShowTrafficArrows resets this point to zero, so a drag without a Began phase
		            // is measured from x=0.
		            _touchStartPosition = Input.GetTouch(0).position;
		        }
		        if(Input.GetTouch(0).phase == TouchPhase.Moved )
		        {
		        	float deltaInput = Input.GetTouch(0).position.x - _touchStartPosition.x;
	
					EB.Debug.Log("INPUTDELTA FOR IPHONE: " + deltaInput);
					
	                EB.Debug.Log("START X: " + _touchStartPosition.x + ", CURRENT X: " + Input.GetTouch(0).position.x);	
	                
	                if(Mathf.Abs(deltaInput) > _swipeThreshold)
	                {
	                	EB.Debug.Log("InputDelta iOS: " + deltaInput);
	                    if(deltaInput > 0)
	                    {
	                     	EB.Debug.Log("Setting Swipe to: " + Swipe.Right.ToString());
	                     	_currentSwipe = Swipe.Right;
	                     	_callBackHudManager._localPlayerController.CurrentSwerveType = PlayerController.SWERVE_TYPE.RIGHT;
	                    }
	                    else if(deltaInput < 0)
	                    {
	                       	EB.Debug.Log("Setting Swipe to: " + Swipe.Left.ToString());
	                     	_currentSwipe = Swipe.Left;
	                     	_callBackHudManager._localPlayerController.CurrentSwerveType = PlayerController.SWERVE_TYPE.LEFT;
	                    }
	                    
	                    _listenForTrafficSwipe = false;
                    	CheckForSwipeInput();
	                }
		        }
		    }
       	}
	}
	
	public void EnableSwipeInput()
	{
		_listenForTrafficSwipe = true;
	}
	
	/// <summary>
	/// A T_BONE_PLAYER_CAR collision needs a right swipe and any other collision type needs a left
	/// one. A correct swipe plays the success clip, a wrong one plays the fail clip, and no swipe
	/// only logs. Listening always ends here.
	/// </summary>
	public void CheckForSwipeInput()
	{
		GameObject animNode = EB.Util.GetObjectExactMatch(GameObject.Find("LOCATOR_PLAYER"), "AnimNode");
		
		if(_callBackHudManager._localPlayerController.CollisionType == TaxiCarController.COLLISION_TYPE.T_BONE_PLAYER_CAR)
		{
			EB.Debug.Log("PLAYER SHOULD SWERVE RIGHT");
			
			if(_currentSwipe == Swipe.Right)
			{
				EB.Debug.Log("PLAYER SWERVED RIGHT");
				animNode.animation.Play("Swerve_Right_Success");
				// Every state on the animation component is set to double speed, not just the
				// success clip.
				foreach (AnimationState s in animNode.animation){
				   	if(s != null) 
				   	{ 
		               s.speed = 2;
				   	}
				}
			}
			else if(_currentSwipe == Swipe.Left)
			{
				EB.Debug.Log("PLAYER SWERVED LEFT");
				animNode.animation.Play("Swerve_Left_Fail");
			}
			else
			{
				EB.Debug.Log("PLAYER DID NOT SWERVE");
			}
		}
		else
		{
			EB.Debug.Log("PLAYER SHOULD SWERVE LEFT");
			
			if(_currentSwipe == Swipe.Left)
			{
				EB.Debug.Log("PLAYER SWERVED LEFT");
				animNode.animation.Play("Swerve_Left_Success");
								foreach (AnimationState s in animNode.animation){
				   	if(s != null) 
				   	{ 
		               s.speed = 2;
				   	}
				}
			}
			else if(_currentSwipe == Swipe.Right)
			{
				EB.Debug.Log("PLAYER SWERVED RIGHT");
				animNode.animation.Play("Swerve_Right_Fail");
			}
			else
			{
				EB.Debug.Log("PLAYER DID NOT SWERVE");
			}
		}
		
		_listenForTrafficSwipe = false;
	}
	
	/// <summary>
	/// Places the hint arrow for the expected swipe. For T-bone collisions it is unrotated and
	/// sweeps from x=-160 to 160; otherwise it is mirrored about Y and sweeps from 160 to -160.
	/// </summary>
	public void ShowTrafficArrows()
	{
		_touchStartPosition = Vector2.zero;
		
		if(_callBackHudManager._localPlayerController.CollisionType == TaxiCarController.COLLISION_TYPE.T_BONE_PLAYER_CAR)
		{
			_oncomingTrafficArrow.transform.eulerAngles = Vector3.zero;
			_oncomingTrafficArrow.transform.localPosition = new Vector3(-160, 350, 0);
			_oncomingTrafficArrow.GetComponent<UISprite>().color = new Color(1,1,1,1);
			StartCoroutine(AnimateTrafficArrows(1));
		}
		else
		{
			_oncomingTrafficArrow.transform.eulerAngles = new Vector3(0f, 180f, 0f);
			_oncomingTrafficArrow.transform.localPosition = new Vector3(160, 35, 0);
			_oncomingTrafficArrow.GetComponent<UISprite>().color = new Color(1,1,1,1);
			StartCoroutine(AnimateTrafficArrows(-1));
		}
	}
	
	/// <summary>
	/// Plays six identical 0.3 s sweeps, each followed by 0.3 s of waits, so they run back to back
	/// for about 1.8 s. It then hides the arrow and closes the swipe window.
	/// </summary>
	private IEnumerator AnimateTrafficArrows(int direction){
		
		AnimatePosition.Do(_oncomingTrafficArrow,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(direction * -160, 350, 0), 
			new Vector3(direction * 160, 350, 0), 
			new EZAnimation.Interpolator(EZAnimation.linear), 
			0.3f);
		
		yield return new WaitForSeconds(0.15f);
		yield return new WaitForSeconds(0.15f);
		
		AnimatePosition.Do(_oncomingTrafficArrow,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(direction * -160, 350, 0), 
			new Vector3(direction * 160, 350, 0), 
			new EZAnimation.Interpolator(EZAnimation.linear), 
			0.3f);
		
		yield return new WaitForSeconds(0.15f);
		yield return new WaitForSeconds(0.15f);
		
		AnimatePosition.Do(_oncomingTrafficArrow,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(direction * -160, 350, 0), 
			new Vector3(direction * 160, 350, 0), 
			new EZAnimation.Interpolator(EZAnimation.linear), 
			0.3f);
		
		yield return new WaitForSeconds(0.15f);
		yield return new WaitForSeconds(0.15f);
		
		AnimatePosition.Do(_oncomingTrafficArrow,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(direction * -160, 350, 0), 
			new Vector3(direction * 160, 350, 0), 
			new EZAnimation.Interpolator(EZAnimation.linear), 
			0.3f);
		
		yield return new WaitForSeconds(0.15f);
		yield return new WaitForSeconds(0.15f);
		
		AnimatePosition.Do(_oncomingTrafficArrow,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(direction * -160, 350, 0), 
			new Vector3(direction * 160, 350, 0), 
			new EZAnimation.Interpolator(EZAnimation.linear), 
			0.3f);
		
		yield return new WaitForSeconds(0.15f);
		yield return new WaitForSeconds(0.15f);
		
		AnimatePosition.Do(_oncomingTrafficArrow,
			EZAnimation.ANIM_MODE.FromTo,
			new Vector3(direction * -160, 350, 0), 
			new Vector3(direction * 160, 350, 0), 
			new EZAnimation.Interpolator(EZAnimation.linear), 
			0.3f);
		
		yield return new WaitForSeconds(0.15f);
		yield return new WaitForSeconds(0.15f);
		
		_oncomingTrafficArrow.GetComponent<UISprite>().color = new Color(1,1,1,0);
		_listenForTrafficSwipe = false;
	}
	#endregion	
}
