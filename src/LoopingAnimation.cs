using UnityEngine;
using EB;

/// <summary>
/// This class is meant to be attached to a game object to animate it in a zigzag pattern
/// </summary>

public class LoopingAnimation : MonoBehaviour
{
    // Values
    public EZAnimation.Interpolator _animationType = new EZAnimation.Interpolator(EZAnimation.sinusInOut);
    public Vector3 _destination = new Vector3(0, 100, 0);
    public float _duration = 1.0f;
    public float _delay = 0.0f;
    public EZAnimation.ANIM_MODE _animMode;
    
    private float _arrowAnimDirection = 1.0f;
    private bool _animating = true;
    private AnimatePosition _curAnimation = null;

    // Use this for initialization
    void Start()
    {
        AnimateArrow(null);
    }

    void StartAnimation()
    {
        _animating = true;
        AnimateArrow(null);
    }

    void StopAnimation()
    {
        _animating = false;
    }

    // Force stop in case we are mid animation
    void ForceStopAnimation()
    {
        _animating = false;
        _arrowAnimDirection = 1.0f;
        if (_curAnimation != null)
        {
            _curAnimation.End();
        }
    }


    /// <summary>
    /// The completion callback of each leg starts the next one, swinging between +destination and
    /// -destination. Once stopped, it keeps going until the direction returns to 1, then halts.
    /// </summary>
    void AnimateArrow(EZAnimation anim)
    {
        if (!_animating && _arrowAnimDirection == 1.0f)
        {
            return;
        }

        // The result depends on _animMode. With a relative mode, the alternating sign moves back
        // and forth around the start point.
        _curAnimation = AnimatePosition.Do(gameObject, _animMode, _destination * _arrowAnimDirection, _animationType, _duration, _delay, null, AnimateArrow);
        _arrowAnimDirection *= -1;
    }
    
    void OnDestroy()
    {
        // Ends the live tween so its callback cannot run on a destroyed object.
        ForceStopAnimation();
    }
}
