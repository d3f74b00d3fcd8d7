/*
 * Plays a closing effect in which two child panels, BGAbove and BGBelow, slide in from opposite
 * sides to their resting positions, then bounce outward and back. Awake records each panel's
 * resting position in a dictionary before parking it offscreen, and every move in Animate targets
 * those stored positions. Animate queues all six moves at once with staggered delays. The
 * callbacks on the last pair set the flags that AnimationFinished reads.
 */
using System.Collections.Generic;
using UnityEngine;
using EB;

// This component should be placed on the parent object of two panels
// which will top and bottom of the screen respectively before this component's
// animation function is called, after which the panels will meet in the
// center with a small bounce for a closing effect of the game.
public class ClosingBG : MonoBehaviour
{
	public float _closeAnimDuration;
	public float _bounceAnimDuration;
	public float _bounceDistance;
	public AudioEvent _bounceAudio;

	private GameObject _bgAbove;
	private GameObject _bgBelow;

	private Dictionary<GameObject, Vector3> _originalPositions = new Dictionary<GameObject, Vector3>();

	private List<AnimatePosition> _animations = new List<AnimatePosition>();

	private AudioEmitter _emitter;

	private bool _animFinishedAbove;
	private bool _animFinishedBelow;

	void Awake()
	{
		_bgAbove = EB.Util.GetObjectExactMatch(gameObject, "BGAbove");
		_bgBelow = EB.Util.GetObjectExactMatch(gameObject, "BGBelow");

		// Must run before the panels are moved offscreen; otherwise the stored resting positions
		// would be the offscreen ones.
		_originalPositions.Add(_bgAbove, _bgAbove.transform.localPosition);
		_originalPositions.Add(_bgBelow, _bgBelow.transform.localPosition);

		// offscreen as initial state
		_bgAbove.transform.localPosition = new Vector3(0, 5000, 0);
		// Each panel is parked offscreen on its own side until Animate runs.
		_bgBelow.transform.localPosition = new Vector3(0, -5000, 0);

		_emitter = gameObject.AddComponent<AudioEmitter>();
		_emitter.m_PlayMode = AudioEmitter.PlayMode.Once;
	}

	void Start()
	{
		Animate();
	}

	/// <summary>
	/// True only once both final-bounce callbacks have run.
	/// </summary>
	public bool AnimationFinished
	{
		get { return _animFinishedAbove && _animFinishedBelow; }
	}

	public void Animate()
	{
		// close in screen
		float timer = 0f;

		// The sound starts together with the slide-in, not at the moment of the bounce.
		_emitter.Play(_bounceAudio);
		_animations.Add(AnimatePosition.Do(_bgAbove,
				EZAnimation.ANIM_MODE.To,
				_originalPositions[_bgAbove] + new Vector3(0, 2000, 0),
				_originalPositions[_bgAbove],
				EZAnimation.sinusOut,
				_closeAnimDuration,
				timer, null, null));
		_animations.Add(AnimatePosition.Do(_bgBelow,
				EZAnimation.ANIM_MODE.To,
				_originalPositions[_bgBelow] + new Vector3(0, -2000, 0),
				_originalPositions[_bgBelow],
				EZAnimation.sinusOut,
				_closeAnimDuration,
				timer, null, null));

		// bounce 1
		float bounceAnimDurationRatio = 1 / 1.5f;
		// The first bounce takes two thirds of _bounceAnimDuration and the return the remaining
		// third; with close 0.5 s and bounce 0.3 s, bounce one runs from 0.5 to 0.7 s and bounce
		// two from 0.7 to 0.8 s.
		float bounceDuration = _bounceAnimDuration * bounceAnimDurationRatio;
		timer += _closeAnimDuration;
		// The panels move apart by _bounceDistance: BGAbove goes up and BGBelow goes down.
		_animations.Add(AnimatePosition.Do(_bgAbove,
				EZAnimation.ANIM_MODE.To,
				_originalPositions[_bgAbove],
				_originalPositions[_bgAbove] + new Vector3(0, _bounceDistance, 0),
				EZAnimation.sinusOut,
				bounceDuration,
				timer, null, null));
		_animations.Add(AnimatePosition.Do(_bgBelow,
				EZAnimation.ANIM_MODE.To,
				_originalPositions[_bgBelow],
				_originalPositions[_bgBelow] + new Vector3(0, -_bounceDistance, 0),
				EZAnimation.sinusOut,
				bounceDuration,
				timer, null, null));

		// bounce 2
		float bounce2Duration = _bounceAnimDuration - bounceDuration;
		timer += bounceDuration;
		_animations.Add(AnimatePosition.Do(_bgAbove,
				EZAnimation.ANIM_MODE.To,
				_originalPositions[_bgAbove] + new Vector3(0, _bounceDistance, 0),
				_originalPositions[_bgAbove],
				EZAnimation.sinusOut,
				bounce2Duration,
				timer, null, SafeAction.Wrap<EZAnimation>(this, delegate(EZAnimation anim)
				{
					_animFinishedAbove = true;
				})));
		_animations.Add(AnimatePosition.Do(_bgBelow,
				EZAnimation.ANIM_MODE.To,
				_originalPositions[_bgBelow] + new Vector3(0, -_bounceDistance, 0),
				_originalPositions[_bgBelow],
				EZAnimation.sinusOut,
				bounce2Duration,
				timer, null, SafeAction.Wrap<EZAnimation>(this, delegate(EZAnimation anim)
				{
					_animFinishedBelow = true;
				})));
	}

	public void FinishAnimations()
	{
		foreach (AnimatePosition anim in _animations)
		{
			// Ends every animation queued so far, then forces both panels to their resting
			// positions wherever the animations stopped.
			anim.End();
		}
		_bgAbove.transform.localPosition = _originalPositions[_bgAbove];
		_bgBelow.transform.localPosition = _originalPositions[_bgBelow];
	}
}
