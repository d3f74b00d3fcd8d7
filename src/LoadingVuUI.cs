/*
 * Popup with a coroutine that bounces a filled sprite's fill amount between 0 and 1 as a loading
 * animation and closes the popup after 40 frames. OnClose also stops every coroutine.
 */
using UnityEngine;
using System.Collections;

public class LoadingVuUI : PopupScript 
{	
	public UIFilledSprite 	_loadingProgress;
	public GameObject		_loadingInfoHolder;
	
	void Start () 
	{
	}
	
	IEnumerator UpdateLoadingAnimation()
	{
		int frame = 0;
		while (true)
		{
			frame++;
			
			// At 2 per second, one sweep takes 0.5 s.
			if (_loadingProgress.invert)
				fill -= Time.deltaTime * 2;
			else
				fill += Time.deltaTime * 2;
		
			if (fill < 0)
			{
				fill = 0;
				_loadingProgress.invert = false;
			}
			else if (fill > 1)
			{
				fill = 1;
				_loadingProgress.invert = true;
			}
				
			_loadingProgress.fillAmount = fill;
			
			if(frame > 40)
			{
				OnClose();
			}
			
			yield return null;
		}
	}
	
	protected override void OnClose()
	{
		base.OnClose();
		StopAllCoroutines();
	}

	float fill = 0;

}
