/*
 * Moves a car along the ground plane in simulated time. CarController calls UpdateEngine on each
 * physics step, and that step turns the current RPM, gear and flags into a drive force, a new
 * speed, a new position and a body pose. The input methods (StartRace, Brake, ApplyEBrake,
 * ShiftUp, TurnRight and the rest) only set flags, timers or target angles that the next step
 * reads. _shiftTimer gates every step's drive force, and _turning switches movement between a
 * straight line along the heading and an arc around StartingDriftPosition.
 */
using System;
using UnityEngine;

// Joins a car's parts and moves the car along its heading in simulated time: engine RPM from the wheels (or the
// clutch at launch, or free revving), torque from the torque curve through the gear and differential ratios,
// traction from the weight on the driven wheels, shifting with the flywheel delay, the rev limiter, brakes, NOS
// (through CarNOS) and drift turns around a pivot.
public class CarEngine : MonoBehaviour
{
    public enum TURN_ANGLE
    {
        TURN_90,
        TURN_180
    }

    public enum TRAVEL_DIRECTION
    {
        FORWARD,
        RIGHT,
        BACKWARD,
        LEFT
    }

    private const float GRAVITY = 9.81f;
    /// <summary>
    /// 60 / 2π: converts a wheel's angular speed in radians per second into revolutions per minute.
    /// </summary>
    private const float RAD_PER_SEC_TO_RPM = 9.549297f;
    /// <summary>
    /// 180 / π, used both ways: times it for degrees, divided by it for radians.
    /// </summary>
    private const float RAD_TO_DEG = 57.29578f;

    // RPM per second that an engine without load falls back toward idle or the wheels' speed.
    public float _rpmDropRate = 4000f;
    public Transform[] _frontWheels = new Transform[0];

    private CarSuspension _carSuspension;
    private bool _engineOn;
    private bool _raceStarted;
    private bool _throttle;
    private bool _braking;
    private bool _cornerBraking;
    private bool _eBraking;
    private float _eBrakeMultiplier;
    private bool _forceSkidding;
    private bool _additionalBraking;
    private bool _allowRevLimiter = true;
    private bool _revved;
    private bool _tiresSkidding;
    private float _slipRatio;
    private float _rpm;
    private float _speed;
    private float _acceleration;
    private float _torque;
    /// <summary>
    /// _clutchTime is the full slip duration from StartRace; _clutchTimer counts down from it, and
    /// their quotient gives the launch blend.
    /// </summary>
    private float _clutchTime;
    private float _clutchTimer;
    private float _launchRPM;
    /// <summary>
    /// Seconds the clutch stays out after a shift. It keeps counting below zero, and the car drives
    /// again once it is at or below zero.
    /// </summary>
    private float _shiftTimer;
    private float _carAngle;
    private float _prevCarAngle;
    private float _startingTurnAngle;
    private float _angleToReach;
    private float _wheelTurnAngle;
    private float _yaw;
    /// <summary>
    /// Scales how fast a turn sweeps its angle per metre travelled; it is reset to 1 when a turn
    /// ends.
    /// </summary>
    private float _catchupMultiplier = 1f;
    private bool _turning;
    private bool _hasTurnExit;
    private Vector3 _turnExitPosition;

    public CarTorque CarTorque { get; private set; }
    public CarGear CarGear { get; private set; }
    public CarNOS CarNOS { get; private set; }
    public CarWeight CarWeight { get; private set; }
    public CarWheels CarWheels { get; private set; }
    public CarDifferential CarDifferential { get; private set; }
    public CarBrake CarBrake { get; private set; }

    public bool AutoShift { get; set; }
    public float AdditionalBrakingForceMultiplier { private get; set; }
    public bool IsDrifting { get; set; }
    public float TurnRadius { get; set; }
    public Vector3 StartingDriftPosition { get; set; }
    public float WheelTurnAngle { set { _wheelTurnAngle = value; } }
    /// <summary>
    /// Setting this arms a one-time snap onto the exit lane at the end of the next turn.
    /// </summary>
    public Vector3 TurnExitPosition { set { _turnExitPosition = value; _hasTurnExit = true; } }

    public bool EngineOn => _engineOn;
    internal bool RaceStarted => _raceStarted;
    public float RPM => _rpm;
    public float Speed => _speed;
    public float Acceleration => _acceleration;
    public float Torque => _torque;
    public bool TiresSkidding => _tiresSkidding;
    public int Gear => CarGear.Gear;
    public float PerfectShiftRPM => CarTorque.PerfectShiftRPM(Gear);
    public float CarAngle => _carAngle;
    public float PrevCarAngle => _prevCarAngle;
    public float StartingTurnAngle => _startingTurnAngle;
    public float AngleToReach => _angleToReach;
    public float YawExaggerationAmount => _yaw;
    /// <summary>
    /// Rounds the angle to the nearest quarter turn, and the double modulo maps negative angles
    /// into 0..3. For -90, Round gives -1, -1 % 4 is -1, plus 4 is 3, so LEFT; 270 also gives 3.
    /// MathF.Round rounds halves to even, so 45 degrees counts as FORWARD and 135 as BACKWARD.
    /// </summary>
    public TRAVEL_DIRECTION CurrentDirection => (TRAVEL_DIRECTION)(((int)MathF.Round(_carAngle / 90f) % 4 + 4) % 4);

    void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        CarTorque = GetComponentInChildren<CarTorque>();
        CarGear = GetComponentInChildren<CarGear>();
        CarNOS = GetComponentInChildren<CarNOS>();
        CarWeight = GetComponentInChildren<CarWeight>();
        CarWheels = GetComponentInChildren<CarWheels>();
        CarDifferential = GetComponentInChildren<CarDifferential>();
        CarBrake = GetComponentInChildren<CarBrake>();
        _carSuspension = GetComponentInChildren<CarSuspension>();
        _carSuspension.Initialize();
        CarGear.PutInNeutral();
        _raceStarted = _throttle = _braking = _cornerBraking = _eBraking = _forceSkidding = _additionalBraking = _turning = false;
        _speed = _acceleration = _torque = _slipRatio = _clutchTimer = _shiftTimer = _carAngle = 0f;
        // _engineOn is not reset here, so an engine that was on keeps idling at MinRPM after a
        // reset.
        _rpm = _engineOn ? CarTorque.MinRPM : 0f;
        InitializeAngles();
    }

    public void ToggleEngineOn(bool on)
    {
        _engineOn = on;
        // Turning on keeps a higher RPM (one set by RevEngine, say) and otherwise lifts it to
        // idle.
        _rpm = on ? Mathf.Max(_rpm, CarTorque.MinRPM) : 0f;
    }

    // The clutch slips for clutchSlipTime seconds, holding the engine near launchRPM while the wheels catch up.
    public void StartRace(float clutchSlipTime, float launchRPM)
    {
        _raceStarted = _throttle = true;
        _braking = false;
        _rpm = _launchRPM = launchRPM;
        _clutchTime = _clutchTimer = clutchSlipTime;
    }

    public void StartRace(float clutchSlipTime)
    {
        // Launches from whatever RPM the engine holds now, such as the one RevEngine has kept it
        // at.
        StartRace(clutchSlipTime, _rpm);
    }

    public void UpdateEngine(float deltaTime)
    {
        if (!_engineOn)
        {
            return;
        }

        _prevCarAngle = _carAngle;
        float ratio = CarGear.GetGearRatio() * CarDifferential.DifferentialRatio;
        float radius = CarWheels.DifferentialWheelRadius;
        // Engine RPM the wheels would force at the current speed. For 20 m/s, radius 0.33 m, gear
        // 2 and differential 3.5: 20 / 0.33 = 60.6 rad/s, times 7 is 424, times 9.55 is about 4050
        // RPM.
        float wheelRPM = _speed / radius * ratio * RAD_PER_SEC_TO_RPM;
        // The slip ratio comes from the previous step, so spinning wheels raise the engine speed;
        // with 0.1 the 4050 becomes about 4450.
        float slipRPM = wheelRPM * (1f + _slipRatio);
        // Read before the timer is decremented, so the step on which the shift delay runs out
        // still gives no drive force.
        bool driving = _raceStarted && Gear > 0 && _shiftTimer <= 0f;
        _shiftTimer -= deltaTime;

        if (!driving || _forceSkidding)
        {
            // No load: the engine stays where RevEngine put it, else falls back toward idle or the wheels.
            if (!_revved)
            {
                // Falls by _rpmDropRate per second but never below idle or, in gear, below the
                // wheels' RPM. At 5000 RPM, 4000 per second and a 0.02 s step it becomes 4920.
                _rpm = Mathf.Max(Mathf.Max(CarTorque.MinRPM, Gear > 0 ? wheelRPM : 0f), _rpm - _rpmDropRate * deltaTime);
            }
        }
        else if (_clutchTimer > 0f)
        {
            _clutchTimer -= deltaTime;
            // The blend runs from 0 to 1 as the timer runs down: with a 0.5 s slip and 0.25 s
            // left, the RPM sits halfway between launchRPM and the wheels' RPM, but never below
            // the slip RPM.
            _rpm = Mathf.Max(slipRPM, Mathf.Lerp(_launchRPM, wheelRPM, 1f - _clutchTimer / _clutchTime));
        }
        else
        {
            _rpm = Mathf.Max(slipRPM, CarTorque.MinRPM);
        }
        // Cleared on every step, so RevEngine must be called on every frame to keep the engine
        // where it put it.
        _revved = false;

        // The rev limiter cuts the fuel at MaxRPM; engine braking still pulls.
        _torque = _throttle && !_cornerBraking && !(_allowRevLimiter && _rpm >= CarTorque.MaxRPM) ? CarTorque.GetTorqueInNm(_rpm) : 0f;
        float force = 0f;
        _tiresSkidding = _forceSkidding;
        if (driving)
        {
            // Net engine torque times the overall ratio and efficiency, over the wheel radius, is
            // the push at the tire contact.
            force = (_torque - CarTorque.GetEngineBrakingInNm(_rpm)) * ratio * CarGear.TransmissionEfficiency / radius;
            float front = 0f;
            float rear = 0f;
            // Uses the previous step's acceleration in g to move weight between the axles.
            CarWeight.GetPitchWeightInKg(_acceleration / GRAVITY, ref front, ref rear, true);
            CarWheels.CAR_DIFFERENTIAL differential = CarWheels.Differential;
            // Rear-wheel drive loads only the rear, FWD only the front, and anything else counts
            // both axles.
            float load = differential == CarWheels.CAR_DIFFERENTIAL.BWD ? rear : differential == CarWheels.CAR_DIFFERENTIAL.FWD ? front : front + rear;
            float grip = CarWheels.FrictionCoefficient * load * GRAVITY;
            // Past the grip of the driven wheels they spin; the slip curve gives how much faster the wheels turn.
            _tiresSkidding |= Mathf.Abs(force) > grip;
            force = Mathf.Clamp(force, -grip, grip);
            // The slip ratio found here feeds the next step's slip RPM.
            _slipRatio = CarWheels.GetSlipRatio(Mathf.Abs(force));
        }

        // The resistances add together. The e-brake is scaled by the multiplier given to
        // ApplyEBrake, and the extra braking by AdditionalBrakingForceMultiplier times the field
        // _launchBrakingForce.
        float resistance = (_braking || _cornerBraking ? CarBrake.BrakingForce : 0f)
            + (_eBraking ? _eBrakeMultiplier * CarBrake.EBrakeForce : 0f)
            + (_additionalBraking ? AdditionalBrakingForceMultiplier * CarBrake._launchBrakingForce : 0f);
        // Newton's second law integrated over the step, with speed floored at zero so no force
        // drives the car backwards. For 6000 N net on 1500 kg over 0.02 s the speed rises by 0.08
        // m/s.
        float speed = Mathf.Max(0f, _speed + (force - resistance) / CarWeight.TotalWeightInKg * deltaTime);
        // Taken after the floor, so a car braking to a stop reports only the speed it actually
        // lost.
        _acceleration = (speed - _speed) / deltaTime;
        _speed = speed;

        float distance = _speed * deltaTime;
        if (_turning)
        {
            Turn(distance);
        }
        else
        {
            // An angle of 0 heads along +z, and 90 along +x.
            transform.localPosition += Heading(_carAngle) * distance;
        }
        UpdateBody();

        if (AutoShift && driving && _shiftTimer <= 0f)
        {
            int gear = Gear;
            // The perfect-shift test uses the RPM and gear from before the automatic shift, just
            // as ShiftUp does.
            bool perfect = CarTorque.IsPerfectShift(_rpm, gear);
            CarGear.UpdateGearAutoShift(_rpm, PerfectShiftRPM, _acceleration, _eBraking);
            BeginShift(gear, perfect);
        }
    }

    // Revs the free engine at rpmIncrease RPM per second; past maxRPM it drops back to minRPM, so holding it oscillates.
    public void RevEngine(float rpmIncrease, float minRPM, float maxRPM)
    {
        // Uses the frame time, not the physics step that UpdateEngine receives.
        _rpm = _rpm > maxRPM ? minRPM : _rpm + rpmIncrease * Time.deltaTime;
        _revved = true;
    }

    public void AllowRevLimiter(bool allow)
    {
        _allowRevLimiter = allow;
    }

    // A shift inside the perfect window is instant; any other shift leaves the clutch out for the flywheel delay.
    public void ShiftUp()
    {
        int gear = Gear;
        bool perfect = CarTorque.IsPerfectShift(_rpm, gear);
        CarGear.ShiftUp();
        // Leaving neutral restarts the clutch slip from the current RPM, using the duration last
        // given to StartRace.
        if (gear == 0)
        {
            _launchRPM = _rpm;
            _clutchTimer = _clutchTime;
        }
        BeginShift(gear, perfect);
    }

    public int ShiftDown()
    {
        int gear = Gear;
        // Passes 1 once the race has started and 0 before it.
        CarGear.ShiftDown(_raceStarted ? 1 : 0);
        BeginShift(gear, false);
        return Gear;
    }

    private void BeginShift(int fromGear, bool perfect)
    {
        if (Gear != fromGear)
        {
            // Only a gear that actually changed starts the delay; a shift refused at the top or
            // bottom gear leaves the timer alone.
            _shiftTimer = perfect ? 0f : CarGear.FlywheelShiftDelay;
        }
    }

    public void ApplyNOS()
    {
        CarNOS.ApplyNOS();
    }

    public void ApplyDoubleNOS()
    {
        CarNOS.ApplyDoubleNOS();
    }

    public void CancelNOS()
    {
        CarNOS.CancelNOS();
    }

    // Lifts the throttle and brakes the car to a stop. The car never reverses here, so disableReverse changes nothing.
    public void Brake(bool disableReverse)
    {
        // Only StartRace sets the throttle again, so the car stays off the throttle until then.
        _throttle = false;
        _braking = true;
    }

    // A car that missed a drift corner's entry brakes with the throttle off while on (DriftCarController).
    public void BrakeInCorner(bool on)
    {
        _cornerBraking = on;
    }

    // The fastest the tires hold the car in its turn without drifting.
    public float CornerGripSpeed => Mathf.Sqrt(CarWheels.FrictionCoefficient * GRAVITY * Mathf.Abs(TurnRadius));

    public void ApplyEBrake(bool on, float multiplier)
    {
        _eBraking = on;
        _eBrakeMultiplier = multiplier;
    }

    public void ForceToggleSkidding(bool skidding)
    {
        _forceSkidding = skidding;
    }

    public void ToggleAdditionalBrakingForce(bool on)
    {
        _additionalBraking = on;
    }

    public void SetupEngineUpgrades(CarDB.Recipe recipe, bool loadPrestige)
    {
        CarEngineUpgrade upgrade = GetComponent<CarEngineUpgrade>();
        // A prestige recipe loads its own upgrade and skips the recipe's engine upgrade list.
        if (loadPrestige && !string.IsNullOrEmpty(recipe.PrestigeCar))
        {
            upgrade.LoadPrestigeUpgrade(recipe);
            return;
        }
        upgrade.UpgradeCar(CarEngineUpgrade.GetEngineUpgradeStringFromUpgradeList(recipe._engineUpgradeList), this, GetComponent<RevEngineModel>());
    }

    public float GetForwardMagnitude(Vector3 position)
    {
        Vector3 heading = Heading(_carAngle);
        // Dot product with the heading in the ground plane; height is ignored.
        return position.x * heading.x + position.z * heading.z;
    }

    public void DebugRelocateCar(Vector3 position)
    {
        transform.localPosition = position;
        _turning = false;
    }

    public void DebugResetCarPosition()
    {
        // Initialize zeroes the angle, so the reset car faces +z at the origin.
        Initialize();
        DebugRelocateCar(Vector3.zero);
        transform.localRotation = Quaternion.identity;
    }

    public void InitializeAngles()
    {
        _startingTurnAngle = _angleToReach = _prevCarAngle = _carAngle;
    }

    public void TurnRight(TURN_ANGLE angle)
    {
        BeginTurn(angle == TURN_ANGLE.TURN_90 ? 90f : 180f);
    }

    public void TurnLeft(TURN_ANGLE angle)
    {
        BeginTurn(angle == TURN_ANGLE.TURN_90 ? -90f : -180f);
    }

    public void SetupCatchupTranslationMultiplier(float multiplier)
    {
        _catchupMultiplier = multiplier;
    }

    public void TurnFrontWheels(float angle)
    {
        foreach (Transform wheel in _frontWheels)
        {
            wheel.localRotation = Quaternion.Euler(0f, angle, 0f);
        }
    }

    public void ApplyPitchForceClicked()
    {
        _carSuspension.ApplyForce(CarSuspension.FLIGHT_DYNAMIC_FORCE.PITCH, _carSuspension.SpringEquilibriumValue + CarWeight.GetCarPitchAngle(1f));
    }

    public void ApplyRollForceClicked()
    {
        _carSuspension.ApplyForce(CarSuspension.FLIGHT_DYNAMIC_FORCE.ROLL, _carSuspension.SpringEquilibriumValue + CarWeight.GetCarRollAngle(1f));
    }

    private void BeginTurn(float degrees)
    {
        _startingTurnAngle = _carAngle;
        // Relative to the current angle, so a left turn of 90 from 90 targets 0.
        _angleToReach = _carAngle + degrees;
        _turning = true;
        // The front wheels steer toward the turn's side by the set wheel angle and are
        // straightened at the turn's end.
        TurnFrontWheels(MathF.Sign(degrees) * _wheelTurnAngle);
    }

    // The car follows a circle of TurnRadius around StartingDriftPosition until it faces AngleToReach, then lines
    // up with the exit lane.
    private void Turn(float distance)
    {
        float sign = MathF.Sign(_angleToReach - _startingTurnAngle);
        // Arc length over radius gives radians swept. 0.5 m on a 10 m radius is 0.05 rad, about
        // 2.9 degrees.
        _carAngle += sign * distance * _catchupMultiplier / TurnRadius * RAD_TO_DEG;
        bool done = (_angleToReach - _carAngle) * sign <= 0f;
        if (done)
        {
            // Clamps any overshoot, so the car ends exactly on the target angle.
            _carAngle = _angleToReach;
        }
        // Keeps the car on the circle centred at StartingDriftPosition, offset sideways from the
        // heading by the radius on the turn's side.
        transform.localPosition = StartingDriftPosition - Heading(_carAngle + 90f) * (sign * TurnRadius);
        if (!done)
        {
            return;
        }

        _turning = false;
        IsDrifting = false;
        _catchupMultiplier = 1f;
        TurnFrontWheels(0f);
        if (_hasTurnExit)
        {
            // Snaps only the sideways coordinate onto the exit lane: x when the car now runs along
            // z, otherwise z.
            Vector3 position = transform.position;
            if (CurrentDirection == TRAVEL_DIRECTION.FORWARD || CurrentDirection == TRAVEL_DIRECTION.BACKWARD)
            {
                position.x = _turnExitPosition.x;
            }
            else
            {
                position.z = _turnExitPosition.z;
            }
            transform.position = position;
            _hasTurnExit = false;
        }
    }

    // Body pitch from the weight moved by acceleration, roll from the lateral load in a turn, plus the suspension.
    private void UpdateBody()
    {
        _carSuspension.UpdateSuspension();
        float sign = _turning ? MathF.Sign(_angleToReach - _startingTurnAngle) : 0f;
        _yaw = sign * _wheelTurnAngle;
        // v² / r over μg is the share of the tires' grip the turn uses, clamped to 0..1, and it
        // sets the roll. At 10 m/s on 20 m with μ 1 that is 5 / 9.81, about 0.51.
        float lateral = _turning ? Mathf.Clamp01(_speed * _speed / TurnRadius / (CarWheels.FrictionCoefficient * GRAVITY)) : 0f;
        // Suspension values count only as offsets from the spring's equilibrium.
        float pitch = CarWeight.GetCarPitchAngle(_acceleration / GRAVITY) + _carSuspension.CurrentPitchValue - _carSuspension.SpringEquilibriumValue;
        float roll = -sign * CarWeight.GetCarRollAngle(lateral) + _carSuspension.CurrentRollValue - _carSuspension.SpringEquilibriumValue;
        transform.localRotation = Quaternion.Euler(pitch, _carAngle + _yaw, roll);
    }

    private static Vector3 Heading(float degrees)
    {
        // Degrees to radians; sin gives x and cos gives z, so headings turn clockwise when seen
        // from above.
        float radians = degrees / RAD_TO_DEG;
        return new Vector3(MathF.Sin(radians), 0f, MathF.Cos(radians));
    }
}
