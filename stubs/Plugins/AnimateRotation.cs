// Replacement for EZ GUI's animation helpers: AnimateRotation (animates the transform's localEulerAngles).
using UnityEngine;

public partial class AnimateRotation : EZAnimation
{
    protected override Vector3 Value
    {
        get { return Subject.transform.localEulerAngles; }
        set { Subject.transform.localEulerAngles = value; }
    }

    public static AnimateRotation Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float duration, float delay = 0f,
        EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimateRotation(), sub, mode, false, Vector3.zero, dest, interp, duration, delay, startDel, del, false);
    }
}
