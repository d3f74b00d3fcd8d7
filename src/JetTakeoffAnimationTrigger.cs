/*
 * Starts a named animation on another scene object the first time a player-rooted collider enters
 * this trigger. The start can wait for a delay derived from the player's performance index.
 * OnTriggerEnter runs at most once and finds the target by name. It then either plays the
 * animation at once or stores a countdown. Update counts that delay down and plays the animation
 * when it expires. Either path also raises the "OnJetTakeoff" sequence event.
 */
using UnityEngine;
using EB.Sequence;

using Hashtable = System.Collections.Hashtable;
using ArrayList = System.Collections.ArrayList;

public class JetTakeoffAnimationTrigger : MonoBehaviour
{
    public string _targetName;
    public string _animationName;
    public bool _useDelay;
    public float _maxAnimDelay;
    public float _minPI;
    public float _maxPI;

    bool _played = false;
    GameObject _target;
    float _delay;
    float _timer;

    void OnTriggerEnter(Collider col)
    {
        // Only colliders whose root object is tagged Player count.
        if (col.transform.root.tag == "Player")
        {
            if (!_played)
            {
                float PI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
                _target = GameObject.Find(_targetName);
                // Set before the outcome is known, so a missing target or clip still uses up the
                // single trigger.
                _played = true;

                if (_useDelay)
                {
                    // PI is clamped to [_minPI, _maxPI] and normalised to 0..1, and higher PI
                    // gives a shorter wait. Example: min 400, max 800, PI 700 and a 2 s maximum
                    // give (1 − 0.75) × 2 + 0.01 = 0.51 s. The extra 0.01 keeps _delay above zero
                    // at maximum PI, so Update still fires.
                    _delay = Mathf.Clamp((1.0f - Mathf.Clamp01((Mathf.Clamp(PI, _minPI, _maxPI) - _minPI) / (_maxPI - _minPI))) * _maxAnimDelay, 0f, _maxAnimDelay) + 0.01f;
                }
                else if (_target != null)
                {
                    if (_target.animation.GetClip(_animationName) != null)
                    {
                        _target.animation.Play(_animationName);
                        EB.Sequence.Component.Activate(gameObject, "OnJetTakeoff", typeof(SequenceEvent_GameEvent));
                    }
                    else
                    {
                        EB.Debug.LogWarning("Animation: " + _animationName + " does not exist on object: " + _targetName);
                    }
                }
                else
                {
                    EB.Debug.LogWarning("Can not find target: " + _targetName + " to play animation: " + _animationName);
                }
            }
        }
    }

    void Update()
    {
        // A positive _delay marks a pending delayed start; it is zero otherwise.
        if (_delay > 0f)
        {
            _delay -= Time.deltaTime;
            if (_delay <= 0f)
            {
                // Zeroing it stops later frames from running this block again.
                _delay = 0f;
                if (_target != null)
                {
                    if (_target.animation.GetClip(_animationName) != null)
                    {
                        _target.animation.Play(_animationName);
                        EB.Sequence.Component.Activate(gameObject, "OnJetTakeoff", typeof(SequenceEvent_GameEvent));
                    }
                    else
                    {
                        EB.Debug.LogWarning("Animation: " + _animationName + " does not exist on object: " + _targetName);
                    }
                }
                else
                {
                    EB.Debug.LogWarning("Can not find target: " + _targetName + " to play animation: " + _animationName);
                }
            }
        }
    }
}
