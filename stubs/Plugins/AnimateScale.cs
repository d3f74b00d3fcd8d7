// Replacement for EZ GUI's animation helpers: AnimateScale (animates the transform's localScale).
using UnityEngine;

public partial class AnimateScale : EZAnimation<AnimateScale>
{
    protected override Vector3 Value
    {
        get { return Subject.transform.localScale; }
        set { Subject.transform.localScale = value; }
    }
}
