/*
 * Converts vertical drags on this button, or gamepad shift input, into OnShiftUpTouched and
 * OnShiftDownTouched messages for ControllerTarget. Drag deltas accumulate in _totalDelta, and
 * Update moves ViewTarget to follow the clamped drag and fires a shift once the total passes
 * shiftThreshold in either direction. Each shift zeroes the delta, blocks further shifts through
 * _canShift and starts animate, which slides the view out by shiftAnimationRange and back to rest.
 * Shifting is re-armed when that animation ends or the press is released.
 */
using UnityEngine;
using System.Collections;

public class ShiftButton : MonoBehaviour
{
	public GameObject ControllerTarget;
	public GameObject ViewTarget;
	public GameObject ShiftIcon;


	public float shiftThreshold = 25f;
	public float releaseDuration = 0.25f;

	public float maxDeflection = 25f;
	public  float shiftAnimationRange = 32;
	public  float shiftAnimationDuration = 0.1f;
	public float releaseDelay = 0;
	
	bool _isPressed = false;
	/// <summary>
	/// Running vertical drag since the last shift; its sign picks the direction.
	/// </summary>
	float _totalDelta = 0;
	UIButton _shifterBtn;
	bool _canShift = true;
	
	void Awake()
	{
		_shifterBtn = gameObject.GetComponent<UIButton>();
	}
	
	void OnDrag( Vector2 delta )
	{
		// Drags are ignored during the animation and after a shift until shifting is re-armed, so
		// one long drag cannot fire several shifts.
		if (!isAnimating && _canShift)
			_totalDelta += delta.y;
	}
	
	void OnPress( bool pressed )
	{
		if( !pressed )
			_canShift = true;
	}

	void Update()
	{
		if( ViewTarget != null )
		{
			if( _totalDelta != 0 && !isAnimating )
			{
				// Abs keeps the range valid even for a negative maxDeflection; with 25, a drag of
				// 40 clamps to 25 and puts the view at y 37.5.
				float resultDelta = Mathf.Clamp(_totalDelta, -1 * Mathf.Abs(maxDeflection), Mathf.Abs(maxDeflection));
				
				ViewTarget.transform.localPosition = new Vector3(0, 1.5f * resultDelta, 0 );

			}
			
			if( _shifterBtn.isEnabled == true && _canShift)
			{
				if( (_totalDelta > shiftThreshold) || FastGamepad.Instance.ShiftUpPressed() )
				{
					DoShiftUp();
				}
				else if( (_totalDelta < -1 * shiftThreshold) || FastGamepad.Instance.ShiftDownPressed() )
				{
					DoShiftDown();
				}
			}
		}


	}
	
	void ShiftUpClicked()
	{

	}
	
	void ShiftDownClicked()
	{
		
	}
	
	void DoShiftUp()
	{
		EB.Sequence.Component.Activate(this.gameObject, "OnShiftUpTouched", typeof(SequenceEvent_GameEvent));
		
		ControllerTarget.SendMessage("OnShiftUpTouched");
		StartCoroutine(animate(true, false));
		_totalDelta = 0;

		_canShift = false;
	}
	
	void DoShiftDown()
	{
		ControllerTarget.SendMessage("OnShiftDownTouched");
		StartCoroutine(animate(false, true));
		_totalDelta = 0;

		_canShift = false;
	}
	
	bool isAnimating = false;
	IEnumerator animate(bool shiftUp, bool shiftDown)
	{
		// Waits out any running animation so that overlapping shift animations play one after
		// another.
		while( isAnimating )
			yield return 1;
		
		isAnimating = true;
		
		if(shiftUp)
		{
			AnimatePosition.Do( ViewTarget, 
			                   EZAnimation.ANIM_MODE.FromTo,
			                   ViewTarget.transform.localPosition,
			                   new Vector3( 0, shiftAnimationRange, 0 ),
			                   EZAnimation.linear,
			                   shiftAnimationDuration, 
			                   releaseDelay
			                   );
			
			yield return new WaitForSeconds(shiftAnimationDuration);
		}
		else if(shiftDown)
		{
			AnimatePosition.Do( ViewTarget,
			                   EZAnimation.ANIM_MODE.FromTo,
			                   ViewTarget.transform.localPosition,
			                   new Vector3( 0, -shiftAnimationRange, 0 ),
			                   EZAnimation.linear,
			                   shiftAnimationDuration,
			                   releaseDelay
			                   );
			
			yield return new WaitForSeconds(shiftAnimationDuration);
		}
		
		
		AnimatePosition.Do( ViewTarget,
		                   EZAnimation.ANIM_MODE.FromTo,
		                   ViewTarget.transform.localPosition,
		                   new Vector3( 0, 0, 0 ),
		                   EZAnimation.linear,
		                   releaseDuration,
		                   releaseDelay
		                   );
		
		yield return new WaitForSeconds(releaseDuration);
		
		// Clearing both flags here re-arms drag tracking and shifting for the next gesture.
		isAnimating = false;
		_canShift = true;
	}
}
