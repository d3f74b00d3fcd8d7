/*
 * Tracks the car's current gear index and its gear ratio table, and moves between gears within
 * that table. Gear 0 is what PutInNeutral selects, and GetTotalGears counts only the ratios above
 * it. UpdateGearAutoShift compares the engine RPM with a perfect-shift RPM supplied by the caller
 * and then calls ShiftUp or ShiftDown. The efficiency upgrade takes effect once, while the
 * flywheel upgrade replaces a decrease that FlywheelShiftDelay subtracts from the base delay.
 */
using UnityEngine;

public class CarGear : MonoBehaviour
{
    public float _transmissionEfficiency = 0.7f;
    public float _flywheelShiftDelay = 0.5f;
    public float[] _gearRatio = new float[7];
    private int _gear;

    private float _flywheelShiftDelayDecrease;

    private bool _transmissionUpgradeApplied = false;

    public void CopyFrom(CarGear fromData)
    {
        _transmissionEfficiency = fromData._transmissionEfficiency;
        _flywheelShiftDelay = fromData._flywheelShiftDelay;
        // Arrays are reference types, so both components share one ratio array after this
        // assignment.
        _gearRatio = fromData._gearRatio;
    }

    // Getter
    public int Gear
    {
        get { return _gear; }
    }


    public float TransmissionEfficiency
    {
        get
        {
            return _transmissionEfficiency;
        }
    }

    public float FlywheelShiftDelay
    {
        get
        {
            // The result is not clamped. For example, 0.5 minus a 0.2 decrease gives 0.3.
            return _flywheelShiftDelay - _flywheelShiftDelayDecrease;
        }
    }

    public int GetTotalGears()
    {
        // Index 0 is not counted. With the default seven entries this returns 6, which is the
        // highest gear ShiftUp allows.
        return _gearRatio.Length - 1;
    }

    public void UpdateGearAutoShift(float rpm, float perfectShiftRPM, float acceleration, bool eBraking)
    {
        // Only shift gears if RPM reaches perfect shift time setting.  Otherwise return.
        if (acceleration <= 0 && eBraking)
        {
            // With no throttle and braking on, the gearbox drops a gear only once RPM is more than
            // 100 below the target. For a 6000 target, 5899 shifts down and 5900 does not.
            if (rpm < perfectShiftRPM - 100)
            {
                // Shift down to 2 if perfect shift time not reached when braking
                ShiftDown(2);
            }
        }
        else
        {
            if (rpm >= perfectShiftRPM)
            {
                // Shift up
                ShiftUp();
            }
        }
    }

    public void UpgradeTransmissionEfficiency(float efficiencyMultiplier)
    {
        if (!_transmissionUpgradeApplied)
        {
            _transmissionUpgradeApplied = true;
            // The multiplier is floored at 1, so this can only raise efficiency. For example, 0.7
            // × 1.2 gives 0.84, and any later call is ignored because of the flag.
            efficiencyMultiplier = Mathf.Max(1.0f, efficiencyMultiplier);
            _transmissionEfficiency = _transmissionEfficiency * efficiencyMultiplier;
        }
    }

    public int ShiftUp()
    {
        // Only allow Gear numbers up to the top gear.
        _gear = Mathf.Clamp(_gear + 1, 0, GetTotalGears());
        return _gear;
    }

    public int ShiftDown(int minShift = 1)
    {
        // Only allow Gear numbers down to minShift.
        _gear = Mathf.Clamp(_gear - 1, minShift, GetTotalGears());
        return _gear;
    }

    public void PutInNeutral()
    {
        _gear = 0;
    }

    public float GetGearRatio(int gear)
    {
        if (gear < 0 || gear >= _gearRatio.Length)
        {
            // This only logs, and the next line still indexes the array, so an out-of-range gear
            // throws after the message.
            EB.Debug.LogError("The vehicle does not have gear " + gear);
        }
        return _gearRatio[gear];
    }

    public float GetGearRatio()
    {
        if (_gear < 0 || _gear >= _gearRatio.Length)
        {
            EB.Debug.LogError("The vehicle does not have gear " + _gear);
        }
        return _gearRatio[_gear];
    }

    public void UpgradeFlywheelShiftDelay(float flywheelShiftDelayDecrease)
    {
        // This replaces any earlier decrease instead of adding to it.
        _flywheelShiftDelayDecrease = flywheelShiftDelayDecrease;
    }
}
