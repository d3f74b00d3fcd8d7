// Replacement for EZ GUI's animation helpers: AnimateRotation (animates the transform's localEulerAngles).
using UnityEngine;

public partial class AnimateRotation : EZAnimation<AnimateRotation>
{
    protected override Vector3 Value
    {
        get { return Subject.transform.localEulerAngles; }
        set { Subject.transform.localEulerAngles = value; }
    }
}
