/*
 * Shows three tip panels while a race is loading and removes them once the race clock starts.
 * Start records each tip's local position, shifts the tip 600 units left and has ShowTips animate
 * all three with staggered timing. Update polls the local player's total race time. The first time
 * it is above zero, HideTips animates the tips again and a coroutine clears the persistent screens
 * half a second later.
 */
using UnityEngine;
using System.Collections;

public class LoadingUI_Placeholder : MonoBehaviour
{
	public GameObject _startTip;
	public GameObject _shiftTip;
	public GameObject _driftTip;
	
	/// <summary>
	/// Latches on the first frame with race time above zero, so HideTips and its coroutine start
	/// only once.
	/// </summary>
	private bool _destroying = false;
	private Vector3 _startOrigPos;
	private Vector3 _shiftOrigPos;
	private Vector3 _driftOrigPos;
	
	void Start()
	{
		transform.localScale = Vector3.one;
		
		// Captured before the offset below, because ShowTips passes these stored values to its
		// animations.
		_startOrigPos = _startTip.transform.localPosition;
		_shiftOrigPos = _shiftTip.transform.localPosition;
		_driftOrigPos = _driftTip.transform.localPosition;
		
		_startTip.transform.localPosition = _startOrigPos + new Vector3(-600, 0, 0);
		_shiftTip.transform.localPosition = _shiftOrigPos + new Vector3(-600, 0, 0);
		_driftTip.transform.localPosition = _driftOrigPos + new Vector3(-600, 0, 0);
		
		if (RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType == RaceDB.RACE_TYPE.DRAG)
		{
			// Drag races hide the drift tip; its slide-in is still started but acts on an
			// inactive object.
			NGUITools.SetActive(_driftTip, false);
		}
		
		ShowTips();
	}
	
	void Update()
	{
		if (RaceManager.Instance.LocalPlayerController.TotalRaceTime > 0f && !_destroying)
		{
			_destroying = true;
			HideTips();
		}
	}

	
	void ShowTips()
	{
		AnimatePosition.Do(_startTip, EZAnimation.ANIM_MODE.By, _startOrigPos, EZAnimation.sinusInOut, 0f, 0f);
		AnimatePosition.Do(_shiftTip, EZAnimation.ANIM_MODE.By, _shiftOrigPos, EZAnimation.sinusInOut, 0f, 0.5f);
		AnimatePosition.Do(_driftTip, EZAnimation.ANIM_MODE.By, _driftOrigPos, EZAnimation.sinusInOut, 0f, 1f, null, null);
	}
	
	void HideTips()
	{
		AnimatePosition.Do(_startTip, EZAnimation.ANIM_MODE.From, new Vector3(-600, 0, 0), EZAnimation.sinusInOut, 0.5f, 0f, null, null);
		AnimatePosition.Do(_shiftTip, EZAnimation.ANIM_MODE.From, new Vector3(-600, 0, 0), EZAnimation.sinusInOut, 0.5f, 0f, null, null);
		AnimatePosition.Do(_driftTip, EZAnimation.ANIM_MODE.From, new Vector3(-600, 0, 0), EZAnimation.sinusInOut, 0.5f, 0f, null, null);
		StartCoroutine("WaitToDestroy");
	}

	IEnumerator WaitToDestroy()
	{
		// Same 0.5 s as the duration argument given to the hide animations.
		yield return new WaitForSeconds(0.5f);
		ScreenManager.Instance.ClearPersistentScreens();
	}
}
