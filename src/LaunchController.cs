using UnityEngine;

/// <summary>
/// Grades a car's launch from the countdown time left, then applies the matching skid, braking or
/// boost once the race starts. Used for both the player and AI cars on the same object.
/// </summary>
public class LaunchController : MonoBehaviour
{
    public UserSettings.DIFFICULTY Difficulty { get; set; }

    private CarEngine _carEngine;
    private CarController _carController;
    private PlayerController _playerController;
    private float _timeToStopSkidding  = 0f;
    private bool _skidding = false;
    private bool _countdownStarted = false;
    private bool _raceStarted = false;
    private bool _rpmOscillating = false;
    private bool _launched = false;

    void Start()
    {
        _carEngine = gameObject.GetComponent<CarEngine>();
        _carController = gameObject.GetComponent<CarController>();
        _playerController = gameObject.GetComponent<PlayerController>();
    }

    public bool Skidding
    {
        get { return _skidding; }
    }

    public bool CountdownStarted
    {
        get { return _countdownStarted; }
        set { _countdownStarted = value; }
    }
    
    /// <summary>
    /// Returns false and does nothing if already launched, not in neutral, or the countdown has not
    /// begun; a car can launch only once per race.
    /// </summary>
    public bool Launch(float countDownTime)
    {
        if (_launched)
        {
            return false;
        }

        if (_carEngine.Gear != 0)
        {
            return false;
        }

        if (!_countdownStarted)
        {
            return false;
        }

        // shift to 1st gear
        _carEngine.ShiftUp();
        // skidding flag is to force burning rubber so we can see exactly what kind of burn we get
        _carEngine.ForceToggleSkidding(true);
        _carEngine.ToggleAdditionalBrakingForce(false);

        // The thresholds are checked from largest to smallest, so each grade covers the band
        // between its constant and the previous one. More time left means an earlier launch;
        // anything at or below the PERFECT constant is graded LATE.
        if (countDownTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.EARLY))
        {
            _playerController.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.EARLY;
        }
        else if (countDownTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.GOOD))
        {
            _playerController.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.GOOD;
        }
        else if (countDownTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.GREAT))
        {
            _playerController.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.GREAT;
        }
        else if (countDownTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.PERFECT))
        {
            _playerController.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.PERFECT;

            // stop skidding immediately if it's a perfect start
            _carEngine.ForceToggleSkidding(false);
            // The wheelie animation plays only for an expert AI in drag or speed trap races
            // whose car's friendly name is in the '&'-separated tuning list and whose object name
            // contains "ff6" or "ff4".
            if (_playerController.IsAI)
            {
                if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.SPEED_TRAP)
                {
                    EB.Debug.Log("CHECKING IF I'M IN THE LIST");
                    char[] delimiter = new char[] { '&' };
                    string[] carNames = Tuning.Instance.CarsThatWheelie.Split(delimiter, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in carNames)
                    {
                        EB.Debug.Log("Checking Name: " + s);
                        if (_playerController.GetComponent<CarData>().FriendlyName.Equals(s))
                        {
                            if (_playerController.name.ToLower().Contains("ff6") || _playerController.name.ToLower().Contains("ff4"))
                            {
                                EB.Debug.Log("Found name: " + s);
                                AiDragDriver ad = _playerController.GetComponent<AiDragDriver>();
                                if (ad.Difficulty == UserSettings.DIFFICULTY.EXPERT)
                                {
                                    EB.Sequence.Component.Activate(null, "PlayWheelieAnimationAI", typeof(SequenceEvent_GameEvent));
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Late Start
            _playerController.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.LATE;
            // A late launch skips skidding and starts the engine straight away at the perfect
            // shift RPM.
            _carEngine.ForceToggleSkidding(false);
            _carEngine.StartRace(2f, _carEngine.PerfectShiftRPM);
        }

        // needs to be before start race to properly play the right sound
        EB.Sequence.Component.Activate(null, "OnPlayerCarLaunched", typeof(SequenceEvent_GameEvent));

        // Set before the started-moving event so a second call, such as from UpdateCountdown,
        // returns false.
        _launched = true;

        // this sequence needs to be activated after race start, so the RaceTimer counts the player's movements correctly
        if (!_playerController.IsAI)
        {
            // If the race has not started yet, StartRace sends this event instead once the car is
            // in gear, so it fires once either way.
            if (_raceStarted == true)
                EB.Sequence.Component.Activate(null, "PlayerCarStartedMoving", typeof(SequenceEvent_GameEvent));
        }

        return true;
    }

    /// <summary>
    /// Applies the effect of the grade stored by Launch. A car that never launched keeps whatever
    /// grade PlayerController already holds.
    /// </summary>
    public void StartRace()
    {
        _raceStarted = true;

        switch (_playerController.StartShiftQuality)
        {
            // Early, good and great starts all skid with extra braking until the race timer
            // reaches that grade's total skidding time; Update ends the skid.
            case PlayerController.START_SHIFT_QUALITY.EARLY:
                {
                    // Early Start
                    _timeToStopSkidding = PlayerController.GetTotalSkiddingTime(PlayerController.START_SHIFT_QUALITY.EARLY);
                    _skidding = true;
                    _carEngine.ForceToggleSkidding(true);
                    _carEngine.ToggleAdditionalBrakingForce(true);
                    break;
                }
            case PlayerController.START_SHIFT_QUALITY.GOOD:
                {
                    // Good Start
                    _timeToStopSkidding = PlayerController.GetTotalSkiddingTime(PlayerController.START_SHIFT_QUALITY.GOOD);
                    _skidding = true;
                    _carEngine.ForceToggleSkidding(true);
                    _carEngine.ToggleAdditionalBrakingForce(true);
                    break;
                }
            case PlayerController.START_SHIFT_QUALITY.GREAT:
                {
                    // Great Start
                    _timeToStopSkidding = PlayerController.GetTotalSkiddingTime(PlayerController.START_SHIFT_QUALITY.GREAT);
                    _skidding = true;
                    _carEngine.ForceToggleSkidding(true);
                    _carEngine.ToggleAdditionalBrakingForce(true);
                    break;
                }
            case PlayerController.START_SHIFT_QUALITY.PERFECT:
                {
                    _carEngine.ForceToggleSkidding(false);

                    // The perfect launch boost goes to the player and only to expert AI. The
                    // torque is indexed by the player car's class even for AI cars, then raised by
                    // the NOS percentage, e.g. 100 torque with 0.2 gives 120.
                    if (Difficulty == UserSettings.DIFFICULTY.EXPERT || !_playerController.IsAI)
                    {
                        var launchGear = RaceManager.Instance.PlayerCarRecipe.CarClass;
                        var boostAmount = Tuning.Instance.PerfectLaunchBoostTorque[(int)launchGear];
                        _carEngine.CarNOS.ApplyBoost(Tuning.Instance.PerfectLaunchBoostDuration, boostAmount + (boostAmount * _carEngine.CarNOS.PerfectLaunchBoostIncPercentage));
                    }
                    break;
                }
            case PlayerController.START_SHIFT_QUALITY.LATE:
                {
                    // Stop skidding if you have have skidding flag
                    _carEngine.ForceToggleSkidding(false);

                    // Late start is handled by code in PlayerController, since PlayerController can be temporarily disabled
                    break;
                }
        }

        // Covers the case where Launch ran before the race started and so could not send this
        // event; a car still in neutral does not send it.
        if (!_playerController.IsAI && _carEngine.Gear > 0)
        {
            EB.Sequence.Component.Activate(null, "PlayerCarStartedMoving", typeof(SequenceEvent_GameEvent));
        }
    }

    // Must be called from FrontEndCountdown
    public void UpdateCountdown(float remainingTime)
    {
        // Only AI cars launch themselves here; the player launches through input.
        if (!_playerController.IsAI)
            return;

        switch (Difficulty)
        {
            // makes sure that AI is still in gear if player's starts early
            case UserSettings.DIFFICULTY.NOVICE:
            case UserSettings.DIFFICULTY.EASY:
            {
                if (remainingTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.EARLY))
                {
                    Launch(remainingTime);
                }
                break;
            }
            // makes sure that AI is still in gear if player's starts good and early
            case UserSettings.DIFFICULTY.MEDIUM:
            {
                // Medium AI launches in the good band: at or above the GOOD constant and below the
                // EARLY constant.
                if (remainingTime >= PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.GOOD) && remainingTime < PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.EARLY))
                {
                    Launch(remainingTime);
                }
                break;
            }
            // makes sure that AI is still in gear if player's starts great, good, and early
            case UserSettings.DIFFICULTY.HARD:
            case UserSettings.DIFFICULTY.EXPERT:
            {
                // Hard and expert AI launch between the PERFECT and GREAT constants, which Launch
                // grades PERFECT; only expert AI also gets the perfect launch boost.
                if (remainingTime >= PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.PERFECT) && remainingTime < PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.GREAT))
                {
                    Launch(remainingTime);
                }
                break;
            }
        }
    }

    void Update()
    {
        // makes the car's engine rev slightly to simulate a car in gear waiting at the starting line
        if (!_carEngine.EngineOn)
        {
            // do nothing if engine isn't on
            return;
        }

        // AI may stay in neutral
        if (!_raceStarted && _countdownStarted)
        {
            // default obscene rev
            if (_carEngine.Gear > 0f)
            {
                // In gear before the start, the engine revs between the car's own minimum and
                // maximum rev RPM.
                _carEngine.RevEngine(_carEngine.CarTorque._revRPMIncAmount, _carEngine.CarTorque._minRevRPM, _carEngine.CarTorque._maxRevRPM);
            }
            // if in neutral
            else
            {
                // for a more realistic oscillation on rpm
                if (_carEngine.RPM > _carEngine.CarTorque.PerfectShiftRPM(0))
                {
                    // Once RPM first passes the neutral perfect shift RPM, the step drops from 200
                    // to 20 so the needle hovers within 40 RPM below it instead of sweeping up.
                    _rpmOscillating = true;
                }

                if (_rpmOscillating)
                {
                    _carEngine.RevEngine(20f, _carEngine.CarTorque.PerfectShiftRPM(0) - 40f, _carEngine.CarTorque.PerfectShiftRPM(0));
                }
                else
                {
                    _carEngine.RevEngine(200f, _carEngine.CarTorque.PerfectShiftRPM(0) - 40f, _carEngine.CarTorque.PerfectShiftRPM(0));
                }
            }
        }

        // Skidding flag is to force burning rubber so we can see exactly what kind of burn we get and how long will it take
        if (_raceStarted && Skidding)
        {
            // same as above
            _carEngine.RevEngine(_carEngine.CarTorque._revRPMIncAmount, _carEngine.CarTorque._minRevRPM, _carEngine.CarTorque._maxRevRPM);
            // Total race time is compared with the skid time, so the skid length is counted from
            // the race start, not from the launch.
            if (_playerController.TotalRaceTime >= _timeToStopSkidding)
            {
                _skidding = false;
                _carEngine.ForceToggleSkidding(false);
            }
            else
            {
                // your throttle autocorrection is based on total skidding time and should increase along with it
                float skidDecPerc = 1f - (_playerController.TotalRaceTime / _timeToStopSkidding);
                // The extra braking falls linearly as the skid runs out. With a skid time of 2 s
                // at 0.5 s, skidDecPerc is 0.75, and a 0.2 decrease percentage gives a multiplier
                // of 0.6.
                _carEngine.AdditionalBrakingForceMultiplier = skidDecPerc - (skidDecPerc * _carEngine.CarBrake.LaunchBrakingForceDecPercentage);
            }
        }

        // revs the engine if the AI is waiting in neutral at the starting line. Sounds more realistic
        if (_raceStarted && _carEngine.Gear == 0)
        {
            // An AI still in neutral after the start keeps hovering just under the neutral perfect
            // shift RPM.
            _carEngine.RevEngine(20f, _carEngine.CarTorque.PerfectShiftRPM(0) - 40f, _carEngine.CarTorque.PerfectShiftRPM(0));
        }
    }
}
