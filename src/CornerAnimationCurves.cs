using UnityEngine;

// The yaw and front-wheel curves of a drift corner, one pair for 90 and one for 180 degree turns; TrackGenerator
// hands them to every corner (TJunctionDrift) of its track.
public class CornerAnimationCurves : MonoBehaviour
{
    public AnimationCurve _ninetyDegreeTurn = new AnimationCurve();
    public AnimationCurve _ninetyDegreeWheelTurn = new AnimationCurve();
    public AnimationCurve _hundredEightDegreeTurn = new AnimationCurve();
    public AnimationCurve _hundredEightDegreeWheelTurn = new AnimationCurve();
}
