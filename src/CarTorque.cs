/*
 * Turns an RPM-indexed torque curve into torque, horsepower and engine-braking values and judges
 * whether a shift lands in the perfect-shift window. Torque upgrades are kept per source in a
 * dictionary. UpgradeTorque replaces one source's value and re-sums all of them into a cached
 * total that the torque getters add to the curve. Initialize, run from Awake, must add every enum
 * key before UpgradeTorque sums them. CalculatePerfectShiftRPM builds the per-gear shift table
 * from a CarGear's ratios and the current torque, and IsPerfectShift and GetQuarterMile then read
 * that table.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handles all torque related conversion and calculations.
/// </summary>
public class CarTorque : MonoBehaviour
{
    public enum TORQUE_UPGRADE_TYPE
    {
        ENGINE,
        INTAKE,
        EXHAUST,
        NOS,
        BOOST,
    }
    public enum ASPIRATION_TYPE
    {
        NORMAL,
        TURBO_CHARGED,
        SUPER_CHARGED,
    }
    public AnimationCurve _torqueCurve;
    public AnimationCurve _engineBrakingCurve;
    public float _minRPM;
    public float _redZone;
    public float _maxRPM;
    public float _maxDisplayedRPM;
    public float _minRevRPM;    // Lowest possible rev RPM
    public float _maxRevRPM;    // Highest possible rev RPM
    public float _revRPMIncAmount;  // Acceleration rate of the rev RPM, in RPM per second.
    /// <summary>
    /// Indexed by gear. Entry 0 is checked against the start window in IsPerfectShift.
    /// </summary>
    public float[] _perfectShiftRPM;
    public CarTorque.ASPIRATION_TYPE _aspirationType;
    /// <summary>
    /// This is the cached sum of every dictionary entry, rebuilt by UpgradeTorque.
    /// </summary>
    private float _torqueUpgradeIncrease;
    private float _redZoneIncrease;

    private float _shiftWindowPercentageIncrease;

    private float _startShiftWindowPercentageIncrease;

    // Perfect shift value will must within the shift window to get a PERFECT GEAR TRANSITIONS! LAUNCH!
    private float _shiftWindowPercentage = 0.05f;
    private float _startShiftWindowPercentage = 0.05f;
    /// <summary>
    /// CarNOS switches this off during bursts in top gear, which makes both braking getters return
    /// 0.
    /// </summary>
    private bool _engineBrakingForceOn = true;
    Dictionary<TORQUE_UPGRADE_TYPE, float> _torqueUpgradeIncreaseList = new Dictionary<TORQUE_UPGRADE_TYPE, float>();

    #region UnityFunction
    private void Awake()
    {
        Initialize();
    }
    #endregion

    public void Initialize()
    {
        // initialize Upgrade torque of all type
        int count = System.Enum.GetValues(typeof(TORQUE_UPGRADE_TYPE)).Length;
        // The enum values run from 0 to 4 without gaps, so the cast covers every type. Calling
        // this again resets all upgrades, including NOS and boost, to 0 in the dictionary.
        for (int i = 0; i < count; i++)
        {
            float totalTorqueIncrease = 0.0f;
            if (_torqueUpgradeIncreaseList.TryGetValue((TORQUE_UPGRADE_TYPE)i, out totalTorqueIncrease))
            {
                _torqueUpgradeIncreaseList[(TORQUE_UPGRADE_TYPE)i] = 0.0f;
            }
            else
            {
                _torqueUpgradeIncreaseList.Add((TORQUE_UPGRADE_TYPE)i, 0.0f);
            }
        }
    }

    public void CopyFrom(CarTorque fromData)
    {
        _torqueCurve = fromData._torqueCurve;
        _engineBrakingCurve = fromData._engineBrakingCurve;
        _minRPM = fromData._minRPM;
        _redZone = fromData._redZone;
        _maxRPM = fromData._maxRPM;
        _maxDisplayedRPM = fromData._maxDisplayedRPM;
        _minRevRPM = fromData._minRevRPM;
        _maxRevRPM = fromData._maxRevRPM;
        _revRPMIncAmount = fromData._revRPMIncAmount;
        _perfectShiftRPM = fromData._perfectShiftRPM;
        _aspirationType = fromData._aspirationType;
    }

    public float GetTorqueInNm(float rpm)
    {
        // Upgrades are added before converting from lb-ft at 1.356. For example, 300 from the
        // curve plus 50 gives 350 lb-ft, about 474.6 N·m.
        return (_torqueUpgradeIncrease + _torqueCurve.Evaluate(rpm)) * 1.356f;
    }

    public float GetTorqueInLbFt(float rpm)
    {
        return _torqueUpgradeIncrease + _torqueCurve.Evaluate(rpm);
    }

    public float GetStockTorqueInLbFt(float rpm)
    {
        return _torqueCurve.Evaluate(rpm);
    }

    public float GetTorqueUpgradeIncrease()
    {
        return _torqueUpgradeIncrease;
    }

    public float GetHP(float rpm)
    {
        // This uses the stock curve only, with upgrades excluded. At 5252 RPM horsepower equals
        // torque, so 300 lb-ft gives 300 hp.
        return _torqueCurve.Evaluate(rpm) * rpm / 5252;
    }

    public float GetHPInKw(float rpm)
    {
        // The 0.735 factor turns metric horsepower into kilowatts.
        return _torqueCurve.Evaluate(rpm) * rpm / 5252 * 0.735f;
    }

    public float GetHPForTorque(float rpm, float torque)
    {
        return torque * rpm / 5252;
    }

    public float GetHPForTorqueInKw(float rpm, float torque)
    {
        return torque * rpm / 5252 * 0.735f;
    }

    public float GetEngineBrakingForceInLbFt(float rpm)
    {
        return _engineBrakingForceOn ? _engineBrakingCurve.Evaluate(rpm) : 0;
    }

    public float GetEngineBrakingInNm(float rpm)
    {
        return _engineBrakingForceOn ? _engineBrakingCurve.Evaluate(rpm) * 1.356f : 0;
    }

    public float MinRevRPM
    {
        get
        {
            return _minRevRPM;
        }
    }

    public float MaxRevRPM
    {
        get
        {
            return _maxRevRPM;
        }
    }

    public float RevRPMIncAmount
    {
        get
        {
            return _revRPMIncAmount;
        }
    }

    public float MinRPM
    {
        get
        {
            return _minRPM;
        }
    }

    public float MaxRPM
    {
        get
        {
            return _maxRPM;
        }
    }

    public float MaxDisplayedRPM
    {
        get
        {
            return _maxDisplayedRPM;
        }
    }

    public float RedZone
    {
        get
        {
            return _redZone + _redZoneIncrease;
        }
    }

    public float ShiftWindowPercentage
    {
        get
        {
            return _shiftWindowPercentage + _shiftWindowPercentageIncrease;
        }
    }

    public float StartShiftWindowPercentage
    {
        get
        {
            return _startShiftWindowPercentage + _startShiftWindowPercentageIncrease;
        }
    }

    public void ToggleEngineBrakingForce(bool engineBrakingForceOn)
    {
        _engineBrakingForceOn = engineBrakingForceOn;
    }

    public bool IsPerfectShift(float rpm, int gear)
    {
        if (gear >= _perfectShiftRPM.Length)
        {
            EB.Debug.LogError("Gear = " + gear + ", only have " + _perfectShiftRPM.Length + " entries in perfectShiftRPM table");
            return false;
        }

        // For the launch, gear 0, the start window is used. With a 6000 target and 0.05 the RPM
        // must be strictly between 5700 and 6300.
        if (gear == 0)
        {
            // For the first gear, use the start shift window.
            if (rpm > _perfectShiftRPM[gear] - (StartShiftWindowPercentage * _perfectShiftRPM[gear])
                && rpm < _perfectShiftRPM[gear] + (StartShiftWindowPercentage * _perfectShiftRPM[gear]))
            {
                return true;
            }

            return false;
        }

        if (rpm > _perfectShiftRPM[gear] - (ShiftWindowPercentage * _perfectShiftRPM[gear])
            && rpm < _perfectShiftRPM[gear] + (ShiftWindowPercentage * _perfectShiftRPM[gear]))
        {
            return true;
        }

        return false;
    }

    public float GetQuarterMile(float carWeight)
    {
        float sumRPM = 0;
        for (int index = 0; index < _perfectShiftRPM.Length; ++index)
        {
            sumRPM += _perfectShiftRPM[index];
        }

        float avgRPM = sumRPM / _perfectShiftRPM.Length;
        // The estimate uses horsepower at the average shift RPM on the stock curve. For example,
        // 3000 weight at 300 hp gives a ratio of 10, a cube root of about 2.154, and about 13.5.
        return Mathf.Pow((carWeight / GetHP(avgRPM)), 0.33333334f) * 6.269f;
    }

    public float PerfectShiftRPM(int gear)
    {
        if (gear < _perfectShiftRPM.Length)
        {
            return _perfectShiftRPM[gear];
        }

        EB.Debug.LogError("Perfect shift rpm is not initialized");
        return 0;
    }

    public void CalculatePerfectShiftRPM(CarGear carGear, float rpmIncrement, float gearTimesTorqueDiffIncrement, float gearTimesTorqueMaxDifference)
    {

        // The table matches the ratio array's length. Launch is half the upgraded red zone and the
        // top gear is max RPM.
        _perfectShiftRPM = new float[carGear.GetTotalGears() + 1];
        _perfectShiftRPM[0] = RedZone / 2;
        // The top gear always shifts at max RPM
        _perfectShiftRPM[carGear.GetTotalGears()] = _maxRPM;

        for (int index = 1; index < carGear.GetTotalGears(); ++index)
        {

            bool found = false;
            // The tolerance starts at 1 and grows until some pair of RPMs from 3500 upward makes
            // torque times this gear's ratio and the next gear's ratio differ by less than it.
            // Both increments must be positive for the loops to advance. Current upgrades affect
            // the result through GetTorqueInLbFt.
            for (float diff = 1.0f; diff < gearTimesTorqueMaxDifference; diff += gearTimesTorqueDiffIncrement)
            {

                float gear1Ratio = carGear.GetGearRatio(index);
                float gear2Ratio = carGear.GetGearRatio(index + 1);
                for (float rpm1 = 3500; rpm1 < _maxRPM; rpm1 += rpmIncrement)
                {
                    float torque1 = GetTorqueInLbFt(rpm1);

                    for (float rpm2 = 3500; rpm2 < _maxRPM; rpm2 += rpmIncrement)
                    {
                        float torque2 = GetTorqueInLbFt(rpm2);

                        if (Mathf.Abs(torque1 * gear1Ratio - torque2 * gear2Ratio) < diff)
                        {
                            // The first matching rpm1 wins, and the breaks below leave all three
                            // loops. A gear with no match keeps 0 and logs a warning.
                            _perfectShiftRPM[index] = rpm1;
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        break;
                    }
                }

                if (found)
                {
                    break;
                }
            }

            if (!found)
            {
                EB.Debug.LogWarning("Perfect shift RPM cannot be calculated for Gear " + index);
            }
        }
    }

    public void UpgradeRedZone(float redZoneIncrease)
    {
        _redZoneIncrease = redZoneIncrease;
    }

    public void UpgradeTorque(TORQUE_UPGRADE_TYPE torqueUpgradeType, float torque)
    {
        // Other sources keep their values. For example, ENGINE 40 with NOS 150 totals 190, and
        // setting NOS to 0 brings the total back to 40.
        _torqueUpgradeIncreaseList[torqueUpgradeType] = torque;
        int count = System.Enum.GetValues(typeof(TORQUE_UPGRADE_TYPE)).Length;

        // clear the total increament before update
        _torqueUpgradeIncrease = 0;
        // update the torqueUpgradeIncrease by summing up all the upgraded torque
        for (int i = 0; i < count; i++)
        {
            // This indexer needs every key, which Initialize adds.
            _torqueUpgradeIncrease += _torqueUpgradeIncreaseList[(TORQUE_UPGRADE_TYPE)i];
        }
    }

    public void UpgradeShiftWindow(float shiftWindowPercentageIncrease, float startShiftWindowPercentageIncrease)
    {
        // Both increases replace earlier values rather than accumulating.
        _shiftWindowPercentageIncrease = shiftWindowPercentageIncrease;
        _startShiftWindowPercentageIncrease = startShiftWindowPercentageIncrease;
    }

    public ASPIRATION_TYPE Aspiration
    {
        get
        {
            return _aspirationType;
        }
    }
}
