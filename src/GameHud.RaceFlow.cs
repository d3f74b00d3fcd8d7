/*
 * Runs the race-side flow of the heads-up display. It plays the intro driver and car info panels
 * until the countdown begins, and rewrites the lap-complete labels. It also replays a short
 * countdown when gameplay resumes after a pause, and switches controls between shift mode and
 * drift mode. During drifts it builds up the drift bonus and shows the fail and boost feedback.
 * Much of it runs as coroutines, and several are stopped by name, so the string passed to
 * StartCoroutine and StopCoroutine must match the method name. The manager's CountdownStarted
 * check gates the intro animations at every step, so a countdown that starts early cuts them
 * short.
 */
using UnityEngine;
using Time = UnityEngine.Time;
using System.Collections;
using System;
using EB;

/*!
 * \file GameHud.cs
 * \brief The GameHud controls the main UI overlay that the player interacts with during races. This includes but is not limited to, the UI on the screen for nitrous, speedometer, backups and other interactions for controlling the vehicle.
*/

//SequenceComponent START----------------
public partial class GameHud : MonoBehaviour {
	
	/// <summary>
	/// First waits a delay that depends on the race type: 2 seconds for LAP and DRIFT, 1.5 for
	/// WAREHOUSE, 4.25 for HEIST, and none for other types. It then animates the opponent panel, if
	/// there is an AI car, and then the player panel, offset by the delay. Example: in a HEIST race
	/// with an AI car, the AI background starts right after the 4.25 second wait and the player
	/// background 2.25 seconds later. Both waiting steps are skipped once the countdown has
	/// started, so the panels never animate.
	/// </summary>
	private IEnumerator ShowInfoPanels() {
		if(_callBackHudManager.CountdownStarted() == false) {
			var _raceData = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId);
			// _raceType is refreshed only on this path, and LapComplete reads it later. If the
			// countdown had already started, the field keeps its previous value.
			_raceType = _raceData.RaceType;
			if(_raceType == RaceDB.RACE_TYPE.LAP || _raceType == RaceDB.RACE_TYPE.DRIFT) {
				yield return new WaitForSeconds(2.0f);
			}
			else if(_raceType == RaceDB.RACE_TYPE.WAREHOUSE) {
				// The panel is moved and turned half a turn about its vertical axis. The rotation
				// uses +=, so each run of this branch adds another 180 degrees to the current
				// angle.
				_infoPlayer_panel.transform.localPosition = new Vector3(0.0f, 1.7f, -1.8f);
				_infoPlayer_panel.transform.localEulerAngles += new Vector3(0, 180, 0);
				yield return new WaitForSeconds(1.5f);
			}
			else if(_raceType == RaceDB.RACE_TYPE.HEIST) {
				yield return new WaitForSeconds(4.25f);					
			}
		}
		
		
		float delay = 0f;
		if(_callBackHudManager.CountdownStarted() == false) {
			if(RaceManager.Instance.AiCarController != null) {
				// Only LAP and DRIFT_LAP show both panels at the same moment. Every other race
				// type with an AI car staggers the player panel by 2.25 seconds. DRIFT waits at
				// the start but still gets this stagger.
				if(_raceType != RaceDB.RACE_TYPE.LAP && _raceType != RaceDB.RACE_TYPE.DRIFT_LAP) {
					delay = 2.25f;
				}
				
				// Puts every element back to its stored original scale, so the intro starts from
				// known sizes whatever has changed them before.
				_infoAI_driverNameLbl.transform.localScale = _info_username_origScale;
				_infoAI_carNameLbl.transform.localScale = _info_carNameLbl_origScale;
				_infoAI_PIicon.transform.localScale = _info_pi_icon_origScale;
				_infoAI_PILbl.transform.localScale = _info_piLbl_origScale;
				_infoAI_logo.transform.localScale = _info_logo_origScale_ai;
				
				// The last two arguments act as duration and start delay. The background grows in
				// width from 1 to 378 over 0.1 seconds. The two white strips then open from zero
				// width with start delays of 0.1 and 0.2 seconds.
				AnimateScale.Do(_infoAI_BG.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(1.0f, 25.5f, 80), new Vector3(378.0f, 25.5f, 80), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.1f, 0.0f);
				AnimateScale.Do(_infoAI_whiteBG.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.Scale(_info_whiteBG_origScale, new Vector3(0.0f, 1.0f, 1.0f)), _info_whiteBG_origScale, new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.5f, 0.1f);
				AnimateScale.Do(_infoAI_whiteBG_2.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.Scale(_info_whiteBG_2_origScale, new Vector3(0.0f, 1.0f, 1.0f)), _info_whiteBG_2_origScale, new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.5f, 0.2f);
				
				StartCoroutine(BlinkOnUIObject(_infoAI_driverNameLbl, 0.2f));
				StartCoroutine(BlinkOnUIObject(_infoAI_carNameLbl, 0.2f));
				StartCoroutine(BlinkOnUIObject(_infoAI_PIicon, 0.2f));
				StartCoroutine(BlinkOnUIObject(_infoAI_PILbl, 0.2f));
				// The ribbon pops open from zero height and depth with a bounce, taking 0.8
				// seconds after a 0.5 second delay.
				AnimateScale.Do(_infoAI_ribbon.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.Scale(_info_ribbon_origScale, new Vector3(1.0f, 0.0f, 0.0f)), _info_ribbon_origScale, new EZAnimation.Interpolator(EZAnimation.bounceOut), 0.8f, 0.5f);
				
				// The logo blinks last, one second in, after the background and labels have
				// settled.
				StartCoroutine(BlinkOnUIObject(_infoAI_logo, 1.0f));
			}
			
			_infoPlayer_driverNameLbl.transform.localScale = _info_username_origScale;
			_infoPlayer_carNameLbl.transform.localScale = _info_carNameLbl_origScale;
			_infoPlayer_PIicon.transform.localScale = _info_pi_icon_origScale;
			_infoPlayer_PILbl.transform.localScale = _info_piLbl_origScale;
			_infoPlayer_logo.transform.localScale = _info_logo_origScale;
			
			AnimateScale.Do(_infoPlayer_BG.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(1.0f, 25.5f, 80), new Vector3(378.0f, 25.5f, 80), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.1f, 0.0f+delay);
			AnimateScale.Do(_infoPlayer_whiteBG.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.Scale(_info_whiteBG_origScale, new Vector3(0.0f, 1.0f, 1.0f)), _info_whiteBG_origScale, new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.5f, 0.1f+delay);
			AnimateScale.Do(_infoPlayer_whiteBG_2.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.Scale(_info_whiteBG_2_origScale, new Vector3(0.0f, 1.0f, 1.0f)), _info_whiteBG_2_origScale, new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.5f, 0.2f+delay);
			
			StartCoroutine(BlinkOnUIObject(_infoPlayer_driverNameLbl, 0.2f+delay));
			StartCoroutine(BlinkOnUIObject(_infoPlayer_carNameLbl, 0.2f+delay));
			StartCoroutine(BlinkOnUIObject(_infoPlayer_PIicon, 0.2f+delay));
			StartCoroutine(BlinkOnUIObject(_infoPlayer_PILbl, 0.2f+delay));
			AnimateScale.Do(_infoPlayer_ribbon.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.Scale(_info_ribbon_origScale, new Vector3(1.0f, 0.0f, 0.0f)), _info_ribbon_origScale, new EZAnimation.Interpolator(EZAnimation.bounceOut), 0.8f, 0.5f+delay);
			
			// The player logo blinks at 1.1 seconds instead of the AI's 1.0, on top of any
			// stagger.
			StartCoroutine(BlinkOnUIObject(_infoPlayer_logo, 1.1f+delay));
			
			// The flag is set once the animations are scheduled, not once they finish. It stays
			// false when the countdown had already begun.
			_infoPanelsOpened = true;
		}
	}

	public bool InfoPanelsOpened { get { return _infoPanelsOpened; } }
	
	/// <summary>
	/// After the delay, turns the sprite on and off twice with 0.05 second gaps, then turns it back
	/// on after one more gap, about 0.25 seconds in all. Each step checks for null because
	/// OnInfoPanelsClear can destroy the panel while the blink is still running.
	/// </summary>
	private IEnumerator BlinkOnUIObject(UISprite spr, float delay) {
		yield return new WaitForSeconds(delay);
		
		if(_callBackHudManager.CountdownStarted() == false) {
			for(int i = 0; i < 2; i++) {
				if(spr != null) {
					spr.enabled = true;
					yield return new WaitForSeconds(0.05f);
				}
				
				if(spr != null) {
					spr.enabled = false;
					yield return new WaitForSeconds(0.05f);
				}
			}
			
			// The loop always ends with the sprite disabled. If the countdown starts during the
			// blink, this final enable is skipped and the sprite stays hidden.
			if(_callBackHudManager.CountdownStarted() == false) {
				yield return new WaitForSeconds(0.05f);
				
				if(spr != null) {
					spr.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Does the same blink for labels, but it checks the countdown before each on-and-off pair. A
	/// countdown that starts mid-blink skips the rest of the pairs and leaves the label hidden.
	/// </summary>
	private IEnumerator BlinkOnUIObject(UILabel spr, float delay) {
		yield return new WaitForSeconds(delay);
		
		if(_callBackHudManager.CountdownStarted() == false) {
			for(int i = 0; i < 2; i++) {
				if(_callBackHudManager.CountdownStarted() == false) {
					if(spr != null) {
						spr.enabled = true;
					}
					yield return new WaitForSeconds(0.05f);
					if(spr != null) {
						spr.enabled = false;
					}
					yield return new WaitForSeconds(0.05f);
				}
			}
		
			if(_callBackHudManager.CountdownStarted() == false) {
				yield return new WaitForSeconds(0.05f);
				
				if(spr != null) {
					spr.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// In speed-trap races, the speed target prompt is folded to zero height over 0.3 seconds. The
	/// intro panels are then stopped and destroyed, and the blink coroutines survive this through
	/// their null checks.
	/// </summary>
	public void OnInfoPanelsClear() {
		if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.SPEED_TRAP) {
			AnimateScale.Do(_speedTargetPrompt, EZAnimation.ANIM_MODE.To, new Vector3(_speedTargetPrompt.transform.localScale.x, 0.0f, 1.0f), new EZAnimation.Interpolator(EZAnimation.sinusInOut), 0.3f, 0.0f);
		}
		
		// Stopping a coroutine by name only affects coroutines that were started with the string
		// form of StartCoroutine.
		StopCoroutine("ShowInfoPanels");
		
		if(_infoAI_panel != null) { Destroy(_infoAI_panel); }
		if(_infoPlayer_panel != null) { Destroy(_infoPlayer_panel); }		
	}
	
	public void OnTutorialPause() {
		_tutorialPaused = true;
	}
	
	public void OnTutorialResume() {
		_tutorialPaused = false;
	}
	
	/// <summary>
	/// Picks the lap banner key from the local player's current lap. The final-lap test runs first,
	/// so it wins over the numbered keys. Example: with four gate times, lap 3 shows the final-lap
	/// key, not the lap 4 key. Laps above 8 that are not the final lap keep the previous text.
	/// </summary>
	public void LapComplete() {
		if(_callBackHudManager._localPlayerController.CurrentLap == RaceManager.Instance.RaceData.heistGateTimes.Length-1) {
			_lapComplete_Text.text = "ID_UI_HUD_FINAL_LAP";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 1) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_2";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 2) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_3";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 3) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_4";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 4) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_5";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 5) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_6";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 6) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_7";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 7) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_8";
		}
		else if(_callBackHudManager._localPlayerController.CurrentLap == 8) {
			_lapComplete_Text.text = "ID_UI_HUD_LAP_9";
		}
		
		if(_raceType == RaceDB.RACE_TYPE.LAP) {
			// The key is assigned and upper-cased, then a signed number is put in front of it.
			_lapComplete_Text2.text = "ID_UI_RESULTS_UNIT_SECS";
			_lapComplete_Text2.text = _lapComplete_Text2.text.ToUpper();
			// Each gate time minus the total race time is cut to an integer before the two are
			// subtracted. Example: gates of 60 and 30 with a total of 25.4 give 34 − 4, which
			// shows as "+30". The lap must be at least 1 and below the length of the gate array.
			_lapComplete_Text2.text = "+" + ((int)(RaceManager.Instance.RaceData.heistGateTimes[_callBackHudManager._localPlayerController.CurrentLap]-_callBackHudManager._localPlayerController.TotalRaceTime)-(int)(RaceManager.Instance.RaceData.heistGateTimes[_callBackHudManager._localPlayerController.CurrentLap-1]-_callBackHudManager._localPlayerController.TotalRaceTime))+"  "+_lapComplete_Text2.text;
		}
		else {
			_lapComplete_Text2.text = "ID_UI_RESULTS_UNIT_SECS";
			_lapComplete_Text2.text = _lapComplete_Text2.text.ToUpper();
			// Picks the shorter of the two last measured distances, so the time lookup uses a
			// distance both cars have passed. If the distances are equal, distMax stays 0.
			float distMax = 0.0f;
			if(_callBackHudManager._localPlayerController.LastDistanceMeasured > _callBackHudManager._aiPlayerController.LastDistanceMeasured) {
				distMax = _callBackHudManager._aiPlayerController.LastDistanceMeasured;
			}
			else if(_callBackHudManager._localPlayerController.LastDistanceMeasured < _callBackHudManager._aiPlayerController.LastDistanceMeasured) {
				distMax = _callBackHudManager._localPlayerController.LastDistanceMeasured;
			}
			
			// Example: local 30.2 seconds and AI 29.9 seconds at the same distance give 0.3, shown
			// as "+0.300". A negative value already carries its minus sign from ToString, and zero
			// gets no sign.
			float timeDiff = _callBackHudManager._localPlayerController.TimeAtDistance[distMax]-_callBackHudManager._aiPlayerController.TimeAtDistance[distMax];
			_lapComplete_Text2.text = ((timeDiff > 0) ? "+" : string.Empty)+timeDiff.ToString("0.000")+" "+_lapComplete_Text2.text;
		}
		
		AnimateLapCompleteLbl();
	}

	public bool Resuming { get { return _resuming; } }
	
	/// <summary>
	/// The flag is raised before the restart, and the coroutine is stopped first so that two resume
	/// sequences never run at once.
	/// </summary>
	public void OnGameplayResume() {
		_resuming = true;
		
		base.StopCoroutine("ResumeGameplay");
		base.StartCoroutine("ResumeGameplay");
	}
	
	/// <summary>
	/// Sets the time scale back to 1, stops any countdown animations and hides the driving
	/// controls. It then replays a 3.2 second countdown, unless a tutorial pause blocks it. After
	/// that it restores the controls, directors, engines, audio and paused objects, and fires the
	/// GameplayResumed event.
	/// </summary>
	private IEnumerator ResumeGameplay() {
		CameraShake cs = GameObject.Find("DC").GetComponent<CameraShake>();
		cs.Enable(false);
		
		// The time scale is restored before the loop, so Time.deltaTime below advances at real
		// speed.
		Time.timeScale = 1;
		
		StopCoroutine("AnimateCountdown3");
		StopCoroutine("AnimateCountdown2");
		StopCoroutine("AnimateCountdown1");
		StopCoroutine("AnimateCountdownGO");
		
		ShowButton(_shifter, false, false);
		ShowButton(_shiftArrows, false, false);
		ShowButton(_driftGlow.transform.parent.gameObject, false, false);
		ShowButton(_nosButton, false, false);
		ShowButton(_doubleNosButton, false, false);
		
		// The countdown is skipped when the tutorial is paused, or when the drift tutorial is both
		// on and paused.
		if(!_driftTutorialPaused || !_driftTutorialOn) {
			if(!_tutorialPaused) {
				float remainingTime = 3.2f;
				// This starts at 4 so the first frames do nothing. Example: remaining time goes
				// 3.184, ceiling 4, no change. When it drops to 2.99 the ceiling becomes 3, and
				// feedback 3 is sent with a difference of 0.01.
				float _countdownCurTime = 4.0f;
				while (remainingTime > 0) {
					remainingTime += -Time.deltaTime;
					int time = Mathf.CeilToInt(remainingTime);
					if(time != _countdownCurTime) {
						_countdownCurTime = time;			
						float timeDiff = 0;

						// Once the remaining time falls to zero or just below, the ceiling is 0,
						// so GO fires on the last pass before the loop ends.
						if (time == 0) {
							SetStartFeedbackGO(timeDiff);
						} else if (time == 3) {
							timeDiff = 3.0f-remainingTime;
							SetStartFeedback3(timeDiff);
						} else if (time == 2) {
							timeDiff = 2.0f-remainingTime;
							SetStartFeedback2(timeDiff);
						} else if (time == 1) {
							timeDiff = 1.0f-remainingTime;
							SetStartFeedback1(timeDiff);
						}
					}
					yield return new WaitForEndOfFrame();
				}
			}
		}
	
		// The drift button comes back only when drift is enabled, while the other four controls
		// always do.
		ShowButton(_shifter, true, false);
		ShowButton(_shiftArrows, true, false);
		ShowButton(_nosButton, true, false);
		ShowButton(_doubleNosButton, true, false);
		if(_driftBtnEnabled) {
			ShowButton(_driftGlow.transform.parent.gameObject, true, false);
		}
		
		// Resumes every object tagged Director that has a Director component. Entries with no such
		// component are skipped.
		foreach(GameObject dir in GameObject.FindGameObjectsWithTag("Director")) {
			if (dir != null) {
				Director director = dir.GetComponent<Director>();
				if (director != null) {
					director.Resume();
				}
			}
		}

		RaceManager.EnablePlayerEngine(true);
		RaceManager.EnableAIEngine(true);
		AudioControl.Mute(false);

		PauseManager.ResumeAll();
		
		FPSHUD.Instance.ToggleCaptureAverageRaceFps(true);
		cs.Enable(true);
		
		Sequence.Component.Activate(gameObject, "GameplayResumed", typeof(SequenceEvent_GameEvent)); 
		
		// If OnApplicationPause stops this coroutine partway, this line is never reached and the
		// flag stays true until a later resume completes.
		_resuming = false;
	}

	////////////Buttons\\\\\\\\\\\\\\\\
	
	
	////////////BACK\\\\\\\\\\\\\\\\
	private void OnBackClicked() {
		// Back input is ignored until tutorial 17 is done and the intro animation has finished.
		if(Profile.Instance.LastCompletedTutorialId < 17) { return; }
		
		if(!_hasCompletedIntroAnim) { return; }

		// Only the first pause button in the top bar is triggered, because the return sits inside
		// the loop.
		if(_activeTopBar != null) {
			GameObject[] objs = _activeTopBar.GetObjects("PauseButton");
			foreach (GameObject obj in objs) {
				PauseButton pb = obj.FindComponent<PauseButton>();
				pb.ButtonHit();
				return;
			}
		}
	}
	//////////////////////////////////////
	
	private void OnApplicationPause(bool paused) {
		// Going to the background stops a resume countdown that is in progress. The controls it
		// hid stay hidden until OnGameplayResume runs again.
		if(paused) {
			if(_resuming) {
				StopCoroutine("ResumeGameplay");
			}
		}
		else {
			// On return, a drift held during the drift tutorial is released as if the player had
			// let go of the input.
			if(_driftTutorialOn && _callBackHudManager != null && _callBackHudManager._localPlayerController.DriftState == PlayerController.DRIFT_STATE.DRIFTING) {
				OnDriftTurnReleased();
			}
		}
	}
	
	
	/// <summary>
	/// Raises three sequence events, then puts the player in shifting mode. It swaps the e-brake
	/// for the nitrous, shifter and arrow controls and turns off automatic shifting before starting
	/// WaitToTurnShiftingOn. In heist races it also tells the root of the "Flip Car" object that a
	/// straightaway has begun.
	/// </summary>
	public void StartShiftMode() {
		Sequence.Component.Activate(null, "OnShiftModeStarted", typeof(SequenceEvent_GameEvent));
		Sequence.Component.Activate(null, "ResetSpecialNumberCamera", typeof(SequenceEvent_GameEvent));
		Sequence.Component.Activate(null, "NextDirector", typeof(SequenceEvent_GameEvent));
		
		_callBackHudManager._localPlayerController.CurrentGameMode = PlayerController.GAME_MODE.SHIFTING;
			
		EnableButtonImmediate(_eBrake, false);
		ToggleEnableNOS(true);
		ToggleEnableDoubleNOS(true);
		EnableButtonImmediate(_shifter, true);
		EnableButtonImmediate(_shiftArrows, true);
		_callBackHudManager._localPlayerCar.AutoShift = false;
		
		StartCoroutine("WaitToTurnShiftingOn");
		
		if(RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType == RaceDB.RACE_TYPE.HEIST) {
			GameObject flipCarObj = GameObject.Find("Flip Car");
			if(flipCarObj != null) {
				flipCarObj.transform.root.gameObject.SendMessage("OnStraightaway");
			}
		}
	}
	
	/// <summary>
	/// Hides the manual shift controls and hands gear changes back to automatic shifting before the
	/// drift-mode event fires.
	/// </summary>
	public void StartDriftMode() {
		EnableButtonImmediate(_shifter, false);
		EnableButtonImmediate(_shiftArrows, false);
		
		AnimateModeChangeLbl();
		_callBackHudManager._localPlayerCar.AutoShift = true;
		
		Sequence.Component.Activate(null, "OnDriftModeStarted", typeof(SequenceEvent_GameEvent));

		//do a ShiftUp if you're sitting at perfect RPM
		if (_callBackHudManager._localPlayerCar.RPM > _callBackHudManager._localPlayerCar.PerfectShiftRPM) {
			OnShiftUpTouched();
		}
	}

	/// <summary>
	/// Turns the car's distance to the drift trigger into a 0 to 101 percentage. distDiff is the
	/// trigger's forward offset in the car's local space, less half the car length. Example: a
	/// start distance of 50, a half length of 2 and a trigger 26 ahead give distDiff 24 and 1 −
	/// 24/48 = 50 percent. Once the car passes the trigger, distDiff goes negative and the value
	/// clamps to 101.
	/// </summary>
	public void UpdateCurrentDriftApproachPercent()
	{
		if (_callBackHudManager == null ||
			_callBackHudManager._localPlayerController == null ||
			_callBackHudManager._localPlayerController.DriftStartTrigger == null) 
		{
			return;
		}

		float distDiff = _callBackHudManager._localPlayerCar.transform.InverseTransformPoint(_callBackHudManager._localPlayerController.DriftStartTrigger.transform.position).z
			- _callBackHudManager._localPlayerController.HalfCarLength;
		_currentDriftApproachPercent = Mathf.Clamp((1.0f-((distDiff)/(_callBackHudManager._localPlayerController.DriftStartDistance-_callBackHudManager._localPlayerController.HalfCarLength)))*100.0f, 0, 101);
		// Fires the perfect-approach event the first time the value passes 95. After that, the
		// flag blocks any repeat while it stays set.
		if (_currentDriftApproachPercent > 95.0f && !_driftApproachPerfectFired) {
			EB.Debug.Log("GameHud - UpdateCurrentDriftApproachPercent: _currentDriftApproachPercent > 95");
			_driftApproachPerfectFired = true;
			Sequence.Component.Activate(gameObject, "DriftApproachPerfect", typeof(SequenceEvent_GameEvent));
		}
	}
	
	/// <summary>
	/// Adds to the bonus on each call while the turn is held, the drift tutorial is not paused, the
	/// engine is running and DriftTimeSinceCompletion is under 110. The added amount is the turn
	/// bonus × 0.01 × the car-class multiplier × that frame's turn progress. Example: a bonus of
	/// 500, a multiplier of 1.2 and progress of 0.02 add 0.12.
	/// </summary>
	public void Drift() {
		if(_callBackHudManager == null) { return; }

		_callBackHudManager._localPlayerDriftCarController.UpdateDriftApproach();

		if(_driftTurnPressed && !_driftTutorialPaused && _callBackHudManager._localPlayerCar.EngineOn && _callBackHudManager._localPlayerController.DriftTimeSinceCompletion < 110) {
			if(_callBackHudManager._localPlayerController.TurnType == PlayerController.TURN_TYPE.L90 || _callBackHudManager._localPlayerController.TurnType == PlayerController.TURN_TYPE.R90) {
				_bonusAmt += Tuning.Instance.DriftBonus90*0.01f*Tuning.Instance.SkillBonusCarClassMultiplier[(int) RaceManager.Instance.PlayerCarRecipe.CarClass]*_callBackHudManager._localPlayerController.DriftDeltaTurnProgress;
			}
			else {
				_bonusAmt += Tuning.Instance.DriftBonus180*0.01f*Tuning.Instance.SkillBonusCarClassMultiplier[(int) RaceManager.Instance.PlayerCarRecipe.CarClass]*_callBackHudManager._localPlayerController.DriftDeltaTurnProgress;
			}
			// The bonus is kept as a float and shown cut to an integer, so small steps add up even
			// when the label does not change.
			_bonusFeedbackAmountLbl.text = ((int)_bonusAmt).ToString();
		}
	}
	
	/// <summary>
	/// Waits one frame, clears the bonus and tints the visible feedback parts with the miss colour.
	/// It stops the other bonus coroutines, then fades, slides and collapses the feedback. About
	/// 0.7 seconds later it clears the busy flag so a new message can show.
	/// </summary>
	private IEnumerator FailDriftBonusFeedback() {
		yield return new WaitForEndOfFrame();
		
		_bonusAmt = 0;
		_bonusFeedbackAmountLbl.text = ((int)_bonusAmt).ToString();
		// Only parts that are visible, meaning non-zero alpha and non-zero scale, are tinted, so
		// hidden parts do not flash red.
		if(_bonusFeedbackEdgeTop.color.a > 0) {
			if(_bonusFeedbackEdgeTop.transform.localScale.x > 0) {
				_bonusFeedbackEdgeTop.color = _missHighlight;
			}
		}                                                         
		if(_bonusFeedbackEdgeBottom.color.a > 0) {                
			if(_bonusFeedbackEdgeBottom.transform.localScale.x > 0) {
				_bonusFeedbackEdgeBottom.color = _missHighlight;
			}
		}                                                         
		if(_bonusFeedbackAdditive.renderer.material.color.a > 0) {
			if(_bonusFeedbackAdditive.transform.localScale.x > 0) {
				_bonusFeedbackAdditive.renderer.material.color = _missHighlight;
			}
		}                                                         
		if(_bonusFeedbackBG.color.a > 0) {                        
			if(_bonusFeedbackBG.transform.localScale.y > 0) {
				_bonusFeedbackBG.color = _missHighlight;
			}
		}
		
		// One feedback coroutine is stopped by reference and the blink coroutines by name. Both
		// are needed so nothing redraws the parts while they fade.
		if(_bonusFeedbackCoroutine != null) {
			StopCoroutine(_bonusFeedbackCoroutine);
		}
		StopCoroutine("BlinkBonusLabels");
		StopCoroutine("BlinkBonusLabelsUntilStopped");
		
		TweenColor tc1 = _bonusFeedbackEdgeTop.GetComponent<TweenColor>();
		if(tc1 != null) {
			// Fades from the current miss colour to the same colour at zero alpha over 0.25
			// seconds. Reset followed by Play(true) restarts the tween from the start.
			tc1.from = _bonusFeedbackEdgeTop.color;
			tc1.to = new Color(_bonusFeedbackEdgeTop.color.r, _bonusFeedbackEdgeTop.color.g, _bonusFeedbackEdgeTop.color.b, 0.0f);
			tc1.duration = 0.25f;
			
			tc1.Reset();
			tc1.Play(true);
		}
		TweenColor tc2 = _bonusFeedbackEdgeBottom.GetComponent<TweenColor>();
		if(tc2 != null) {
			tc2.from = _bonusFeedbackEdgeBottom.color;
			tc2.to = new Color(_bonusFeedbackEdgeBottom.color.r, _bonusFeedbackEdgeBottom.color.g, _bonusFeedbackEdgeBottom.color.b, 0.0f);
			tc2.duration = 0.25f;
			
			tc2.Reset();
			tc2.Play(true);
		}
		
		// The additive glow flashes at 0.2 alpha and fades to zero over 0.1 seconds.
		FadeRenderer.Do(_bonusFeedbackAdditive, new Color(_bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.2f), new Color(_bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.0f), 0.1f, 0.0f);		
		
		// After a 0.2 second delay, the top and bottom edges slide out to x −300 and +300. The
		// coin and labels gather at height 53 over the same 0.25 seconds.
		AnimatePosition.Do(_bonusFeedbackEdgeTop.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(-300.0f, 97.0f, 0.0f), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.25f, 0.2f);
		AnimatePosition.Do(_bonusFeedbackEdgeBottom.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(300.0f, 97.0f, 0.0f), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.25f, 0.2f);
		AnimatePosition.Do(_bonusFeedbackCoin.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0.0f, 53.0f, 0.0f), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.25f, 0.2f);
		AnimatePosition.Do(_bonusFeedbackLbl.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(-29.0f, 53.0f, -1.0f), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.25f, 0.2f);
		AnimatePosition.Do(_bonusFeedbackAmountLbl.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(29.0f, 53.0f, -1.0f), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.25f, 0.2f);
		// The background grows to three times its original width while its height shrinks to zero.
		AnimateScale.Do(_bonusFeedbackBG.gameObject, EZAnimation.ANIM_MODE.To, Vector3.Scale(_bonusFeedbackBGOrigScale, new Vector3(3.0f, 0.0f, 1.0f)), new EZAnimation.Interpolator(EZAnimation.sinusInOut), 0.25f, 0.2f);
		
		// This wait matches the 0.2 second delay on the slides, so the remaining parts start to
		// fade as the movement begins.
		yield return new WaitForSeconds(0.200f);
		
		TweenColor tc3 = _bonusFeedbackCoin.GetComponent<TweenColor>();
		if(tc3 != null) {
			tc3.from = _bonusFeedbackCoin.color;
			tc3.to = new Color(_bonusFeedbackCoin.color.r, _bonusFeedbackCoin.color.g, _bonusFeedbackCoin.color.b, 0.0f);
			tc3.duration = 0.25f;
			
			tc3.Reset();
			tc3.Play(true);
		}
		TweenColor.Begin(_bonusFeedbackBG.gameObject, 0.25f, new Color(_bonusFeedbackBG.color.r, _bonusFeedbackBG.color.g, _bonusFeedbackBG.color.b, 0.0f));
		TweenColor.Begin(_bonusFeedbackLbl.gameObject, 0.25f, new Color(_bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 0.0f));
		TweenColor.Begin(_bonusFeedbackAmountLbl.gameObject, 0.25f, new Color(_bonusFeedbackAmountLbl.color.r, _bonusFeedbackAmountLbl.color.g, _bonusFeedbackAmountLbl.color.b, 0.0f));
		
		yield return new WaitForSeconds(0.500f);
		// Both flags are cleared only after the full fade, about 0.7 seconds in, so new messages
		// wait for this sequence to end.
		_animatingBonusFeedback = false;
		_canDisplayNewMessage = true;
	}
	
	/// <summary>
	/// Marks the boost as checked and tells the drift trigger's root that the corner was exited. It
	/// then applies nitrous torque of base + base × the car's launch-boost percentage. Example: a
	/// base of 200 and 0.25 give 250. Finally it counts the boost and starts BoostSuccess.
	/// </summary>
	private void ShowBoostSuccessFeedback() {
		if(_callBackHudManager == null) { return; }

		_boostChecked = true;
		_callBackHudManager._localPlayerController.DriftStartTrigger.transform.root.SendMessage("ExitCornerSuccessfully");
		
		int carClassInt = (int) RaceManager.Instance.PlayerCarRecipe.CarClass;
		
		_callBackHudManager._localPlayerCar.CarNOS.ApplyBoost(Tuning.Instance.PerfectLaunchBoostDuration, Tuning.Instance.PerfectDriftBoostTorque[carClassInt] + Tuning.Instance.PerfectDriftBoostTorque[carClassInt]*_callBackHudManager._localPlayerCar.CarNOS.PerfectLaunchBoostIncPercentage);
		
		_callBackHudManager._localPlayerController.NumDriftBoost++;
		StartCoroutine("BoostSuccess");
	}
	
	/// <summary>
	/// Starts the fail feedback by name, so a later StopCoroutine with the same string can cancel
	/// it.
	/// </summary>
	private void ShowBoostFailFeedback() {
		_boostChecked = true;
		StartCoroutine("FailDriftBonusFeedback");
	}
}
//SequenceComponent END----------------
