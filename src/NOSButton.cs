/*
 * Shows the NOS button's icon, fill bar and flame effects for the local player's car, reading
 * which kinds of NOS the car can use from RaceManager.Instance.LocalPlayerCarEngine.CarNOS. Awake
 * hides every icon and bar and makes the flames transparent, then turns on one fill bar and at
 * most one icon. Other code then toggles the button, feeds fill amounts and starts the flame
 * fade-in and fade-out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class NOSButton : MonoBehaviour {
	
	public UISprite NOSSprite;
	public UISprite DoubleNOSSprite;
	public UISprite SuperNOSSprite;
	
	public GameObject NOSFillBar;
	public GameObject SuperNOSFillBar;
	
	public bool IsDoubleNOS;
	private GameObject _currentFillBar;
	
	public List<GameObject> SuperFlames = new List<GameObject>();
	
	void Awake()
	{
		NGUITools.SetActive(NOSSprite.gameObject, false);
		NGUITools.SetActive(DoubleNOSSprite.gameObject, false);
		NGUITools.SetActive(SuperNOSSprite.gameObject, false);
		
		if(NOSFillBar != null)
		{
			NGUITools.SetActive(NOSFillBar, false);
		}
		
		if(SuperNOSFillBar != null)
		{
			NGUITools.SetActive(SuperNOSFillBar, false);
		}
		
		if(SuperFlames != null)
		{
			foreach(GameObject flame in SuperFlames)
			{
				flame.renderer.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 0.0f));
			}
		}
		
		// A fill bar is only chosen when both bars are assigned; otherwise _currentFillBar stays
		// null and SetFillBarAmount does nothing. CarNOS must already exist when Awake runs.
		if(SuperNOSFillBar != null && NOSFillBar != null)
		{
			if(RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseSuperNOS() == true)
			{
				_currentFillBar = SuperNOSFillBar;
			}
			else
			{
				_currentFillBar = NOSFillBar;
			}
			NGUITools.SetActive(_currentFillBar, true);
		}
		
		ShowProperNOSIcon();
	}
	
	private void ShowProperNOSIcon()
	{
		// The super icon wins unless this is the double button. The double icon shows whenever
		// double is usable and super is not. A double button with super usable, or with neither
		// usable, shows no icon.
		if(RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseSuperNOS() == true && IsDoubleNOS == false)
		{
			NGUITools.SetActive(SuperNOSSprite.gameObject, true);
		}
		else if(RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseDoubleNOS() == true && RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseSuperNOS() == false)
		{
			NGUITools.SetActive(DoubleNOSSprite.gameObject, true);
		}
		else if(IsDoubleNOS == false)
		{
			NGUITools.SetActive(NOSSprite.gameObject, true);
		}
	}
	
	public void ToggleNOSButton(bool enabled)
	{
		if(enabled == false)
		{
			NGUITools.SetActive(gameObject, false);
		}
		else if(RaceManager.Instance.LocalPlayerCarEngine.CarNOS.HasNOS() == true || RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseSuperNOS() == true)
		{
			// A double button keeps its current state unless double NOS is usable and super is
			// not.
			if(IsDoubleNOS == true)
			{
				if(RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseDoubleNOS() == false || RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseSuperNOS() == true)
				{
					return;
				}
			}
			
			NGUITools.SetActive(gameObject, true);
		}
	}
	
	public void ShowSuperFlames()
	{
		if(SuperFlames != null)
		{
	        StartCoroutine("RunFlameAnimation");
		}
	}
	
	public void SetFillBarAmount(float amount)
	{
		if(_currentFillBar != null)
		{
			UIFilledSprite filledSprite = _currentFillBar.GetComponent<UIFilledSprite>();
			if(RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseSuperNOS() == false)
			{
				// Example: amount 0.25 gives 0.88 × 0.75 = 0.66 here and 0.9 × 0.75 = 0.675 in the
				// super branch; amount 1 empties the bar.
				filledSprite.fillAmount = 0.88f * (1.0f - amount);
			}
			else
			{
				filledSprite.fillAmount = 0.9f * (1.0f - amount);
			}
		}
	}
	
	private IEnumerator RunFlameAnimation()
	{
		foreach(GameObject flame in SuperFlames)
		{
			FadeRenderer.Do(flame, new Color(1.0f, 1.0f, 1.0f, 0.0f), new Color(1.0f, 1.0f, 1.0f, 0.5f), 0.5f, 0.1f);
		}
		
		float flameSeconds = RaceManager.Instance.LocalPlayerCarEngine.CarNOS.GetTotalDuration();
		// The flames hold at half alpha for the car's total NOS duration before fading back to
		// zero.
		yield return new WaitForSeconds(flameSeconds);
		
		foreach(GameObject flame in SuperFlames)
		{
			FadeRenderer.Do(flame, new Color(1.0f, 1.0f, 1.0f, 0.5f), new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.5f, 0.1f);
		}
	}
}
