/*
 * Tracks one car's race statistics and drift status, and exposes them through properties read and
 * written by other game code. After Start has fetched the sibling CarEngine and CarController,
 * Update runs every frame while the engine is on. It advances the race timer during a started
 * race, samples speed while drifting, builds a distance-to-time table in drift-lap races, and
 * records top speed and acceleration milestones. Drift, NOS, heist-gate and finish members are
 * driven from outside. Most members dereference _carEngine, so they must not run before Start.
 */
using System;
using EB.Sequence;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// The DriftState setter enables the rev limiter in every state except DRIFTING. BrakeVisible
    /// and GasPedalForDriftVisible are true in any state other than NONE.
    /// SetInitialYawAmountIfNeeded acts only in ENTERING_DRIFT_ZONE.
    /// </summary>
    public enum DRIFT_STATE
    {
        NONE,
        ENTERING_DRIFT_ZONE,
        ENTERING_HIGHLIGHTED_ZONE,
        EXITING_HIGHLIGHTED_ZONE,
        DRIFTING
    }

    /// <summary>
    /// GetDriftMultiplier uses these ordinals as indexes into the tuning multiplier arrays.
    /// Reordering members changes which multiplier is read, and both arrays need an entry for every
    /// member up to NONE.
    /// </summary>
    public enum DRIFT_TYPE
    {
        POOR,
        GOOD,
        GREAT,
        PERFECT,
        MISS,
        NO_BUTTON_PRESS,
        NONE
    }

    public enum GAME_MODE
    {
        SHIFTING,
        DRIFTING
    }

    public enum RACE_STATE
    {
        NOT_STARTED,
        STARTED,
        FINISHED
    }

    public enum START_QUALITY
    {
        POOR,
        GREAT,
        PERFECT
    }

    /// <summary>
    /// GetStartShiftTimeConstant and GetTotalSkiddingTime use these ordinals as indexes into tuning
    /// arrays, so member order must match those arrays.
    /// </summary>
    public enum START_SHIFT_QUALITY
    {
        EARLY,
        GOOD,
        GREAT,
        PERFECT,
        LATE
    }

    public enum SWERVE_TYPE
    {
        NONE,
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Only R180 selects the 180-degree tuning values; R90 and L90 both use the 90-degree ones.
    /// </summary>
    public enum TURN_TYPE
    {
        R90,
        L90,
        R180
    }

    /// <summary>
    /// Factors applied to engine speed in meters per second, for example 26.822357 m/s times
    /// 2.23694 gives about 60 mph.
    /// </summary>
    private const float METER_PER_SEC_TO_MPH = 2.23694f;
    private const float METER_PER_SEC_TO_KMH = 3.6f;

    
    public int _driftLight = 0;
    public float _timeSinceDriftCorrectionCompletion = 0.0f;
    [NonSerialized]
    public float SpeedTrapTopSpeed;
    [NonSerialized]
    public float SpeedTrapTopSpeedMph;
    [NonSerialized]
    public float SpeedTrapTopSpeedKph;
    /// <summary>
    /// Keys are fractions of the track length in 0.02 steps and values are race times; the
    /// dictionary is created in Start and filled by UpdateTimeAtDistance.
    /// </summary>
    public Dictionary<float, float> TimeAtDistance;
    /// <summary>
    /// Largest fraction key added so far to TimeAtDistance.
    /// </summary>
    public float LastDistanceMeasured;
    private PlayerController.DRIFT_STATE _driftState = PlayerController.DRIFT_STATE.NONE;
    private PlayerController.DRIFT_TYPE _pressedDriftType = PlayerController.DRIFT_TYPE.POOR;
    private PlayerController.RACE_STATE _raceState = PlayerController.RACE_STATE.NOT_STARTED;
    private CarEngine _carEngine = (CarEngine)null;
    private CarController _carController = (CarController)null;

    private PlayerController.TURN_TYPE _curTurnType = PlayerController.TURN_TYPE.R90;
    private PlayerController.SWERVE_TYPE _curSwerveType = PlayerController.SWERVE_TYPE.NONE;
    private PlayerController.GAME_MODE _curGameMode = PlayerController.GAME_MODE.SHIFTING;

    private bool _completedRaceSuccessfully = false;
    private bool _onLastCorner = false;
    private float _initialYawAmount = 0.0f;
   
    private PlayerController.START_QUALITY _startQuality =  PlayerController.START_QUALITY.POOR;

    private float _driftStartTime = 0.0f;
    private float _driftEndTime = 0.0f;
    
    private PlayerController.TURN_TYPE _lastTurnType = PlayerController.TURN_TYPE.R90;
    private ArrayList _driftBonuses = new ArrayList();
    /// <summary>
    /// Holds one engine-speed sample in m/s for each frame spent DRIFTING; AvgCornerSpeed averages
    /// it, and nothing here clears it.
    /// </summary>
    private ArrayList _averageDriftSpeeds = new ArrayList();
    private TaxiCarController.COLLISION_TYPE _collisionType = TaxiCarController.COLLISION_TYPE.T_BONE_PLAYER_CAR;

    private int _numShiftPerfect = 0;
    private int _numShiftGreat = 0;
    private int _numDriftPerfect = 0;
    private int _numDriftGreat = 0;
    private int _numShiftLate = 0;
    private int _numShiftGood = 0;
    private int _numShiftEarly = 0;
    private int _numDriftMissed = 0;
    private int _numDriftGood = 0;
    private int _numDriftEarly = 0;
    private int _numDriftBoost = 0;

    private float _nosDuration = 0;
    /// <summary>
    /// A value of -1 in these NOS fields means the event has not been recorded yet.
    /// </summary>
    private float _nosTime = -1.0f;
    private float _doubleNosTime = -1.0f;
    private int _nosGear = -1;
    private int _doubleNosGear = -1;


    /// <summary>
    /// A value of 0 means the milestone has not been recorded; the Check methods write only while
    /// the field is still 0.
    /// </summary>
    private float _zeroToSixtyTimeMPH = 0.0f;
    private float _zeroToOneHundredTimeMPH = 0.0f;
    private float _zeroToOneHundredTimeKMH = 0.0f;
    private float _zeroToOneSixtyTimeKMH = 0.0f;
    
    private float _finishTime = 0.0f;
    private float _topSpeed = 0.0f;
    private float[] _lapTimes = null;
    private int _totalHeistGatesPassed = 0;
    private float _curHeistGateTotalTime = 0.0f;
    private float _totalRaceTime = 0.0f;

    private bool _driftBtnPressed = false;
    private bool _driftThrottleInGreenZone = false;
    private float _currentDriftEntryPercent = 0;
    private GameObject _driftStartTrigger = null;
    private float _driftStartDistance = 0;
    /// <summary>
    /// Has one slot per heist gate, sized by the TotalHeistGates setter and filled in order by
    /// IncrementTotalHeistGatesPassed.
    /// </summary>
    private List<float> _playerHeistGateTimeList = new List<float>();

    private AnimationCurve _driftYawCurve;
    private AnimationCurve _driftWheelCurve;
    private float _driftValue = 0;
    private float _driftQuality = 0;
    private float _driftTimeSinceCompletion = 0;
    private float _previousDriftTimeSinceCompletion = 0;
    private bool _startedDriftMode = false;
    private int _currentLap = 0;

    private bool _nosUsed = false;
    private bool _doubleNosUsed = false;
    private bool _superNOSUsed = false;

    private bool _isAI = false;
    public bool _updateDriftLights = true;
    private START_SHIFT_QUALITY _startShiftQuality = START_SHIFT_QUALITY.LATE;

    public START_QUALITY StartQuality
    {
        set { this._startQuality = value; }
        get { return this._startQuality; }
    }

    public GAME_MODE CurrentGameMode
    {
        set { this._curGameMode = value;  }
        get { return this._curGameMode;  }
    }

    public bool OnLastCorner 
    {
        set {this._onLastCorner = value;}
        get {return this._onLastCorner;}
    }

    public float HalfCarLength
    {
        get 
        {
            // Looks up the child named "Collider" on each call and returns half its box depth
            // scaled by its local z scale; a size.z of 4 at scale 1 gives 2.
            BoxCollider collider = EB.Util.GetObjectExactMatch(gameObject, "Collider").collider as BoxCollider;
            return collider.size.z * collider.transform.localScale.z * 0.50f;
        }
    }
    
    public bool StartedDriftMode
    {
        set {this._startedDriftMode = value;}
        get {return this._startedDriftMode;}
    }
    
    public int CurrentLap 
    {
        set { this._currentLap = value;}
        get {return this._currentLap;}
    }
    
    public float CurrentDriftEntryPercent
    {
        set { _currentDriftEntryPercent = value; }
        get { return _currentDriftEntryPercent; }
    }
    public GameObject DriftStartTrigger
    {
        set { _driftStartTrigger = value; }
        get { return _driftStartTrigger; }
    }

    public float DriftStartDistance
    {
        set { _driftStartDistance = value;  }
        get { return _driftStartDistance; }
    }

    public bool CompletedRaceSuccessfully
    {
        set { this._completedRaceSuccessfully = value; }
        get { return this._completedRaceSuccessfully; }
    }

    public float DriftQuality
    {
        set { _driftQuality = value; }
        get { return _driftQuality; }
    }

    public float DriftTimeSinceCompletion
    {
        set { _driftTimeSinceCompletion = value; }
        get { return _driftTimeSinceCompletion; }
    }

    public float PreviousDriftTimeSinceCompletion
    {
        set { _previousDriftTimeSinceCompletion = value; }
        get { return _previousDriftTimeSinceCompletion; }
    }

    public float DriftValue
    {
        set { _driftValue = value; }
        get { return _driftValue; }
    }

    public AnimationCurve DriftYawCurve
    {
        set { _driftYawCurve = value; }
        get { return _driftYawCurve; }
    }

    public AnimationCurve DriftWheelCurve
    {
        set { _driftWheelCurve = value; }
        get { return _driftWheelCurve; }
    }

    public START_SHIFT_QUALITY StartShiftQuality
    {
        get { return _startShiftQuality; }
        set { _startShiftQuality = value; }
    }

    public bool IsAI
    {
        get { return _isAI; }
    }

    /// <summary>
    /// Each sample is cast to float by the foreach, so the list must hold floats. A sum of 0 or
    /// less returns 0, which also covers an empty list without dividing by zero. Samples of 10 and
    /// 20 m/s average 15, giving about 33.55 mph or 54 km/h.
    /// </summary>
    public float AvgCornerSpeed()
    {
        float sum = 0;
        foreach (float curSpeedInMeters in AverageDriftSpeeds)
        {
            sum += curSpeedInMeters;
        }

        if (sum > 0)
            return EB.Options.UseImperial ?
                (sum / AverageDriftSpeeds.Count) * METER_PER_SEC_TO_MPH: 
                (sum / AverageDriftSpeeds.Count) * METER_PER_SEC_TO_KMH;
        else
            return 0;
    }

    public ArrayList AverageDriftSpeeds
    {
        set { _averageDriftSpeeds = value; }
        get { return _averageDriftSpeeds; }
    }

    public TaxiCarController.COLLISION_TYPE CollisionType
    {
        set { _collisionType = value; }
        get { return _collisionType; }
    }

    public bool DriftThrottleInGreenZone
    {
        set { _driftThrottleInGreenZone = value; }
        get { return _driftThrottleInGreenZone; }
    }

    public List<float> HeistGateTimes
    {
        get { return _playerHeistGateTimeList; }
    }

    public int NumShiftPerfect 
    {
        set { _numShiftPerfect = value; }
        get {return _numShiftPerfect;}
    }

    public int NumShiftGreat
    {
        set { _numShiftGreat = value; }
        get { return _numShiftGreat; }
    }

    public int NumDriftPerfect
    {
        set { _numDriftPerfect = value; }
        get { return _numDriftPerfect; }
    }

    public int NumDriftGreat
    {
        set { _numDriftGreat = value; }
        get { return _numDriftGreat; }
    }

    public int NumShiftLate
    {
        set { _numShiftLate = value; }
        get { return _numShiftLate; }
    }

    public int NumShiftGood
    {
        set { _numShiftGood = value; }
        get { return _numShiftGood; }
    }

    public int NumShiftEarly
    {
        set { _numShiftEarly = value; }
        get { return _numShiftEarly; }
    }

    public int NumDriftMissed
    {
        set { _numDriftMissed = value; }
        get { return _numDriftMissed; }
    }

    public int NumDriftGood
    {
        set { _numDriftGood = value; }
        get { return _numDriftGood; }

    }

    public int NumDriftEarly
    {
        set { _numDriftEarly = value; }
        get { return _numDriftEarly; }
    }

    public int NumDriftBoost
    {
        set { _numDriftBoost = value; }
        get { return _numDriftBoost; }
    }

    public int NosGear
    {
        set { _nosGear = value; }
        get { return _nosGear; }
    }

    public int DoubleNosGear
    {
        set { _doubleNosGear = value; }
        get { return _doubleNosGear; }
    }

    // Use this for initialization
    void Start()
    {
        // Nearly every other member reads these two components, so they must exist on the same
        // GameObject.
        _carEngine = (CarEngine)gameObject.GetComponent(typeof(CarEngine));
        _carController = (CarController)gameObject.GetComponent(typeof(CarController));

        // Requires a parent transform; a parent tagged "AI" marks this car as AI, which changes
        // track length and sequence events.
        if (gameObject.transform.parent.gameObject.tag == "AI")
        {
            _isAI = true;
        }

        TimeAtDistance = new Dictionary<float, float>();
    }

    void Update()
    {
        // With the engine off, nothing below runs, including the race timer and the top-speed and
        // milestone checks.
        if (!_carEngine.EngineOn)
            return;

        {
            if (_raceState == RACE_STATE.STARTED && _carEngine.EngineOn)
            {
                // Race time accumulates only while the race state is STARTED, so it stops counting
                // once the state becomes FINISHED.
                _totalRaceTime += Time.deltaTime;
               
               
            }
        }

        if (_driftState == DRIFT_STATE.DRIFTING)
        {
            // Taking one sample per frame weights the average by frame count rather than elapsed
            // time.
            AverageDriftSpeeds.Add(_carEngine.Speed);
        }

        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT_LAP)
        {
            UpdateTimeAtDistance();
        }

        // These checks run after the timer advances, so milestones are stamped with this frame's
        // race time.
        SetInitialYawAmountIfNeeded();

        CheckSixtyTime();
        CheckOneHundredTime();
        CheckTopSpeed();
}

    /// <summary>
    /// The first call seeds the table with the pair 0 and 0. After that, each call adds at most one
    /// 0.02 step, so a car covering more than 2% of the track in one frame catches up over later
    /// frames. Each lagging key gets the race time of the frame that adds it. On a 1000 m track, 25
    /// m travelled gives 0.025, which exceeds 0.02, so key 0.02 is added. Keys are accumulated
    /// float sums, so exact lookups by multiples of 0.02 may not match.
    /// </summary>
    private void UpdateTimeAtDistance()
    {
        if (TimeAtDistance.Count > 0)
        {
            if (IsAI)
            {
               // AI cars measure progress against the AI track length instead of the player track
               // length.
               if (_carController.DistanceTravelled / RaceManager.Instance.RaceTrackInfo._totalTrackLengthAI > LastDistanceMeasured+0.02f)
                {
                   LastDistanceMeasured += 0.02f;
                   TimeAtDistance.Add(LastDistanceMeasured, TotalRaceTime);
                }

            }
            else
            {
                if (_carController.DistanceTravelled / RaceManager.Instance.RaceTrackInfo._totalTrackLength > LastDistanceMeasured+0.02f)
                {
                   LastDistanceMeasured+=0.02f;
                    TimeAtDistance.Add(LastDistanceMeasured, TotalRaceTime);
                }
            }
        }
        else
        {
            LastDistanceMeasured = 0;
            TimeAtDistance.Add(LastDistanceMeasured, 0);
        }
    }

    public ArrayList DriftBonuses
    {
        set { _driftBonuses = value; }
        get { return _driftBonuses;}
    }

    /// <summary>
    /// The value is overwritten every frame in ENTERING_DRIFT_ZONE, so it keeps the yaw amount from
    /// the last frame spent in that state.
    /// </summary>
    private void SetInitialYawAmountIfNeeded()
    {
        if (_driftState == DRIFT_STATE.ENTERING_DRIFT_ZONE)
        {
            _initialYawAmount = _carEngine.YawExaggerationAmount;
        }
    }

    public float ZeroToSixtyTimeMPH
    {
        set { _zeroToSixtyTimeMPH = value; }
        get { return _zeroToSixtyTimeMPH; }
    }

    public float ZeroToOneHundredTimeKMH
    {
        set { _zeroToOneHundredTimeKMH = value; }
        get { return _zeroToOneHundredTimeKMH; }
    }

    /// <summary>
    /// Records both the 60 mph time and the 100 km/h time using strict greater-than comparisons. If
    /// speed passes a threshold while race time is still 0, the stored 0 keeps the field writable
    /// until a nonzero time is recorded.
    /// </summary>
    public void CheckSixtyTime()
    {
        //26.822357 mps == 60 mph
        if (ZeroToSixtyTimeMPH == 0 && _carEngine.Speed > 26.822357f)
        {
            ZeroToSixtyTimeMPH = _totalRaceTime;
        }

        //27.7777792 mps == 100 kmh
        if (ZeroToOneHundredTimeKMH == 0 && _carEngine.Speed > 27.777779f)
        {
            ZeroToOneHundredTimeKMH = _totalRaceTime;
        }
    }

    public float ZeroToOneHundredTimeMPH
    {
        set { _zeroToOneHundredTimeMPH = value; }
        get { return _zeroToOneHundredTimeMPH; }
    }

    public float ZeroToOneSixtyTimeKMH
    {
        set { _zeroToOneSixtyTimeKMH = value; }
        get { return _zeroToOneSixtyTimeKMH; }
    }

    /// <summary>
    /// Uses the same once-only rule for 100 mph and 160 km/h; the km/h threshold sits just below
    /// the mph one, so it is normally reached first.
    /// </summary>
    public void CheckOneHundredTime()
    {
        //44.703926 mps == 100 mph
        if (ZeroToOneHundredTimeMPH == 0 && _carEngine.Speed > 44.703926f)
        {
            ZeroToOneHundredTimeMPH = _totalRaceTime;
        }

        //44.444447 mps = 160 kmh
        if (ZeroToOneSixtyTimeKMH == 0 && _carEngine.Speed > 44.444447f)
        {
            ZeroToOneSixtyTimeKMH = _totalRaceTime;
        }
    }

    public float FinishTime
    {
        set { _finishTime = value;}
        get {return _finishTime;}
    }

    public float NosTime
    {
        get { return _nosTime; }
    }

    public float DoubleNosTime
    {
        get { return _doubleNosTime; }
    }

    public float NosDuration
    {
        get { return _nosDuration;  }
    }

    public float Speed
    {
        get
        {
            // Converts using the user's unit setting: mph when imperial, otherwise km/h.
            return EB.Options.UseImperial ?
                    _carEngine.Speed * METER_PER_SEC_TO_MPH :
                    _carEngine.Speed * METER_PER_SEC_TO_KMH;
        }
    }

    public float CurrentSpeedInMilesPerHour
    {
        get { return _carEngine.Speed * METER_PER_SEC_TO_MPH; }
    }

    public float CurrentSpeedInKilometersPerHour
    {
        get { return _carEngine.Speed * METER_PER_SEC_TO_KMH;  }
    }

    /// <summary>
    /// Top speed is kept in meters per second; the properties below convert it on read.
    /// </summary>
    public void CheckTopSpeed()
    {
        if(_carEngine.Speed > _topSpeed)
        {
            _topSpeed = _carEngine.Speed;
        }
    }

    public float[] LapTimes
    {
        set { _lapTimes = value; }
        get { return _lapTimes; }
    }
    
    public float TopSpeedInMetersPerSecond
    {
        get { return _topSpeed; }
    }

    public float TopSpeedInMilesPerHour
    {
        get { return _topSpeed * METER_PER_SEC_TO_MPH; }
    }

    public float TopSpeedInUserSettingScale
    {
        get
        {
            return EB.Options.UseImperial ?
                    _topSpeed * METER_PER_SEC_TO_MPH :
                    _topSpeed * METER_PER_SEC_TO_KMH;
        }
    }

    public RACE_STATE RaceState
    {
        set { _raceState = value; }
        get { return _raceState; }
    }

    public float CurHeistGateTotalTime
    {
        set { _curHeistGateTotalTime = value; }
        get { return _curHeistGateTotalTime; }
    }

    /// <summary>
    /// Returns the time elapsed since the last gate passed, or since the start when no gate has
    /// been passed. With gate times 12 and 30 and race time 41, it returns 41 minus 30, which is
    /// 11.
    /// </summary>
    public float CurPlayerHeistGateTime
    {
        get
        {
            if (_totalHeistGatesPassed == 0)
            {
                return TotalRaceTime;
            }
            else
            {
                return TotalRaceTime - _playerHeistGateTimeList[_totalHeistGatesPassed - 1];
            }
        }
    }

    public bool DriftBtnPressed
    {
        set { _driftBtnPressed = value; }
        get { return _driftBtnPressed; }
    }

    /// <summary>
    /// Setting DRIFTING turns off the engine's rev limiter, and setting any other state turns it
    /// back on.
    /// </summary>
    public DRIFT_STATE DriftState
    {
        set
        {
            _driftState = value;
            _carEngine.AllowRevLimiter(_driftState != DRIFT_STATE.DRIFTING);
        }
        get { return _driftState; }
    }

    public SWERVE_TYPE CurrentSwerveType
    {
        set { _curSwerveType = value; }
        get { return _curSwerveType; }
    }

    public int TotalHeistGatesPassed
    {
        get { return _totalHeistGatesPassed; }
    }

    public DRIFT_TYPE PressedDriftType
    {
        set { _pressedDriftType = value; }
        get { return _pressedDriftType; }
    }

    public TURN_TYPE TurnType
    {
        set { _curTurnType = value; }
        get { return _curTurnType; }
    }

    public float PressedDriftMultiplier
    {
        get { return GetDriftMultiplier(PressedDriftType); }
    }

    public float PerfectDriftMultiplier
    {
        get { return GetDriftMultiplier(DRIFT_TYPE.PERFECT); }
    }

    public float NoBtnPressedDriftMultiplier
    {
        get { return GetDriftMultiplier(DRIFT_TYPE.NO_BUTTON_PRESS); }
    }

    public float TotalRaceTime
    {
        set { _totalRaceTime = value; }
        get { return _totalRaceTime; }
    }

    /// <summary>
    /// The NOS flag always takes the value, while the super NOS flag is assigned only when the NOS
    /// component reports that super NOS is usable.
    /// </summary>
    public bool NosUsed
    {
        set { 
        if(_carEngine.CarNOS.CanUseSuperNOS())
            _superNOSUsed = value;
            _nosUsed = value; }
        get { return _nosUsed; }
    }

    public bool DoubleNosUsed
    {
        set { _doubleNosUsed = value; }
        get { return _doubleNosUsed; }
    }

    public bool SuperNosUsed
    {
        get { return _superNOSUsed; }
    }

    /// <summary>
    /// Copies the race time into the finish time. DRAG, DRIFT, LAP and SPEED_TRAP races count as
    /// successful unconditionally. HEIST and WAREHOUSE races succeed only when the finish time is
    /// strictly below the last entry of the track's gate time list. Other race types leave the flag
    /// as it was. The race type comes from the profile's current race id, not from RaceManager's
    /// race data.
    /// </summary>
    public void SetFinishTime()
    {
        _finishTime = _totalRaceTime;

        RaceDB.RACE_TYPE raceType = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType;
        if (raceType == RaceDB.RACE_TYPE.DRAG || raceType == RaceDB.RACE_TYPE.DRIFT)
        {
            _completedRaceSuccessfully = true;
        }
        else if (raceType == RaceDB.RACE_TYPE.HEIST)
        {
            if (_finishTime < RaceManager.Instance.RaceTrackInfo._heistGateTimeList[RaceManager.Instance.RaceTrackInfo._heistGateTimeList.Count - 1])
            {
                _completedRaceSuccessfully = true;
            }
        }
        else if (raceType == RaceDB.RACE_TYPE.WAREHOUSE)
        {
            if (_finishTime < RaceManager.Instance.RaceTrackInfo._heistGateTimeList[RaceManager.Instance.RaceTrackInfo._heistGateTimeList.Count - 1])
            {
                _completedRaceSuccessfully = true;
            }
        }
        else if (raceType == RaceDB.RACE_TYPE.LAP)
        {
            _completedRaceSuccessfully = true;
        }
        else if (raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
        {
            _completedRaceSuccessfully = true;
        }
    }

    /// <summary>
    /// Stores the activation time as race time, along with the NOS component's total duration.
    /// </summary>
    public void SetNosTime()
    {
        _nosTime = _totalRaceTime;
        _nosDuration = _carEngine.CarNOS.GetTotalDuration();
    }

    /// <summary>
    /// Writes the same duration field as SetNosTime, so the later call's duration replaces the
    /// earlier one.
    /// </summary>
    public void SetDoubleNosTime()
    {
        _doubleNosTime = _totalRaceTime;
        _nosDuration = _carEngine.CarNOS.GetTotalDuration();
    }

    /// <summary>
    /// Only while DRIFTING does this turn the car by the current turn type, clear the drift button,
    /// fire OnDriftStart for a human player and stamp the drift start. In any other state it only
    /// fires DriftExit for a human player and leaves the car unchanged.
    /// </summary>
    public void Turn()
    {
        if (_driftState == DRIFT_STATE.DRIFTING)
        {
            switch (_curTurnType)
            {
                case TURN_TYPE.R90:
                    _carEngine.TurnRight(CarEngine.TURN_ANGLE.TURN_90);
                    DriftBtnPressed = false;
                    break;
                case TURN_TYPE.L90:
                    _carEngine.TurnLeft(CarEngine.TURN_ANGLE.TURN_90);
                    DriftBtnPressed = false;
                    break;
                case TURN_TYPE.R180:
                    _carEngine.TurnRight(CarEngine.TURN_ANGLE.TURN_180);
                    DriftBtnPressed = false;
                    break;
            }

            if(!_isAI)
            {
                EB.Sequence.Component.Activate(gameObject, "OnDriftStart", typeof(SequenceEvent_GameEvent));
            }

            SetDriftStart(_curTurnType);
        }
        else
        {
            if (!_isAI)
            {
                EB.Sequence.Component.Activate(gameObject, "DriftExit", typeof(SequenceEvent_GameEvent));
            }
        }
    }

    private void SetDriftStart(TURN_TYPE theTurn)
    {
        // Uses Unity's Time.time rather than race time, so this timestamp keeps counting while the
        // race timer is stopped.
        _driftStartTime = Time.time;
        _lastTurnType = theTurn;
    }

    public int TotalHeistGates
    {
        set 
        { 
            // Replaces the list with zero-filled slots but leaves the count of passed gates
            // unchanged.
            _playerHeistGateTimeList = new List<float>();

            for(int i = 0; i < value; ++i)
            {
                _playerHeistGateTimeList.Add(0.0f);
            }
        }

        get { return _playerHeistGateTimeList.Count; }
    }

    public void IncrementTotalHeistGatesPassed()
    {
        // Stores the current race time in the next slot and then advances the count. Calls beyond
        // the size set through TotalHeistGates index past the end of the list.
        _playerHeistGateTimeList[_totalHeistGatesPassed] = _totalRaceTime;
        ++_totalHeistGatesPassed;
    }

    public bool BrakeVisible
    {
        get
        {
            return (_driftState != DRIFT_STATE.NONE);
        }
    }

    public bool GasPedalForDriftVisible
    {
        get
        {
            return (_driftState != DRIFT_STATE.NONE);
        }
    }

    public float GetDriftMissCornerPercentToBrake()
    {
        // 180-degree turns use their own brake threshold; both 90-degree turn types share the
        // default.
        if (TurnType == TURN_TYPE.R180)
        {
            return Tuning.Instance.DriftMissCornerPercentToBrake180;
        }
        else 
        {
            return Tuning.Instance.DriftMissCornerPercentToBrake;
        }
    }

    public float GetDriftMultiplier(DRIFT_TYPE driftType)
    {
        // Casts the drift type to its ordinal to index the table for the current turn type; NONE
        // reads the last index of the table.
        if (TurnType == TURN_TYPE.R180)
        {
            return Tuning.Instance.DRIFT_180_MULTIPLIER[(int)driftType];
        }
        else
        {
            return Tuning.Instance.DRIFT_90_MULTIPLIER[(int)driftType];
        }
    }

    /// <summary>
    /// These static helpers read tuning arrays by start-shift quality ordinal and use no instance
    /// state.
    /// </summary>
    public static float GetStartShiftTimeConstant(START_SHIFT_QUALITY startShiftQuality)
    {
      return Tuning.Instance.START_SHIFT_TIME_CONSTANTS[(int)startShiftQuality];
    }

    public static float GetTotalSkiddingTime(START_SHIFT_QUALITY startShiftQuality)
    {
        return Tuning.Instance.TOTAL_SKIDDING_TIME[(int)startShiftQuality];
    }

    public float DriftTotalTurnProgress
    {
        get
        {
            // Returns 0 when there is no engine, or when the start and target angles are equal,
            // which would otherwise divide by zero.
            if (_carEngine == null)
            {
                return 0;
            }
            else if (_carEngine.AngleToReach == _carEngine.StartingTurnAngle)
            {
                return 0;
            }

            // Gives the percentage of the turn covered: with a start of 0, a target of 90 and a
            // current angle of 45, it returns 50.
            return (100.0f * (_carEngine.CarAngle - _carEngine.StartingTurnAngle)) / (_carEngine.AngleToReach - _carEngine.StartingTurnAngle);
        }
    }

    public float DriftDeltaTurnProgress
    {
        get
        {
            if (_carEngine.AngleToReach == _carEngine.StartingTurnAngle)
            {
                return 0;
            }

            // The frame-to-frame angle change is expressed as an absolute percentage of the whole
            // turn span. Unlike the total progress property, this one does not check for a missing
            // engine.
            float progress = Mathf.Abs((100.0f * (_carEngine.CarAngle - _carEngine.PrevCarAngle)) / (_carEngine.AngleToReach - _carEngine.StartingTurnAngle));
            return progress;
        }
    }

    public float DriftDeltaTimeSinceCompletion
    {
        get
        {
            // Meaningful only if the caller moves the current value into
            // PreviousDriftTimeSinceCompletion before updating DriftTimeSinceCompletion.
            float deltaTime = _driftTimeSinceCompletion - _previousDriftTimeSinceCompletion;
            return deltaTime;
        }
    }

    /// <summary>
    /// Clears drift quality and both completion timers, but leaves DriftValue, the drift state and
    /// the speed samples untouched.
    /// </summary>
    public void ResetDriftValues()
    {
        _driftQuality = 0;
        _driftTimeSinceCompletion = 0;
        _previousDriftTimeSinceCompletion = 0;
    }
}
