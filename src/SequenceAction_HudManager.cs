/*
 * Binds the race HUD to the local player's car and an optional AI car. It forwards sequence entry
 * points to GameHud, and each frame it copies engine and controller readings into the HUD. ShowHud
 * has to run first: it finds the HudUI object, caches components from the car variables, registers
 * itself with GameHud and RaceManager, resets the race flags and activates so that Update runs.
 * Before StartRace, Update handles skipping the intro and drives the countdown from
 * _RaceCountDown. After StartRace it auto-launches if the car is still in gear 0. Public handlers
 * for gas, shifting, NOS, launch and brake grade the player's timing, show feedback and bump
 * counters on PlayerController.
 */
using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

[MenuItem(Path = "Actions/Hud Manager")]
public class SequenceAction_HudManager : Action 
{
	/// <summary>
	/// Sizes _shiftChecks, which is indexed directly by the current gear number.
	/// </summary>
	private const int MAX_NUMBER_OF_GEARS = 10;
	
		public GameHud _gameHud;
	public CarEngine _aiCar, _localPlayerCar;
	public CarController _aiCarController, _localCarController;
	public PlayerController _aiPlayerController, _localPlayerController;
	/// <summary>
	/// Cached in ShowHud; the AI launch controller stays null when no AI car is bound, and every
	/// use checks for that.
	/// </summary>
	private LaunchController _localPlayerLaunchController, _aiPlayerLaunchController;
	public DriftCarController _localPlayerDriftCarController, _aiPlayerDriftCarControllerr;
	
	/// <summary>
	/// ResetHud clears these flags. _raceStarted is set only by StartRace, and _countdownStarted is
	/// set only by UpdateCountDown once the countdown value first goes positive.
	/// </summary>
	private bool _raceStarted, _countdownStarted, _revvingEngine, _isHeist;
	/// <summary>
	/// Last whole-second digit handed to the HUD, so each of 3, 2, 1 and GO fires once per change
	/// rather than every frame.
	/// </summary>
	private int _countdownCurTime;
	private float _timeToStopSkidding;
	/// <summary>
	/// Up-shift presses counted per gear. Only the first press in a gear adds to the shift stats
	/// and earns a bonus. ClearShiftChecks replaces the array.
	/// </summary>
	private int[] _shiftChecks = new int[MAX_NUMBER_OF_GEARS];
	/// <summary>
	/// Seconds spent in gear 0 after the race starts. Only ResetHud sets it back to zero.
	/// </summary>
	private float _autoLaunchTimer;
	
	/// <summary>
	/// Lets the intro skip fire once. ResetHud does not clear it.
	/// </summary>
	private bool _openingSkipped;
	
	[Variable (ExpectedType = typeof(GameObject))]
	public Variable _AiCar = Variable.Null;
	[Variable (ExpectedType = typeof(GameObject))]
	public Variable _PlayerCar = Variable.Null;
	[Variable (ExpectedType = typeof(float))]
	public Variable _RaceCountDown = Variable.Null;
	[Variable (ExpectedType = typeof(float))]
	public Variable _TotalTime = Variable.Null;
	
	[Variable (ExpectedType = typeof(SequenceEvent_HudMessage.HudMessageSETarget))] 
	public Variable _HudMessage = Variable.Null;
	
	[Variable (ExpectedType = typeof(SequenceEvent_DriftQualityMessage.DriftQualityMessageTarget))] 
	public Variable _DriftQualityMessage = Variable.Null;
	
	[Trigger]
	public Trigger _OnStartCountdown = new Trigger();
	[Trigger]
	public Trigger _HudAnimatedIn = new Trigger();
	
	[Entry]
    public void ShowHud()
	{
		_gameHud = GameObject.Find("HudUI").GetComponent<GameHud>();
		_gameHud.CallbackHudManager = this;
	
		GameObject aiCar = _AiCar.Value as GameObject;
		// The AI car is optional, and its components stay null without one. The player car below
		// is read without a check.
		if(aiCar != null)
		{
			_aiCar = aiCar.GetComponent<CarEngine>();
			_aiCarController = aiCar.GetComponent<CarController>();
			_aiPlayerController = aiCar.GetComponent<PlayerController>();
			_aiPlayerLaunchController = aiCar.GetComponent<LaunchController>();
			_aiPlayerLaunchController.CountdownStarted = false;
		}
		
		GameObject playerCar = _PlayerCar.Value as GameObject;
		
		_localPlayerCar = playerCar.GetComponent<CarEngine>();
		_localCarController = playerCar.GetComponent<CarController>();
		_localPlayerController = playerCar.GetComponent<PlayerController>();
		_localPlayerLaunchController = playerCar.GetComponent<LaunchController>();
		_localPlayerLaunchController.CountdownStarted = false;
		_localPlayerDriftCarController = playerCar.GetComponent<DriftCarController>();
		// Heist detection here comes from the race database. Update instead reads
		// _gameHud._raceType.
		_isHeist = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType == RaceDB.RACE_TYPE.HEIST;
		RaceManager.Instance.HUDManager = this;
		
		// Flags are reset before Activate, so the first Update starts from a pre-race state.
		ResetHud();
		
		Activate();
	}
	
	[Entry]
	public void AnimateIn()
	{
		_gameHud.AnimateIn();
		// Fired after the HUD animation has started, not after it finishes.
		_HudAnimatedIn.Invoke();
	}
	
	[Entry]
	public void ShowTrafficArrows()
	{
		_gameHud.ShowTrafficArrows();	
	}
	
	[Entry]
	public void EnableSwipeInput()
	{
		_gameHud.ShowOnComingTrafficTransition();
		_gameHud.EnableSwipeInput();
	}
	
	[Entry]
	public void CheckForSwipeInput()
	{
		_gameHud.CheckForSwipeInput();
	}
	
	/// <summary>
	/// Returns true on every path. With no player car bound it does nothing else.
	/// </summary>
	public override bool Update()
	{
		if(_localPlayerCar == null)
		{
			return true;	
		}
		
		if(!_raceStarted)
		{
			if(!_countdownStarted)
			{
				// Any click, touch or gamepad activate press can skip the intro.
				if(Input.GetMouseButtonDown(0) || Input.touchCount > 0 || FastGamepad.ActivateButtonPressed())
				{
					// A skip needs all of these: tutorial done, not already skipped, not a heist,
					// the HUD allowing a skip, and either open info panels or a LAP or SPEED_TRAP
					// race.
					if(TutorialManager.Instance.IsTutorialCompleted())
					{
						if(!_openingSkipped)
						{
							if(_gameHud._raceType != RaceDB.RACE_TYPE.HEIST)
							{
								if(_gameHud._canSkipIntro)
								{
									if(_gameHud.InfoPanelsOpened || _gameHud._raceType == RaceDB.RACE_TYPE.LAP || _gameHud._raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
									{
										_openingSkipped = true;
										EB.Sequence.Component.Activate(null, "OnOpeningCinematicSkipped",typeof(SequenceEvent_GameEvent));
										
										_gameHud.OnInfoPanelsClear();
										AnimateIn();		
									}
								}
							}
						}
					}
				}
			}
			
			// Runs every pre-race frame whether or not a skip happened, so the launch controllers
			// keep receiving the countdown time.
			UpdateCountDown();
		}
		else
		{
			// Once _autoLaunchTimer passes Tuning.AutoLaunchTime, the HUD's launch handler is
			// called again on every frame the car is still in gear 0, because the timer is not
			// reset here.
			if(_localPlayerCar.Gear == 0)
			{
				_autoLaunchTimer += Time.deltaTime;
				if(_autoLaunchTimer > Tuning.Instance.AutoLaunchTime)
				{
					_gameHud.OnLaunchButtonPressed();				
				}
			}
		}
		// The HUD's RPM is clamped to the range 0 to MaxRPM, while engine RPM may exceed it.
		_gameHud.RPM = Mathf.Clamp(_localPlayerCar.RPM, 0, _localPlayerCar.CarTorque.MaxRPM);
		_gameHud.Speed = _localPlayerController.Speed;
		_gameHud.Torque = _localPlayerCar.Torque;
		_gameHud.Gear = _localPlayerCar.Gear;
		_gameHud.Acceleration = _localPlayerCar.Acceleration;
		_gameHud.TotalTime = _localPlayerController.TotalRaceTime;
		_gameHud.TiresSkidding = _localPlayerCar.TiresSkidding;
		_gameHud.PlayerDistance = _localCarController.DistanceTravelled;
		_gameHud.SetNOSMask(_localPlayerCar.CarNOS.NosPercentageUsed);
		_gameHud.SetDoubleNOSMask(_localPlayerCar.CarNOS.DoubleNosPercentageUsed);
		
		// An AI car takes precedence. With one present, only opponent distance and drift-lap info
		// are updated, and the heist, warehouse, lap and speed-trap branches are skipped.
		if(_aiCarController != null)
		{
			_gameHud.OpponentDistance = _aiCarController.DistanceTravelled;
			if(_gameHud._raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
			{
				UpdateLapInfo();	
			}
		}
		else if(_gameHud._raceType == RaceDB.RACE_TYPE.HEIST && _raceStarted)
		{
			UpdateHeistTimer();
		}
		else if(_gameHud._raceType == RaceDB.RACE_TYPE.WAREHOUSE)
		{
			UpdateHeistTimer();
		}
		else if(_gameHud._raceType == RaceDB.RACE_TYPE.LAP)
		{
			UpdateLapInfo();
		}
		else if(_gameHud._raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
		{
			UpdateSpeedTrapInfo();
		}

		return true;
	}
	
	[Entry]
	public void EndRace()
	{
		_gameHud.EndRace();	
	}
	
	[Entry]
	public void StartRace()
	{
		_raceStarted = true;
		
		_gameHud.ToggleEnableNOS(true);
		_gameHud.ToggleEnableDoubleNOS(true);
	}
	
	[Entry]
	public void OnEnableGear()
	{
		_gameHud.ToggleEnableGear(true);
	}
	
	[Entry]
	public void OnDisableGear()
	{
		_gameHud.ToggleEnableGear(false);
	}
	
	[Entry]
	public void OnDisableLaunchBtn()
	{
		_gameHud.ToggleEnableLaunchBtn(false);
	}
	
	[Entry]
	public void OnEnableLaunchBtn()
	{
		_gameHud.ToggleEnableLaunchBtn(true);
	}
	
	[Entry]
	public void OnEnableNOS()
	{
		_gameHud.ToggleEnableNOS(true);
		_gameHud.ToggleEnableDoubleNOS(true);
	}
		
	[Entry]
	public void OnDisableNOS()
	{
		_gameHud.ToggleEnableNOS(false);
		_gameHud.ToggleEnableDoubleNOS(false);
	}
	
	[Entry]
	public void OnEnableBrake()
	{
		_gameHud.ToggleEnableBrake(true);
	}
	
	[Entry]
	public void OnDisableBrake()
	{
		_gameHud.ToggleEnableBrake(false);
	}
	
	[Entry]
	public void OnGateFailed()
	{
		_gameHud.CurrentGateCleared(false);
	}
	
	[Entry]
	public void OnGateCleared()
	{
		_gameHud.CurrentGateCleared(true);
	}
	
	[Entry]
	public void OnDriftLeadUp()
	{
		_gameHud.OnDriftLeadUp();
	}
	
	[Entry]
	public void OnDrifting()
	{
		_gameHud.OnDrifting();
	}
	
	[Entry]
	public void OnDriftExitPerfectStart()
	{
		_gameHud.OnDriftExitPerfectStart();
	}
	
	[Entry]
	public void OnDriftExitPerfectEnd()
	{
		_gameHud.OnDriftExitPerfectEnd();
	}
	
	[Entry]
	public void OnDriftExit()
	{
		_gameHud.EndDrift();
	}
	
	[Entry]
	public void StartRevving()
	{
		_localPlayerCar.ToggleEngineOn(true);
	}
	
	[Entry]
	public void EnableDriftTutorial()
	{
		_gameHud.ToggleDriftTutorial(true);
	}
	
	[Entry]
	public void DisableDriftTutorial()
	{
		_gameHud.ToggleDriftTutorial(false);
	}
	
	[Entry]
	public void ShowGateClearedFeedback()
	{
		_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_GATE_CLEARED", _gameHud._perfect, 1, 0, false);
	}
	
	[Entry]
	public void ShowBlownManifold()
	{
		_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_BLOWN_MANIFOLD", _gameHud._miss, 5, 0, false);
		
		// Moves the three small feedback widgets to y = 10000 local units, away from the
		// blown-manifold message.
		_gameHud._feedbackColorBar_Small.transform.localPosition = new Vector3(0, 10000 ,0);
		_gameHud._feedbackGreyBar_Small.transform.localPosition = new Vector3(0, 10000 ,0);
		_gameHud._feedbackText_Small.transform.localPosition = new Vector3(0, 10000 ,0);
		
		
	}
	
	[Entry]
	public void OnDriftModeEnter()
	{
		_gameHud.OnDriftModeEnter();	
	}
	
	[Entry]
	public void OnInfoPanelsOpen()
	{
		_gameHud.OnInfoPanelsOpen();
	}
	
	[Entry]
	public void OnInfoPanelsClear()
	{
		_gameHud.OnInfoPanelsClear();
	}
	
	[Entry]
	public void OnGameplayResume()
	{
		_gameHud.OnGameplayResume();
	}
	
	[Entry]
	public void OnTutorialPause()
	{
		_gameHud.OnTutorialPause();
	}	
	
	[Entry]
	public void OnTutorialResume()
	{
		_gameHud.OnTutorialResume();
	}
	
	[Entry]
	public void LapComplete()
	{
		_gameHud.LapComplete();
	}
	
	/// <summary>
	/// Acts only before the race starts or while drifting. After the start, with no drift, the call
	/// has no effect. While drifting it only tracks _revvingEngine and never revs the engine.
	/// </summary>
	public void OnGasPedalPressed(bool pressed)
	{
		if(!_raceStarted || (_localPlayerController.DriftState != PlayerController.DRIFT_STATE.NONE))
		{
			if(_localPlayerController.DriftState == PlayerController.DRIFT_STATE.NONE)
			{
				if(!_countdownStarted && pressed)
				{
					_OnStartCountdown.Invoke();	
				}
				
				if(pressed)
				{
					// Each press revs the engine once, using the torque curve's increment and its
					// min and max RPM.
					_localPlayerCar.RevEngine(_localPlayerCar.CarTorque._revRPMIncAmount,_localPlayerCar.CarTorque._minRPM, _localPlayerCar.CarTorque._maxRPM);
					_revvingEngine = true;
				}
				else
				{
					_revvingEngine = false;
				}
			}
			else if(pressed)
			{
				_revvingEngine = true;
			}
			else
			{
				_revvingEngine = false;
			}
		}
	}
	
	/// <summary>
	/// Ignored once the player has finished.
	/// </summary>
	public void OnBrakeTouched()
	{
		if(_localPlayerController.RaceState != PlayerController.RACE_STATE.FINISHED)
		{
			_localPlayerCar.Brake(false);
		}
	}
	
	public bool Skidding
	{
		get { return _localPlayerLaunchController.Skidding; }
	}
	
	/// <summary>
	/// Applies the e-brake with multiplier 15, then the brake, then a 180-degree left turn through
	/// TurnLeft.
	/// </summary>
	public void EBrakeAndStop()
	{
		_localPlayerCar.ApplyEBrake(true, 15f);
		_localPlayerCar.Brake(false);
		TurnLeft();
	}
	
	public void EBrake(float eBrakeMultiplier)
	{
		// A positive multiplier engages the e-brake. Zero or a negative value releases it.
		if(eBrakeMultiplier > 0)
			_localPlayerCar.ApplyEBrake(true, eBrakeMultiplier);
		else
			_localPlayerCar.ApplyEBrake(false, 0);
	}

	/// <summary>
	/// Clears distance and drift state before moving the car to the origin.
	/// </summary>
	public void ResetCarPosition()
	{
		_localCarController.DistanceTravelled = 0f;
		_localPlayerController.DriftState = PlayerController.DRIFT_STATE.NONE;
		_localPlayerCar.DebugRelocateCar(Vector3.zero); 
	}
	
	/// <summary>
	/// Does nothing before StartRace. The grade comes from pre-shift RPM against PerfectShiftRPM,
	/// with bands of ShiftWindowPercentage. Example with 6000 and 0.05: above 6000 is late, above
	/// 5700 perfect, above 5400 great, above 5100 good, and anything else early.
	/// </summary>
	public void OnShiftUpTouched()
	{
		if(!_raceStarted)
			return;
		
		// Becomes false when this gear already had an up-shift press. Feedback still shows, but no
		// bonus is given and no counter is bumped.
		bool gameplay = true;
		
		if(_localPlayerCar.Gear < MAX_NUMBER_OF_GEARS)
		{
			if(_shiftChecks[_localPlayerCar.Gear] > 0)
			{
				gameplay = false;
			}
		}
		
		// Counted even when the grading below is skipped for a finished race or auto shift.
		_shiftChecks[_localPlayerCar.Gear]++;
		
		// Finished races and auto-shifting cars get no grading and no ShiftUp.
		if(_localPlayerController.RaceState != PlayerController.RACE_STATE.FINISHED && !_localPlayerCar.AutoShift)
		{
			// The first-gear branch uses the same thresholds, feedback and counters as the other
			// gears.
			if(_localPlayerCar.Gear == 1)
			{
				if(_localPlayerCar.RPM > 1f * _localPlayerCar.PerfectShiftRPM)
				{
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_LATE_SHIFT", _gameHud._miss, 1f, 0, false, _gameHud._badShift);
					if(gameplay)
						_localPlayerController.NumShiftLate++;
				}
				else if(_localPlayerCar.RPM > (1f - _localPlayerCar.CarTorque.ShiftWindowPercentage) * _localPlayerCar.PerfectShiftRPM)
				{
					// Bonus is ShiftBonusPerfect times the multiplier for the car's class,
					// truncated to int. For example, 100 × 1.5 gives 150.
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_PERFECT_SHIFT", _gameHud._perfect, 1f, gameplay ? (int)(Tuning.Instance.ShiftBonusPerfect * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]) : 0, false, _gameHud._perfectShift);
					if(gameplay)
						_localPlayerController.NumShiftPerfect++;
					
					// The objective is logged even for a repeated press in the same gear.
					ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFECT_SHIFT);
				}
				else if(_localPlayerCar.RPM > (1f - _localPlayerCar.CarTorque.ShiftWindowPercentage * 2) * _localPlayerCar.PerfectShiftRPM)
				{
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_GREAT_SHIFT", _gameHud._great, 1f, gameplay ? (int)(Tuning.Instance.ShiftBonusGreat * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]) : 0, false);
					if(gameplay)
						_localPlayerController.NumShiftGreat++;
				}
				else if(_localPlayerCar.RPM > (1f - _localPlayerCar.CarTorque.ShiftWindowPercentage * 3) * _localPlayerCar.PerfectShiftRPM)
				{
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_GOOD_SHIFT", _gameHud._good, 1f, 0, false);
					if(gameplay)
						_localPlayerController.NumShiftGood++;
				}
				else
				{
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_EARLY_SHIFT", _gameHud._early, 1f, 0, false, _gameHud._badShift);
					if(gameplay)
						_localPlayerController.NumShiftEarly++;
				}
			}
			else if(_localPlayerCar.RPM > (1f) * _localPlayerCar.PerfectShiftRPM)
			{
				_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_LATE_SHIFT", _gameHud._miss, 1f, 0, false, _gameHud._badShift);
				if(gameplay)
					_localPlayerController.NumShiftLate++;
			}
			else if(_localPlayerCar.RPM > (1f - _localPlayerCar.CarTorque.ShiftWindowPercentage * 1) * _localPlayerCar.PerfectShiftRPM)
			{
				_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_PERFECT_SHIFT", _gameHud._perfect, 1f, gameplay ? (int)(Tuning.Instance.ShiftBonusPerfect * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]) : 0, false, _gameHud._perfectShift);
				if(gameplay)
					_localPlayerController.NumShiftPerfect++;
				
				ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFECT_SHIFT);
			}
			else if(_localPlayerCar.RPM > (1f - _localPlayerCar.CarTorque.ShiftWindowPercentage * 2) * _localPlayerCar.PerfectShiftRPM)
			{
				_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_GREAT_SHIFT", _gameHud._great, 1f, gameplay ? (int)(Tuning.Instance.ShiftBonusGreat * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]) : 0, false);
				if(gameplay)
					_localPlayerController.NumShiftGreat++;
			}
			else if(_localPlayerCar.RPM > (1f - _localPlayerCar.CarTorque.ShiftWindowPercentage * 3) * _localPlayerCar.PerfectShiftRPM)
			{
				_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_GOOD_SHIFT", _gameHud._good, 1f, 0, false);
				if(gameplay)
					_localPlayerController.NumShiftGood++;
			}
			else
			{
				_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_EARLY_SHIFT", _gameHud._early, 1f, 0, false, _gameHud._badShift);
				if(gameplay)
					_localPlayerController.NumShiftEarly++;
			}
			
			// Shifts only after grading, so the grade used the old gear and RPM.
			_localPlayerCar.ShiftUp();
		}
	}
	
	/// <summary>
	/// Replaces the array, so presses in every gear count toward the stats again.
	/// </summary>
	public void ClearShiftChecks()
	{
		_shiftChecks = new int[MAX_NUMBER_OF_GEARS];
	}
	
	public void OnShiftDownTouched()
	{
		if(_localPlayerController.RaceState != PlayerController.RACE_STATE.FINISHED)
		{
			int gear = _localPlayerCar.ShiftDown();
			
			// Dropping to gear 0 before the start stops the skid and holds the car with extra
			// braking force, multiplier 900.
			if(!_raceStarted && gear == 0)
			{
				_localPlayerCar.ForceToggleSkidding(false);
				_localPlayerCar.ToggleAdditionalBrakingForce(true);
				_localPlayerCar.AdditionalBrakingForceMultiplier = 900f;
			}
			
			// Any down-shift before the finish cancels NOS.
			_localPlayerCar.CancelNOS();
		}
	}
	
	public void OnNOSButtonPressed()
	{
		// Allowed only while none of the NOS has been used. It records the gear and time on
		// PlayerController and raises OnNOSUsed.
		if(_localPlayerCar.CarNOS.NosPercentageUsed == 0 && _localPlayerController.RaceState != PlayerController.RACE_STATE.FINISHED)
		{
			EB.Sequence.Component.Activate(null, "OnNOSUsed", typeof(SequenceEvent_GameEvent));
			_localPlayerController.NosUsed = true;
			_localPlayerCar.ApplyNOS();
			_localPlayerController.NosGear = _localPlayerCar.Gear;
			_localPlayerController.SetNosTime();
		}
	}
	
	public void OnDoubleNOSButtonPressed()
	{
		// Same rule as OnNOSButtonPressed, applied to the double-NOS gauge.
		if(_localPlayerCar.CarNOS.DoubleNosPercentageUsed == 0 && _localPlayerController.RaceState != PlayerController.RACE_STATE.FINISHED)
		{
			EB.Sequence.Component.Activate(null, "OnNOSUsed", typeof(SequenceEvent_GameEvent));
			_localPlayerCar.ApplyDoubleNOS();
			_localPlayerController.DoubleNosUsed = true;
			_localPlayerController.DoubleNosGear = _localPlayerCar.Gear;
			_localPlayerController.SetDoubleNosTime();
		}
	}
	
	public bool OnLaunchButtonPressed()
	{
		// Launch receives the current countdown value. When it refuses, no feedback is shown and
		// false is returned.
		if(_localPlayerLaunchController.Launch(_RaceCountDown.GetValue<float>()))
		{
			// Only GREAT and PERFECT launches give a bonus, scaled by the car-class multiplier in
			// the same way as shifts.
			switch(_localPlayerController.StartShiftQuality)
			{
				case PlayerController.START_SHIFT_QUALITY.EARLY:
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_EARLY_LAUNCH", _gameHud._early, 1f, 0, false);
				break;
				case PlayerController.START_SHIFT_QUALITY.GOOD:
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_GOOD_LAUNCH", _gameHud._good, 1f, 0, false);
				break;
				case PlayerController.START_SHIFT_QUALITY.GREAT:
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_GREAT_LAUNCH", _gameHud._great, 1f, (int)(Tuning.Instance.StartBonusGreat * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]), false);
				break;
				case PlayerController.START_SHIFT_QUALITY.PERFECT:
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_PERFECT_LAUNCH", _gameHud._perfect, 1f, (int)(Tuning.Instance.StartBonusPerfect * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]), false);
					
					ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFECT_LAUNCH);
					// The wheelie plays only on a perfect launch in a drag race. The car's name
					// must match an entry in the '&'-separated tuning list, and the engine upgrade
					// must be at least 4.
					if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
					{
						// RemoveEmptyEntries drops blanks from doubled or trailing '&'. The match
						// below is exact and case-sensitive, and each matching token raises the
						// event once.
						string[] tokens = Tuning.Instance.CarsThatWheelie.Split(new char[]{'&'}, System.StringSplitOptions.RemoveEmptyEntries);
						
						EB.Debug.LogWarning("Searching for car name in wheelie list: " + _localPlayerCar.GetComponent<CarData>().FriendlyName);
						
						foreach(string str in tokens)
						{
							EB.Debug.LogWarning("Checking against name: " + str);
							
							if(_localPlayerCar.GetComponent<CarData>().FriendlyName.Equals(str) && RaceManager.Instance.PlayerCarRecipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE) >= 4)
							{
								EB.Debug.Log("Found name! PLAYING WHEELIE ANIMATION!");
								EB.Sequence.Component.Activate(_localPlayerCar.gameObject, "PlayWheelieAnimation", typeof(SequenceEvent_GameEvent));
							}
						}
					}
				break;
				case PlayerController.START_SHIFT_QUALITY.LATE:
					_gameHud.SetFeedback("ID_UI_HUD_FEEDBACK_POOR_LAUNCH", _gameHud._miss, 1f, 0, false);
				break;
			}	
			
			return true;
		}
		
		return false;
	}
	
	public void OnApplyPitchForceClicked()
	{
		_localPlayerCar.ApplyPitchForceClicked();
	}
	
	public void OnApplyRollForceClicked()
	{
		_localPlayerCar.ApplyRollForceClicked();
	}
	
	public void TurnRight()
	{
		// Sets the wheel angle to 10 before a 90-degree right turn. TurnLeft does the same for 180
		// degrees.
		_localPlayerCar.WheelTurnAngle = 10f;
		_localPlayerCar.TurnRight(CarEngine.TURN_ANGLE.TURN_90);
	}
	
	public void TurnLeft()
	{
		_localPlayerCar.WheelTurnAngle = 10f;
		_localPlayerCar.TurnLeft(CarEngine.TURN_ANGLE.TURN_180);
	}
	
	public bool RaceStarted
	{
		get { return _raceStarted; }
	}
	
	public void UpdateLapInfo()
	{
		_gameHud.SetLapInfo();
	}
	
	public void UpdateSpeedTrapInfo()
	{
		
	}

	public void UpdateHeistTimer()
	{
		// The first argument is the fraction of gate time left, and the second is seconds left.
		// For example, a total of 20 with 5 used gives 0.75 and 15.
		_gameHud.SetHeistTimer(1 - (_localPlayerController.CurPlayerHeistGateTime / _localPlayerController.CurHeistGateTotalTime), _localPlayerController.CurHeistGateTotalTime - (_localPlayerController.CurPlayerHeistGateTime), false);
	}
	
	public void CheckTargetTime()
	{
		// Compares total race time with the first heist gate time. The label turns red once that
		// time is passed and nothing here turns it back.
		if(_localPlayerController.TotalRaceTime > RaceManager.Instance.RaceTrackInfo._heistGateTimeList[0])
		{
			_gameHud._targetTimeLbl.color = Color.red;
		}
	}
	
	public bool CanUseSuperNOS()
	{
		return _localPlayerCar.CarNOS.CanUseSuperNOS();
	}
	
	public bool CountdownStarted()
	{
		return _countdownStarted;
	}
	
	private void UpdateCountDown()
	{
		// Both launch controllers receive the time every frame, even before the countdown begins.
		float time = _RaceCountDown.GetValue<float>();
		
		if(_aiPlayerLaunchController != null)
		{
			_aiPlayerLaunchController.UpdateCountdown(time);
		}
		
		_localPlayerLaunchController.UpdateCountdown(time);
		
		// The countdown begins on the first frame the value is positive. Until then nothing else
		// happens.
		if(time <= 0 && !_countdownStarted)
		{
			return;
		}
		
		if(!_countdownStarted)
		{
			_countdownStarted = true;
			_localPlayerLaunchController.CountdownStarted = true;
			
			if(_aiPlayerLaunchController != null)
			{
				_aiPlayerLaunchController.CountdownStarted = true;
			}
		}
		
		//Heist
		if(_isHeist)
		{ 
			_gameHud.SetHeistTimer(time / _TotalTime.GetValue<float>(), time, true);
			// Only the local copy changes. The sequence variable is not written back.
			time -= Time.deltaTime;
		}
		
		// The 0.4 offset moves each digit 0.4 s earlier. For example, time 3.3 gives ceil(2.9) =
		// 3, time 3.41 gives 4, and time 0.4 gives 0, which is GO.
		int curTime = Mathf.CeilToInt(time - 0.4f);
		
		if( curTime != _countdownCurTime)
		{
			float remainingTime = 0;
			_countdownCurTime = curTime;
			
			// Values above 3 or below 0 update _countdownCurTime but show nothing.
			if( curTime == 0 )
			{
				_gameHud.SetStartFeedbackGO(remainingTime);
			}
			else if( curTime == 3 )
			{
				// This is how far the shifted time has fallen into this digit. At time 3.3 it is 3
				// - 2.9 = 0.1.
				remainingTime = 3 - (time - 0.4f);
				_gameHud.SetStartFeedback3(remainingTime);
			}
			else if( curTime == 2 )
			{
				remainingTime = 2 - (time - 0.4f);
				_gameHud.SetStartFeedback2(remainingTime);
			}
			else if( curTime == 1 )
			{
				remainingTime = 1 - (time - 0.4f);
				_gameHud.SetStartFeedback1(remainingTime);
			}
		}
	}
	
	/// <summary>
	/// Leaves _openingSkipped, _shiftChecks and _countdownCurTime untouched.
	/// </summary>
	private void ResetHud()
	{
		_gameHud.ToggleTimer(true);
		_countdownStarted = false;
		_revvingEngine = false;
		_raceStarted = false;
		_autoLaunchTimer = 0f;
	}
	
	public void UnloadHud()
	{
		// Update and the entry points all use _gameHud, so none of them can run after this call.
		_gameHud = null;
	}
}
