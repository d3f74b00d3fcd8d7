using UnityEngine;
using System;

public class StampAnimation : MonoBehaviour
{
	// Initial size of the object.
	private Vector3        _initialScale       = new Vector3();
	// Time scale of the scale animations.
	private float          _timeScale          = 0.0f;

	// Animation time for the second animation in seconds.
	public float           _downScaleDuration  = 0.6f;
	// Animation time for the final bounce animation in seconds.
	public float           _bounceDuration     = 0.15f;
	// Initial size multiplier.
	public float           _initialSizeMultiplier = 1.5f;
	// Hidden animation downsize size multiplier.
	public float           _minimumSizeMultiplier = 0.95f;

	// Animation variable.
	private EZAnimation    _anim               = null;
	private EB.Action<EZAnimation> _onAnimationFinishedDelegate;
	public EB.Action<EZAnimation> OnAnimationFinishedDelegate
	{
		get { return _onAnimationFinishedDelegate; }
		set { _onAnimationFinishedDelegate = value; }
	}
	private bool _started = false;

	void Awake()
	{
		// Captured before any enlargement so both animation targets are relative to the authored
		// size, e.g. 1.0 shrinks to 0.95 and ends at 1.0.
		_initialScale		= transform.localScale;
		transform.localScale *= _initialSizeMultiplier;
		_started = false;
	}

	public void Begin(float timeScale = 1.0f, bool onceOnly = false)
	{
		if (_started == false)
		{
			if (onceOnly == true)
			{
				// Only a once-only run latches this; otherwise Begin can replay the stamp.
				_started = true;
			}

			// Multiplies both durations, so 2 turns 0.6 + 0.15 seconds into 1.2 + 0.3.
			_timeScale = timeScale;
			// Multiplies the current scale, not _initialScale.
			transform.localScale *= _initialSizeMultiplier;

			NGUITools.SetActive(this.gameObject, true);
			EB.Action<EZAnimation> onMinimumSize = OnMinSize;
			
			// Perform scaling downwards.
			_anim = AnimateScale.Do(this.gameObject, EZAnimation.ANIM_MODE.To,  
			                        _initialScale * _minimumSizeMultiplier, 
			                        EZAnimation.linear, 
			                        _downScaleDuration * _timeScale, 0.0f, 
			                        null, EB.SafeAction.Wrap<EZAnimation>(this, onMinimumSize));
		}
	}

	void OnDestroy()
	{
		if (_anim != null)
		{
			_anim.Stop();
		}
	}
	
	/// <summary>
	/// The listener is read here, so a delegate set after Begin but before this point is still
	/// called.
	/// </summary>
	void OnMinSize(EZAnimation anim)
	{
		// Now bounce back into place.
		_anim = AnimateScale.Do(this.gameObject, EZAnimation.ANIM_MODE.To,  
		                        _initialScale, 
		                        EZAnimation.linear, 
		                        _bounceDuration * _timeScale, 0.0f,
		                        null, _onAnimationFinishedDelegate);
	}
}
