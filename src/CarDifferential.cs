using UnityEngine;

// The final drive ratio between the gearbox and the driven wheels; a gearbox upgrade adds to the stock ratio.
public class CarDifferential : MonoBehaviour
{
    public float _differentialRatio = 3.5f;

    private float _differentialRatioIncrease;

    public float DifferentialRatioStock => _differentialRatio;
    public float DifferentialRatioIncrease => _differentialRatioIncrease;
    public float DifferentialRatio => _differentialRatio + _differentialRatioIncrease;

    public void CopyFrom(CarDifferential fromData)
    {
        _differentialRatio = fromData._differentialRatio;
    }

    public void UpgradeDifferentialRatio(float differentialRatioIncrease)
    {
        _differentialRatioIncrease = differentialRatioIncrease;
    }
}
