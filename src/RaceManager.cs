/*
 * Runs one race between the local player's car and an optional AI car, and decides its outcome.
 * One instance is published through Instance, and other scripts fill in the race data, track info,
 * car recipes and car objects. Assigning a car object caches that car's components and attaches
 * launch and drift components, and for the AI also drivers whose difficulty depends on the race
 * mode. StartRace puts both players into the STARTED state and starts their engines. EndRace then
 * either stops the AI or judges the player's result for the race type, updates stats and mode
 * managers, and reports objectives. IncrementTotalGatesPassed updates heist gate progress during
 * the race.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class RaceManager : MonoBehaviour
{
	/// <summary>
	/// Awake sets this each time an instance wakes, so if a second RaceManager exists, the latest
	/// one replaces the first.
	/// </summary>
	public static RaceManager Instance { get; set; }
	
	void Awake()
	{
		Instance = this;
	}
	
	/// <summary>
	/// Yields one frame if Setup has not been created yet, then polls once per frame until Setup
	/// reports _isReady. Nothing runs after the wait.
	/// </summary>
	IEnumerator Start () 
	{
		if(Setup.Instance == null)
		{
			yield return 1;
		}
		
		while(!Setup.Instance._isReady)
		{
			yield return 1;
		}
	}
	
	
	/// <summary>
	/// Cleared by StartRace, and set by EndRace or IncrementTotalGatesPassed once a result is
	/// known. ResetRace does not clear it.
	/// </summary>
	bool _playerWon = false;
	
	PlayerController _aiPlayerController;
	PlayerController _localPlayerController;
	
	GameObject _aiCarGameObj;
	GameObject _playerCarGameObj;

	CarEngine _aiCarEngine;
	CarEngine _localPlayerCarEngine;
	
	CarController _aiCarController;
	CarController _localCarController;
	
	SequenceAction_HudManager _hudManager;
	TrackGenerator _trackGenerator;
	
	CarDB.Recipe _aiCarRecipe;
	CarDB.Recipe _playerCarRecipe;
	
	bool _raceStarted = false;
	bool _raceEnded = false;
	
	bool _flipCarFail = false;
	
	RaceDB.RaceData _raceData;
	SequenceVariable_RaceTrack.RaceTrackInfo _raceTrackInfo;
	
	LaunchController _localPlayerLaunchController;
	LaunchController _aiLaunchController;
	
	DriftCarController _localPlayerDriftCarController;
	DriftCarController _aiDriftCarController;
	
	string _aiName;

	List<GateHeist> _gateHeistList = new List<GateHeist>();
	
	/// <summary>
	/// These are read and written as plain bool through the properties below, which relies on
	/// conversions between EB.SafeBool and bool. EndRace clears the three enable flags, but nothing
	/// in this class resets the two used flags.
	/// </summary>
	EB.SafeBool _enableDoubleNos;
	EB.SafeBool _enableAiDoubleNos;
	EB.SafeBool _enableSuperNos;
	
	EB.SafeBool _usedDoubleNOS = false;
	EB.SafeBool _usedSuperNOS = false;

	bool _isOnlineOpponent;
	
	public bool IsOnlineOpponent
	{
		get { return _isOnlineOpponent; }
		set { _isOnlineOpponent = value; }
	}
	
	public bool _allowPause = true;
	
	public bool AllowPause
	{
		get { return _allowPause; }
		set { _allowPause = value; }
	}
	
	public SequenceAction_HudManager HUDManager
	{
		get { return _hudManager;}
		set { _hudManager = value;}
	}
	
	public TrackGenerator TrackGenerator
	{
		get { return _trackGenerator;}
		set { _trackGenerator = value;}
	}
	
	public CarDB.Recipe PlayerCarRecipe
	{
		get { return _playerCarRecipe;}
		set { _playerCarRecipe = value;}
	}

	public CarDB.Recipe AiCarRecipe
	{
		get { return _aiCarRecipe;}
		set { _aiCarRecipe = value;}
	}

    public string AiName
    {
        get { return _aiName; }
        set { _aiName = value; }
    }
	
	/// <summary>
	/// Setting null only clears the stored object: the cached AI components keep their old values.
	/// Each non-null assignment adds new AiDragDriver, AiDriftDriver, LaunchController and
	/// DriftCarController components, so assigning the same object twice gives it duplicates.
	/// </summary>
	public GameObject AiCarGameObject
	{
		get { return _aiCarGameObj; }
		set
		{
			_aiCarGameObj = value;
			
			//grab car scripts
			if(_aiCarGameObj != null)
			{
				_aiCarEngine = _aiCarGameObj.GetComponent<CarEngine>();
				_aiCarController = _aiCarGameObj.GetComponent<CarController>();
				_aiPlayerController = _aiCarGameObj.GetComponent<PlayerController>();
				
				AiDragDriver dragDriver = _aiCarGameObj.AddComponent(typeof(AiDragDriver)) as AiDragDriver;
				AiDriftDriver driftDriver = _aiCarGameObj.AddComponent(typeof(AiDriftDriver)) as AiDriftDriver;
				_aiLaunchController = _aiCarGameObj.AddComponent<LaunchController>();
				
				// Reads RaceData.raceMode, so RaceData must already hold this race before the AI
				// car is assigned. ONLINE and RACE_WARS give one shared difficulty to all three AI
				// parts, while UNDERGROUND and the default case set drag, drift and launch
				// difficulty separately.
				if(RaceData.raceMode == RaceDB.RACE_MODE.ONLINE)
				{
					UserSettings.DIFFICULTY diff = OnlineRaceManager.Instance.GetCurOnlineRaceAiDifficulty(RaceData.raceClass);
					
					dragDriver.Difficulty = diff;
					driftDriver.Difficulty = diff;
					_aiLaunchController.Difficulty = diff;
				}
				else if(RaceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
				{
					UserSettings.DIFFICULTY diff = RaceWarsManager.Instance.CurrentOpponent.opponentDiff;
					
					dragDriver.Difficulty = diff;
					driftDriver.Difficulty = diff;
					_aiLaunchController.Difficulty = diff;
				}
				else if(RaceData.raceMode == RaceDB.RACE_MODE.UNDERGROUND)
				{
					dragDriver.Difficulty = UndergroundSeriesManager.Instance.DragDifficulty;
					driftDriver.Difficulty = UndergroundSeriesManager.Instance.DriftDifficulty;
					_aiLaunchController.Difficulty = UndergroundSeriesManager.Instance.LaunchDifficulty;
				}
				else
				{
					// single player
					dragDriver.Difficulty = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).ShiftDifficulty;
					driftDriver.Difficulty = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).DriftDifficulty;
					
					_aiLaunchController.Difficulty = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).LaunchDifficulty;
				}
				
				_aiDriftCarController = _aiCarGameObj.AddComponent<DriftCarController>();
			}
		}
	}
	
	public CarController AiCarController
	{
		get { return _aiCarController; }
	}
	
	public PlayerController AiPlayerController
	{
		get { return _aiPlayerController; }
	}
	
	/// <summary>
	/// The setter has no null check, so the value must be a car object. It caches the engine, car
	/// and player controllers and adds a LaunchController and a DriftCarController.
	/// </summary>
	public GameObject PlayerCarGameObject
	{
		set
		{
			_playerCarGameObj = value;
			
			//grab car scripts
			_localPlayerCarEngine = _playerCarGameObj.GetComponent<CarEngine>();
			_localCarController = _playerCarGameObj.GetComponent<CarController>();
			_localPlayerController = _playerCarGameObj.GetComponent<PlayerController>();
			_localPlayerLaunchController = _playerCarGameObj.AddComponent<LaunchController>();
			_localPlayerDriftCarController = _playerCarGameObj.AddComponent<DriftCarController>();
		}
		
		get { return _playerCarGameObj;}
	}
	
	public CarEngine LocalPlayerCarEngine
	{
		get { return _localPlayerCarEngine; }
	}
	
	public CarController LocalCarController
	{
		get { return _localCarController; }
	}
	
	public PlayerController LocalPlayerController
	{
		get { return _localPlayerController; }
	}
	
	public SequenceVariable_RaceTrack.RaceTrackInfo RaceTrackInfo
	{
		get { return _raceTrackInfo; }
		set { _raceTrackInfo = value; }
	}
	
	public RaceDB.RaceData RaceData
	{
		get { return _raceData; }
		set { _raceData = value; }
	}

	public bool EnableDoubleNOS
	{
		get { return _enableDoubleNos; }
		set { _enableDoubleNos = value; }
	}

	public bool EnableAiDoubleNOS
	{
		get { return _enableAiDoubleNos; }
		set { _enableAiDoubleNos = value; }
	}
	
	public bool UsedDoubleNOS
	{
		get { return _usedDoubleNOS; }
		set { _usedDoubleNOS = value; }
	}

	public bool EnableSuperNOS
	{
		get { return _enableSuperNos; }
		set { _enableSuperNos = value; }
	}
	
	public bool UsedSuperNOS
	{
		get { return _usedSuperNOS; }
		set { _usedSuperNOS = value; }
	}
	
	/// <summary>
	/// Requires PlayerCarGameObject to have been assigned, because the local controllers are used
	/// without checks. The AI part runs only when an AI car with a PlayerController was assigned.
	/// </summary>
	public void StartRace()
	{
		EB.Debug.Log("START RACE CALLED FROM RACEMANAGER");
		
		UserGuideManager.Instance.CanDisplay = true;
		
		FPSHUD.Instance.ToggleCaptureAverageRaceFps(true);
		// The race type for the camera check comes from Profile's current race ID, not from
		// RaceData. For example, if "blur" were layer 8, bit would be 256, and the mask would lose
		// only bit 8.
		if(RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType != RaceDB.RACE_TYPE.DRAG)
		{
			// Removes the blur layer from the camera named "DC" for every race type except drag.
			int bit = 1 << LayerMask.NameToLayer("blur");
			GameObject.Find("DC").camera.cullingMask &= ~bit;
		}
		
		// Started by name, so it runs alongside the race. StartRace does not wait for the asset to
		// load.
		StartCoroutine("PreloadScreen");
		
		_raceStarted = true;
		
		AllowPause = true;
		_playerWon = false;
		
		if(_aiPlayerController != null)
		{
			_aiPlayerController.RaceState = PlayerController.RACE_STATE.STARTED;
			_aiLaunchController.StartRace();
			
			// A PERFECT start passes the engine's PerfectShiftRPM as well as 2.0f, a LATE start
			// skips the engine's StartRace call entirely, and every other quality passes only
			// 2.0f. The player block below uses the same rule.
			switch(_aiPlayerController.StartShiftQuality)
			{
			case PlayerController.START_SHIFT_QUALITY.PERFECT:
				_aiCarEngine.StartRace(2.0f, _aiCarEngine.PerfectShiftRPM);
				break;
			case PlayerController.START_SHIFT_QUALITY.LATE:
				break;
			default:
				_aiCarEngine.StartRace(2.0f);
				break;
			}
		}
		
		_localPlayerController.RaceState = PlayerController.RACE_STATE.STARTED;
		_localPlayerLaunchController.StartRace();
		
		switch(_localPlayerController.StartShiftQuality)
		{
		case PlayerController.START_SHIFT_QUALITY.PERFECT:
			_localPlayerCarEngine.StartRace(2.0f, _localPlayerCarEngine.PerfectShiftRPM);
			break;
		case PlayerController.START_SHIFT_QUALITY.LATE:
			break;
		default:
			_localPlayerCarEngine.StartRace(2.0f);
			break;
		}
		
		// The first gate budget is indexed by TotalHeistGatesPassed, which is expected to be 0 at
		// the start. An empty _heistGateTimeList makes this index throw.
		if(_raceTrackInfo != null)
		{
			_localPlayerController.CurHeistGateTotalTime = _raceTrackInfo._heistGateTimeList[_localPlayerController.TotalHeistGatesPassed];
			_localPlayerController.TotalHeistGates = _raceTrackInfo._heistGateTimeList.Count;
		}
	}
	
	/// <summary>
	/// The callback stores the loaded asset in a local, which is only checked and logged. The
	/// manager keeps no reference to it. EndRace later opens the same PreResultsUI screen.
	/// </summary>
	IEnumerator PreloadScreen()
	{
		GameObject screen = null;
		EB.Debug.Log("LOADING PRERESULTSUI ASYNC");
		yield return EB.Assets.LoadAsync("UI/PreResultsUI", typeof(GameObject), (asset)=>
        {
			screen = (GameObject)asset;
        });
		
		if(screen == null)
		{
			EB.Debug.Log("PRERESULTSUI DID NOT PRELOAD PROPERLY");
		}
		else
		{
			EB.Debug.Log("PRERESULTSUI PRELOADED SUCCESSFULLY");
		}
	}
		
		
	
	public bool RaceStarted
	{
		get { return _raceStarted;}
	}
	
	public bool RaceEnded
	{
		get { return _raceEnded;}
	}
	
	/// <summary>
	/// Takes the first CarEngine under LOCATOR_PLAYER, marks that car FINISHED, brakes it, and
	/// passes it to EndRace. EndRace then decides the branch by that car's root tag, so a root not
	/// tagged "AI" runs the player-finished path.
	/// </summary>
	public void ForceEndRace()
	{
		GameObject losingCarGameObject = GameObject.Find("LOCATOR_PLAYER").GetComponentInChildren<CarEngine>().gameObject;
		
		PlayerController localPlayerController = losingCarGameObject.GetComponent<PlayerController>();
		localPlayerController.RaceState = PlayerController.RACE_STATE.FINISHED;
		
		losingCarGameObject.GetComponent<CarEngine>().Brake(false);
		
		EndRace(losingCarGameObject);
	}
	
	/// <summary>
	/// aiWon depends only on whether the finishing car's root object is tagged "AI". Each call
	/// handles just the car passed in, so the AI and the player each trigger their own call.
	/// </summary>
	public void EndRace(GameObject carFinishingRace)
	{
		bool aiWon = carFinishingRace.transform.root.tag == "AI" ? true : false;
		
		_raceEnded = true;
		
		DebugSettings.DemoRaceType = DebugSettings.DEBUG_SETTING_NONE;
		
		EB.Debug.Log(carFinishingRace.transform.root.name);
		EB.Debug.Log(carFinishingRace.name);
		
		// Log the gate times log if we are simulating
		if( DebugSettings.InSimulation )
		{
			EB.Debug.Log( "Gate Times: " + DebugSettings.GateTimeString );
			DebugSettings.GateTimeString = string.Empty;
			DebugSettings.InSimulation = false;
		}
		
		// Both the player's and the AI's NOS enable flags are cleared on either branch.
		// UsedDoubleNOS and UsedSuperNOS are left as they are.
		EnableDoubleNOS = false;
		EnableAiDoubleNOS = false;
		EnableSuperNOS = false;
		
		//race complete
		if(!aiWon)
		{
			FPSHUD.Instance.ToggleCaptureAverageRaceFps(false);
			
			_localPlayerDriftCarController.ResetDriftState();
			
			_localPlayerController.RaceState = PlayerController.RACE_STATE.FINISHED;
	
			// Reverse is disabled only in a BOSS_PINK_SLIP race where the player used super NOS.
			// Speed trap races skip braking entirely.
			bool disableReverseReverse = _raceData.raceMode == RaceDB.RACE_MODE.BOSS_PINK_SLIP && _localPlayerController.SuperNosUsed;
			if(_raceData.RaceType != RaceDB.RACE_TYPE.SPEED_TRAP)
			{
				_localPlayerCarEngine.Brake(disableReverseReverse);
			}
			
			//update stats, objectives and progression unlocks
			StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED);
			StatManager.Instance.IncrementStatByValue(StatManager.STAT_TYPE.TOTAL_DISTANCE_DRIVEN, LocalCarController.DistanceTravelled);
			
			// Each class from ONE to SIX gets its own counter, plus a second counter in RACE_WARS
			// mode. Any other class value adds only the two general stats above.
			switch(_raceData.raceClass)
			{
				case MapManager.Class.ONE:
					StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_ONE);
					if(_raceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
					{
						StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_ONE_RW);
					}
					break;
				case MapManager.Class.TWO:
					StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_TWO);
					if(_raceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
					{
						StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_TWO_RW);
					}
					break;
				case MapManager.Class.THREE:
					StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_THREE);
					if(_raceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
					{
						StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_THREE_RW);
					}
					break;
				case MapManager.Class.FOUR:
					StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_FOUR);
					if(_raceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
					{
						StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_FOUR_RW);
					}
					break;
				case MapManager.Class.FIVE:
					StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_FIVE);
					if(_raceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
					{
						StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_FIVE_RW);
					}
					break;
				case MapManager.Class.SIX:
				StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_SIX);
				if(_raceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
				{
					StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.GAMES_PLAYED_CLASS_SIX_RW);
				}
				break;
			}
			
			// These three types compare finish times and need an AI controller. An AI finish time
			// of about 0 counts as the AI not finishing, so the player wins. For example, player
			// 12.3454 and AI 12.3451 means the player loses. Both values format to "12.345", so
			// the player's time becomes 12.3461 and the ranking differs.
			if(_raceData.RaceType == RaceDB.RACE_TYPE.DRAG || _raceData.RaceType == RaceDB.RACE_TYPE.DRIFT || _raceData.RaceType == RaceDB.RACE_TYPE.DRIFT_LAP)
			{
				EB.Debug.Log("Player Finish Time: " + _localPlayerController.FinishTime);
				EB.Debug.Log("AI Finish Time: " + _aiPlayerController.FinishTime);
				
				float localFinishTime = _localPlayerController.FinishTime;
				float aiFinishTime = _aiPlayerController.FinishTime;
				
				//AI
				if(localFinishTime > aiFinishTime && 
				   !Mathf.Approximately(_aiPlayerController.FinishTime, 0))
				{
					EB.Debug.Log("PLAYER LOST!");
					
					//we need non loser to have a slightly higher time so the ranking later is more obvious
					float temp = _localPlayerController.FinishTime + 0f;
					float temp2 = float.Parse(temp.ToString("0.000"));
					
					if(temp2.Equals(float.Parse(_aiPlayerController.FinishTime.ToString("0.000"))))
					{
						_localPlayerController.FinishTime = _aiPlayerController.FinishTime + 0.001f;
					}
				}
				else if(localFinishTime < aiFinishTime || 
						Mathf.Approximately(_aiPlayerController.FinishTime, 0))
				{
					//player won!
					_playerWon = true;
					EB.Debug.Log("PLAYER WON!");
					
					//we need non loser to have a slightly higher time so the ranking later is more obvious
					float temp = _localPlayerController.FinishTime + 0;
					float temp2 = float.Parse(temp.ToString("0.000"));
										
					if(temp2.Equals(float.Parse(_aiPlayerController.FinishTime.ToString("0.000"))))
					{
						_aiPlayerController.FinishTime = _localPlayerController.FinishTime + 0.001f;
					}
				}
				// AI Finished at same time -> Blocked off the check for 0, so no issue with no opponent
				else if((localFinishTime == aiFinishTime))
				{
					EB.Debug.Log("FINISHED AT SAME TIME! CHECKING BASED ON DISTANCE!");
					
					GameObject playerColliderObj = EB.Util.GetObjectExactMatch(_localCarController.transform.root.gameObject, "Collider");
					GameObject opponentColliderObj = null;
					
					float opponentPos = 0;
					
					if(_aiPlayerController != null)
					{
						opponentColliderObj = EB.Util.GetObjectExactMatch(_aiCarController.transform.root.gameObject, "Collider");
						
						if(playerColliderObj != null && opponentColliderObj != null)
						{
							EB.Debug.Log("AI COLLIDER POSITION RELATIVE TO PLAYER: " + playerColliderObj.transform.InverseTransformPoint(opponentColliderObj.transform.position).z);
		 					
							EB.Debug.Log("AI COLLIDER LENGTH (/2): " + (opponentColliderObj.transform.localScale.z * 0.5f));
							
							EB.Debug.Log("AI POSITION TOTAL: " + (playerColliderObj.transform.InverseTransformPoint(opponentColliderObj.transform.position).z + 
												(opponentColliderObj.transform.localScale.z * 0.5f)));
							
							EB.Debug.Log("PLAYER COLLIDER LENGTH (/2): " + (playerColliderObj.transform.localScale.z * 0.5f));
							
							// Takes the AI collider's z in the player collider's local space, then
							// shifts it by half the difference in the two colliders' z scales. For
							// example, z 0.4 with AI scale 4.0 and player scale 4.4 gives 0.4 +
							// 2.0 - 2.2 = 0.2.
							opponentPos = playerColliderObj.transform.InverseTransformPoint(opponentColliderObj.transform.position).z + 
											((opponentColliderObj.transform.localScale.z * 0.5f) - (playerColliderObj.transform.localScale.z * 0.5f));
							
							EB.Debug.Log("AI POSITION RELATIVE TO PLAYER: " + opponentPos);
							
							// A negative value means the player lost, and a zero or positive value
							// means the player won. In every case, the loser's time is set to the
							// winner's time plus 0.001.
							if(opponentPos < 0)
							{
								EB.Debug.Log("PLAYER LOST!");
								
								//we need non loser to have a slightly higher time so the ranking later is more obvious
								_localPlayerController.FinishTime = _aiPlayerController.FinishTime + 0.001f;
							}
							else if(opponentPos > 0)
							{				
								_playerWon = true;
								
								EB.Debug.Log("PLAYER WON!");
								
								//we need non loser to have a slightly higher time so the ranking later is more obvious
								_aiPlayerController.FinishTime = _localPlayerController.FinishTime + 0.001f;
							}
							else
							{
								_playerWon = true;
								
								EB.Debug.Log("PLAYER WON!");
								
								//we need non loser to have a slightly higher time so the ranking later is more obvious
								_aiPlayerController.FinishTime = _localPlayerController.FinishTime + 0.001f;
							}
						}
					}
				}
			}
			else if(_raceData.RaceType == RaceDB.RACE_TYPE.WAREHOUSE)
			{
				EB.Debug.Log("_localPlayerController.FinishTime: " + _localPlayerController.FinishTime);
				EB.Debug.Log("RaceManager.Instance.RaceTrackInfo._heistGateTimeList[0]: " + RaceManager.Instance.RaceTrackInfo._heistGateTimeList[0]);
				
				if(_localPlayerController.FinishTime <= RaceManager.Instance.RaceTrackInfo._heistGateTimeList[0])
				{
					_playerWon = true;
					
					EB.Debug.Log("TARGET TIME BEAT!");
				}
				else
				{
					EB.Debug.Log("TARGET TIME MISSED!");
				}
			}
			else if(_raceData.RaceType == RaceDB.RACE_TYPE.HEIST)
			{
				EB.Debug.Log("GATE WITH TIME: " + RaceManager.Instance.RaceTrackInfo._heistGateTimeList[_localPlayerController.TotalHeistGatesPassed - 1] + " --- PASSED AT TIME: " + _localPlayerController.HeistGateTimes[_localPlayerController.TotalHeistGatesPassed - 1]);
				
				if(_localPlayerController.HeistGateTimes[_localPlayerController.TotalHeistGatesPassed - 1] < RaceManager.Instance.RaceTrackInfo._heistGateTimeList[_localPlayerController.TotalHeistGatesPassed - 1]
					&& _localPlayerController.TotalHeistGates == _localPlayerController.TotalHeistGatesPassed)
				{
					EB.Debug.Log("JOB SUCCESSFUL!");
					
					_playerWon = true;
					
					// Any gate time over its target is replaced by the target minus a random
					// amount from 0 to 0.01. For example, a time of 30.2 against a target of 30.0
					// becomes a value from 29.99 to 30.0.
					for(int i = 0; i < _localPlayerController.HeistGateTimes.Count; i++)
					{
						// Fix the times so they don't exceed the target times
						
						if(_localPlayerController.HeistGateTimes[i] > RaceManager.Instance.RaceTrackInfo._heistGateTimeList[i])
						{
							float fakeTheTime = RaceManager.Instance.RaceTrackInfo._heistGateTimeList[i] - UnityEngine.Random.Range(0.0f, 0.01f);
							EB.Debug.Log("FIXING GATE TIME - Target Time: " + RaceManager.Instance.RaceTrackInfo._heistGateTimeList[i] +
									" - Player Time: " + _localPlayerController.HeistGateTimes[i] +
									" - SETTING NEW GATE TIME: " + fakeTheTime);
							
							_localPlayerController.HeistGateTimes[i] = fakeTheTime;
						}
					}
				}
				else
				{
					EB.Debug.Log("JOB FAILED!");
					
					// Assumes a valid job failure
					for(int i = 0; i < _localPlayerController.HeistGateTimes.Count - 1; i++)
					{	
						if(_localPlayerController.HeistGateTimes[i + 1] == 0.0f)
						{
							break;
						}
						
						// Fix the times so they don't exceed the target times
						if(_localPlayerController.HeistGateTimes[i] > RaceManager.Instance.RaceTrackInfo._heistGateTimeList[i])
						{
							float fakeTheTime = RaceManager.Instance.RaceTrackInfo._heistGateTimeList[i] - UnityEngine.Random.Range(0.0f, 0.01f);
							EB.Debug.Log("FIXING GATE TIME - Target Time: " + RaceManager.Instance.RaceTrackInfo._heistGateTimeList[i] +
									" - Player Time: " + _localPlayerController.HeistGateTimes[i] +
									" - SETTING NEW GATE TIME: " + fakeTheTime);
							
							_localPlayerController.HeistGateTimes[i] = fakeTheTime;
						}
					}
				}
			}
			else if(RaceData.RaceType == RaceDB.RACE_TYPE.LAP)
			{
				// Winning needs the current lap to equal the length of RaceData's heistGateTimes
				// and the total race time to be at or below that array's last entry. The targets
				// here come from RaceData, not from the track info list.
				if(LocalPlayerController.CurrentLap == Instance._raceData.heistGateTimes.Length && LocalPlayerController.TotalRaceTime <= Instance._raceData.heistGateTimes[Instance._raceData.heistGateTimes.Length - 1])
				{
					EB.Debug.Log("Player wins!");
					_playerWon = true;
				}
				else
				{
					EB.Debug.Log("Player loses");
					_playerWon = false;
				}
			}
			else if(RaceData.RaceType == RaceDB.RACE_TYPE.SPEED_TRAP)
			{
				// The top speed is rounded to a whole number before comparing, so 119.6 becomes
				// 120 and meets a target of 120. Equal speeds count as a win.
				float playerFinishSpeed = Mathf.Round(RaceManager.Instance.LocalPlayerController.SpeedTrapTopSpeed);
				float targetFinishSpeed = GameHud.GetTargetSpeedInPreferredUnits();
				
				EB.Debug.Log("Player finished race with speed: " + playerFinishSpeed + (EB.Options.UseImperial ? " MPH" : " KMH") +
					" vs Target speed: " + targetFinishSpeed + (EB.Options.UseImperial ? " MPH" : " KMH"));
				
				if(playerFinishSpeed >= targetFinishSpeed)
				{
					//player won!
					EB.Debug.Log("Player wins!");
					_playerWon = true;
				}
				else
				{
					EB.Debug.Log("Player loses");
					_playerWon = false;
				}
			}
			
			
			
			//hack to permit online refreshes of car from leaderboards after class fight
			if(RaceData.raceMode == RaceDB.RACE_MODE.ONLINE)
			{
				// On a win, the streak is added for the class of this race's raceID.
				if(_playerWon)
				{
					OnlineRaceManager.Instance.RaceState = OnlineRaceManager.RACE_STATE.WON;
					OnlineRaceManager.Instance.AddOnlineRaceStreak(RaceDB.GetClass(_raceData.raceID));
				}
				else
				{
					OnlineRaceManager.Instance.RaceState = OnlineRaceManager.RACE_STATE.LOST;
				}
			}
			
			if(RaceData.raceMode == RaceDB.RACE_MODE.RACE_WARS)
			{
				if(_playerWon)
				{
					RaceWarsManager.Instance.RaceWarsChallengeState = RaceWarsManager.RACEWARS_CHALLENGE_STATE.WON;
				}
				else
				{
					RaceWarsManager.Instance.RaceWarsChallengeState = RaceWarsManager.RACEWARS_CHALLENGE_STATE.LOST;
				}
			}
			
			// Don't open the prescreen if this is the first race
			if(RaceData.raceID != "tutorial_02")
			{
				// Opens the screen that PreloadScreen loaded when the race started.
				ScreenManager.Instance.OpenScreen("PreResultsUI", false);
			}
		}
		else
		{
			//race lost, manually stop the AI
			
			_aiDriftCarController.ResetDriftState();
			
			_aiPlayerController.RaceState = PlayerController.RACE_STATE.FINISHED;
			_aiCarEngine.Brake(false);
			
			_aiPlayerController.SetFinishTime();
		}
		
		// Report after the win/loss decision
		if(_playerWon && !aiWon)
		{
			ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.RACE_WON, true, _playerCarRecipe);
		}
		
		ObjectivesManager.Instance.Report();
		
	}
	
	public bool FlipCarFail
	{
		get { return _flipCarFail; }
		set { _flipCarFail = value; }		
	}
	
	/// <summary>
	/// Returns false from StartRace until a result is decided, and keeps its value after ResetRace.
	/// </summary>
	public bool HasPlayerWon()
	{
		return _playerWon;
	}
	
	/// <summary>
	/// Clears only the pause and started or ended flags. Cached components, NOS flags and
	/// _playerWon keep their values for the next race.
	/// </summary>
	public void ResetRace()
	{
		AllowPause = true;
		_raceStarted = false;
		_raceEnded = false;
	}
	
	/// <summary>
	/// Does nothing without track info or a local player. It sets _playerWon when the last gate is
	/// passed but does not call EndRace. For example, with targets [10, 25, 40] and the first gate
	/// passed at 9, the counter becomes 1 and the next budget is 25 - 9 = 16. Passing the third
	/// gate at 38 sets a win, since 38 &lt; 40.
	/// </summary>
	public void IncrementTotalGatesPassed()
	{
		if(_raceTrackInfo == null || _localPlayerController == null)
		{
			return;
		}
		
		// call BEFORE the CurHeistGateTotalTime is incremented!!
		_localPlayerController.IncrementTotalHeistGatesPassed();
		
		EB.Debug.Log("GATE WITH TIME: " + RaceManager.Instance.RaceTrackInfo._heistGateTimeList[_localPlayerController.TotalHeistGatesPassed - 1] + " --- PASSED AT TIME: " + _localPlayerController.HeistGateTimes[_localPlayerController.TotalHeistGatesPassed - 1]);
		
		// With N target times, the race runs out of gates once the passed count exceeds N - 1,
		// meaning all N gates were passed. The win check is strict, so a time equal to the target
		// loses.
		if(_localPlayerController.TotalHeistGatesPassed > _raceTrackInfo._heistGateTimeList.Count - 1)
		{
			EB.Debug.Log("RACE ENDED");
			
			//ran out of gates
			
			//check if race was successful or not
			if(_localPlayerController.HeistGateTimes[_localPlayerController.TotalHeistGatesPassed - 1] < RaceManager.Instance.RaceTrackInfo._heistGateTimeList[_localPlayerController.TotalHeistGatesPassed - 1])
			{
				_playerWon = true;
			}
			else
			{
				_playerWon = false;
			}
		}
		else
		{
			_localPlayerController.CurHeistGateTotalTime = _raceTrackInfo._heistGateTimeList[_localPlayerController.TotalHeistGatesPassed] - _localPlayerController.HeistGateTimes[_localPlayerController.TotalHeistGatesPassed - 1];
		}
	}
	
	public List<GateHeist> GateHeistList
	{
		set { _gateHeistList = value; }
		get { return _gateHeistList; }
	}
	
	/// <summary>
	/// Both static helpers read Instance. They do nothing if the car object or its CarEngine is
	/// missing.
	/// </summary>
	public static void EnablePlayerEngine(bool enable)
	{
		GameObject playerCarGameObject = RaceManager.Instance.PlayerCarGameObject;
		EnableEngine(playerCarGameObject, enable);
	}
	
	public static void EnableAIEngine(bool enable)
	{
		GameObject playerCarGameObject = RaceManager.Instance.AiCarGameObject;
		EnableEngine(playerCarGameObject, enable);
	}
	
	private static void EnableEngine(GameObject engineObject, bool enable)
	{
		if(engineObject != null)
		{
			CarEngine playerCarEngine = engineObject.GetComponent<CarEngine>();
							
			if(playerCarEngine != null)
			{
				playerCarEngine.ToggleEngineOn(enable);
			}
		}
	}
	
	/// <summary>
	/// Requires an AI car assigned through AiCarGameObject, because the AI drivers and launch
	/// controller read here are the components that setter adds.
	/// </summary>
	public string GetRaceManagerDebugString()
	{
		AiDragDriver ai = _aiCarGameObj.GetComponent<AiDragDriver>();
		AiDriftDriver aiDrift = _aiCarGameObj.GetComponent<AiDriftDriver>();
		
		return " \n AI DoubleNos Enabled:\t\t\t" + EnableAiDoubleNOS +
				" \n DoubleNos Enabled:\t\t" + EnableDoubleNOS +
				" \n SuperNos Enabled:\t\t" + EnableSuperNOS +
				" \n Used DoubleNos: \t\t" + UsedDoubleNOS +
				" \n Used SuperNos: \t\t" + UsedSuperNOS +
				" \n Launch Difficulty:\t\t\t\t" + _aiLaunchController.Difficulty +
				" \n Shift Difficulty:\t\t\t\t" + ai.Difficulty +
				" \n Drift Difficulty:\t\t\t\t" + aiDrift.Difficulty;
	}
}
