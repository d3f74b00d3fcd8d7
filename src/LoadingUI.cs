/*
 * Shows a loading overlay with a looping glow animation and an optional random tip. Show(true)
 * resets the text and the layout, restarts the timer and activates the overlay. Show(false) only
 * asks for a close, and Update performs it once MinLoadingScreenTime has passed since the last
 * show. The first display uses its own layout and never shows a tip. Setup's
 * FirstLoadingScreenDisplayed flag records that it has already happened.
 */
using System;
using System.Collections;
using EB.Sequence;

using UnityEngine;

public class LoadingUI : MonoBehaviour
{
	private float startTime;
	private bool doClose = false;
	private UILabel _loadingLabel;
	private UILabel _tipLabel;
	private GameObject _loadingBar;
	private GameObject _privetorLogo;
	private GameObject _bg;
	private GameObject _tipBG;
	public TweenColor[] tweenColorItems = new TweenColor[8];
	private Vector3 _loadingBarMiddleLocation = new Vector3(0, 0, -1f);

	public float TimeBetweenAnimation = 0.3f;
	
	void Start()
	{
		GameObject loadingLabel = EB.Util.GetObjectExactMatch(gameObject, "Label_Loading");
		_loadingLabel = loadingLabel.GetComponent<UILabel>();
		GameObject tipLabel = EB.Util.GetObjectExactMatch(gameObject, "Label_Tip");
		_tipLabel = tipLabel.GetComponent<UILabel>();
		_loadingBar = EB.Util.GetObjectExactMatch(gameObject, "LoadingAnimated");
		_privetorLogo = EB.Util.GetObjectExactMatch(gameObject, "Texture_Privetor");
		_bg = EB.Util.GetObjectExactMatch(gameObject, "wheel_bg");
		_tipBG = EB.Util.GetObjectExactMatch(gameObject, "tip_bg");
		startTime = Time.time;
		doClose = false;
		// The overlay starts hidden until Show(true) is called.
		NGUITools.SetActive(gameObject, false);
	}

	public void Show(bool show)
	{
		if (show)
		{
			// always reset text to "Loading..." so that the loading
			// UI doesn't say something ambiguous if we resurface in the
			// middle of something that really wants to do loading.
			_loadingLabel.text = "ID_UI_LOADING";
			_loadingLabel.MarkAsChanged();

			// ToggleLoadingScreenGameObjs and the tip check both read FirstLoadingScreenDisplayed
			// before it is set to true further down. The first show therefore gets the first-run
			// layout and no tip.
			ToggleLoadingScreenGameObjs();
			startTime = Time.time;
			NGUITools.SetActive(gameObject, show);
			doClose = false;

			var tip = LoadingTipDB.GetRandomLocalizedTip();
			
			// Only show the tip after the first time to avoid the awkward moment of staring a high funk loading screen.
			bool showTips = !string.IsNullOrEmpty(tip) && Setup.Instance.FirstLoadingScreenDisplayed;

			_tipLabel.text = showTips ? tip : String.Empty;
			_tipBG.SetActive(showTips);
			
			Setup.Instance.FirstLoadingScreenDisplayed = true;
		}
		else
		{
			// Closing is deferred to Update so that the overlay stays up for at least the minimum
			// time.
			doClose = true;
		}
	}
	
	void OnEnable()
	{
		StartCoroutine("GlowAnimation");
	}
	
	void OnDisable()
	{
		// Stopping the loop by name and setting every sprite's alpha to 0 makes the next OnEnable
		// start from fully dark sprites.
		StopCoroutine("GlowAnimation");
		SetAlphaBack();
	}

	void SetAlphaBack()
	{
		foreach(var t in tweenColorItems)
		{
			t.enabled = false;
			if(t.gameObject != null)
			{
				UISprite sp = EB.Util.FindComponent<UISprite>(t.gameObject);
				if(sp != null)
				{
					Color endAlpha = sp.color;
					endAlpha.a = 0f;
					sp.color = endAlpha;
				}
			}
		}
	}
	
	/// <summary>
	/// Plays each color tween forward, one after another with TimeBetweenAnimation between them,
	/// then reverses them in the same order, and repeats. With eight items and a 0.3 s gap, one
	/// full cycle takes 4.8 s.
	/// </summary>
	IEnumerator GlowAnimation()
	{
		while( true )
        {
			foreach(var tween in tweenColorItems)
			{
                if(!tween.enabled)
                    tween.enabled = true;

			    tween.Play(true);
				
				yield return new WaitForSeconds(TimeBetweenAnimation);
			}

			foreach (var tween in tweenColorItems)
			{
				tween.Play(false);

				yield return new WaitForSeconds(TimeBetweenAnimation);
			}

		}
	}
	
	/// <summary>
	/// On the first display, the bar is anchored, scaled to 0.75 and shown with the logo but
	/// without the loading text. On later displays, the bar is unanchored, full-size and centred,
	/// and shown with the text but without the logo.
	/// </summary>
	private void ToggleLoadingScreenGameObjs()
	{
		if (!Setup.Instance.FirstLoadingScreenDisplayed )
		{
			//LoadingBar
			_loadingBar.GetComponent<UIAnchor>().enabled = true;
			_loadingBar.GetComponent<UIAnchor>().relativeOffset = new Vector2(-75, 75);
			_loadingBar.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
			NGUITools.SetActive(_loadingLabel.gameObject, false);
			NGUITools.SetActive(_privetorLogo, true);
		}
		else
		{
			_loadingBar.transform.localScale = Vector3.one;
			_loadingBar.GetComponent<UIAnchor>().enabled = false;
			_loadingBar.transform.localPosition = _loadingBarMiddleLocation;
			NGUITools.SetActive(_loadingLabel.gameObject, true);
			NGUITools.SetActive(_privetorLogo, false);
		}
	}

	void Update()
	{
		// For example, with a minimum of 1.0 s, a show at t = 5 and a close request at t = 5.2,
		// the overlay closes on the first frame after t = 6.0. It then fires the
		// OnLoadScreenClosed sequence event.
		if (doClose && Time.time - startTime > Tuning.Instance.MinLoadingScreenTime)
		{
			doClose = false;
			NGUITools.SetActive(gameObject, false);
			EB.Sequence.Component.Activate(gameObject, "OnLoadScreenClosed", typeof(SequenceEvent_GameEvent));
		}
	}
}
