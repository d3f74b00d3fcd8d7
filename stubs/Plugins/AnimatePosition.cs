// Replacement for EZ GUI's animation helpers: AnimatePosition (animates the transform's localPosition).
using UnityEngine;

public partial class AnimatePosition : EZAnimation
{
    protected override Vector3 Value
    {
        get { return Subject.transform.localPosition; }
        set { Subject.transform.localPosition = value; }
    }

    public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float duration, float delay = 0f,
        EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimatePosition(), sub, mode, false, Vector3.zero, dest, interp, duration, delay, startDel, del, false);
    }

    public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float duration,
        float delay = 0f, EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimatePosition(), sub, mode, true, start, dest, interp, duration, delay, startDel, del, false);
    }

    // DoRT: the same, timed on the real clock, so it runs on while the game is paused (timeScale 0).
    public static AnimatePosition DoRT(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float duration, float delay = 0f,
        EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimatePosition(), sub, mode, false, Vector3.zero, dest, interp, duration, delay, startDel, del, true);
    }

    public static AnimatePosition DoRT(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float duration,
        float delay = 0f, EB.Action<EZAnimation> startDel = null, EB.Action<EZAnimation> del = null)
    {
        return Run(new AnimatePosition(), sub, mode, true, start, dest, interp, duration, delay, startDel, del, true);
    }
}
