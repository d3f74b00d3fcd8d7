/*
 * Makes this object's scale pulse between _smallScale and _largeScale while _animating stays set.
 * AnimatePulse starts one AnimateScale run and passes itself to AnimateScale.Do as the delegate
 * argument. When that delegate is invoked with the finished EZAnimation, the next run starts in
 * the other direction. StopAnimation lets the current pulse finish, while ForceStopAnimation and
 * TogglePause(true) also end the running one.
 */
using UnityEngine;
using EB;

/// <summary>
/// This class is meant to be attached to a game object to make its scale pulse between two sizes
/// </summary>

public class LoopingScaleAnimation : MonoBehaviour
{
    // Values
    public EZAnimation.Interpolator _animationType = new EZAnimation.Interpolator(EZAnimation.sinusInOut);
    public Vector3 _smallScale = new Vector3(0.9f, 0.9f, 0.9f);
    public Vector3 _largeScale = new Vector3(1.1f, 1.1f, 1.1f);
    public float _duration = 1.0f;
    public float _delay = 0.0f;
    
    private EZAnimation.ANIM_MODE _animMode = EZAnimation.ANIM_MODE.FromTo;
    /// <summary>
    /// Flipped before each run, so starting from true the first pulse shrinks from _largeScale to
    /// _smallScale.
    /// </summary>
    private bool _growing = true;
    private bool _animating = true;
    private AnimateScale _curAnimation = null;

    
    // Use this for initialization
    void Start()
    {
        AnimatePulse(null);
    }

    void StartAnimation()
    {
        _animating = true;
        AnimatePulse(null);
    }

    void StopAnimation()
    {
        _animating = false;
    }

    // Force stop in case we are mid animation
    void ForceStopAnimation()
    {
        _animating = false;
        // Reset before End so that a resumed loop again begins with a shrink. _animating is
        // cleared first, so if End invokes AnimatePulse it returns without starting a new run.
        _growing = true;
        if (_curAnimation != null)
        {
            _curAnimation.End();
        }
    }

    public void TogglePause(bool paused)
    {
        if(paused)
        {
            ForceStopAnimation();            
        }
        else
        {
            StartAnimation();
        }
    }


    void AnimatePulse(EZAnimation anim)
    {
        if(!_animating)
        {
            return;
        }

        _growing = !_growing;
        if (_growing)
        {
            _curAnimation = AnimateScale.Do(gameObject, _animMode, _smallScale, _largeScale, _animationType, _duration, _delay, null, AnimatePulse);
        }
        else
        {
            _curAnimation = AnimateScale.Do(gameObject, _animMode, _largeScale, _smallScale, _animationType, _duration, _delay, null, AnimatePulse);
        }
    }
    
    void OnDestroy()
    {
        // Ends the running AnimateScale so the chain of pulses stops along with this component.
        ForceStopAnimation();
    }
}
