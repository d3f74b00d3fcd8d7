// Replacement for EZ GUI's animation helpers: AnimatePosition (animates the transform's localPosition).
using UnityEngine;

public partial class AnimatePosition : EZAnimation<AnimatePosition>
{
    protected override Vector3 Value
    {
        get { return Subject.transform.localPosition; }
        set { Subject.transform.localPosition = value; }
    }
}
