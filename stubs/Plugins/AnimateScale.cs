// Replacement for EZ GUI's animation helpers: AnimateScale (animates the transform's localScale).
using UnityEngine;

public partial class AnimateScale : EZAnimation
{
    protected override Vector3 Value
    {
        get { return Subject.transform.localScale; }
        set { Subject.transform.localScale = value; }
    }

    public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float duration, float delay = 0f,
        EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimateScale(), sub, mode, false, Vector3.zero, dest, interp, duration, delay, startDel, del, false);
    }

    public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float duration,
        float delay = 0f, EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimateScale(), sub, mode, true, start, dest, interp, duration, delay, startDel, del, false);
    }

    // DoRT: the same, timed on the real clock, so it runs on while the game is paused (timeScale 0).
    public static AnimateScale DoRT(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float duration, float delay = 0f,
        EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimateScale(), sub, mode, false, Vector3.zero, dest, interp, duration, delay, startDel, del, true);
    }

    public static AnimateScale DoRT(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float duration,
        float delay = 0f, EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimateScale(), sub, mode, true, start, dest, interp, duration, delay, startDel, del, true);
    }
}
