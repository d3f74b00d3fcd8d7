using UnityEngine;

// Brake forces in newtons: the service brake, the e-brake used in drifts (reduced by tire and suspension
// upgrades) and the launch braking that holds a skidding car back (its share cut by a tire upgrade).
public class CarBrake : MonoBehaviour
{
    public float _brakingForce = 12000f;
    public float _eBrakeForce = 1500f;
    public float _launchBrakingForce = 1500f;

    private float _driftEBrakeDecPercentage;
    private float _launchBrakingForceDecPercentage;
    private float _eBrakeMultiplierPercentageDecrease;
    private float _driftGreenWindowPercentageIncrease;

    public float BrakingForce => _brakingForce;
    public float EBrakeForce => _eBrakeForce * (1f - _driftEBrakeDecPercentage) * (1f - _eBrakeMultiplierPercentageDecrease);
    public float DriftEBrakeDecPercentage => _driftEBrakeDecPercentage;
    public float LaunchBrakingForceDecPercentage => _launchBrakingForceDecPercentage;
    public float EBrakeMultiplierPercentageDecrease => _eBrakeMultiplierPercentageDecrease;

    public void CopyFrom(CarBrake fromData)
    {
        _brakingForce = fromData._brakingForce;
        _eBrakeForce = fromData._eBrakeForce;
        _launchBrakingForce = fromData._launchBrakingForce;
    }

    public void UpgradeDriftEBrakeDecPercentage(float decrease)
    {
        _driftEBrakeDecPercentage = decrease;
    }

    public void UpgradeLaunchBrakingForceDecPercentage(float decrease)
    {
        _launchBrakingForceDecPercentage = decrease;
    }

    public void UpgradeEBrakeMultiplier(float decrease)
    {
        _eBrakeMultiplierPercentageDecrease = decrease;
    }

    public void UpgradeDriftGreenWindow(float increase)
    {
        _driftGreenWindowPercentageIncrease = increase;
    }
}
