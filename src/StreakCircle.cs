/*
 * Draws one streak marker. Init shows the win or loss flag and arrow, tints the widgets and, when
 * glow is on, starts two radar circles pulsing. Each pulse grows a circle from zero toward its
 * authored scale while fading it, then hides it for _pulseDelay before repeating. The outer circle
 * starts _pulseDelay after the inner one.
 */
using UnityEngine;

public class StreakCircle : MonoBehaviour
{
	public enum State
	{
		Win,
		Loss,
		Neutral
	}

	public UISprite[] _radarCircles;
	public float _pulseTime = 2.0f;
	public float _pulseDelay = 0.25f;
	private float _timer0;
	private float _timer1;
	
	private float[] initialScale;
	
	/// <summary>
	/// Must run before the pulse coroutines, which read initialScale; Init itself is the only place
	/// that starts them. Neutral hides the arrow and both flags.
	/// </summary>
	public void Init(State state, Color col, bool showGlow)
	{
		GameObject arrow = EB.Util.GetObjectExactMatch(gameObject, "arrow");
		if (arrow != null)
		{
			NGUITools.SetActive(arrow, state == State.Loss);
		}
		
		GameObject flagLost = EB.Util.GetObjectExactMatch(gameObject, "flag_lost");
		if (flagLost != null)
		{
			NGUITools.SetActive(flagLost, state == State.Loss);
		}
		
		GameObject flagWon = EB.Util.GetObjectExactMatch(gameObject, "flag_won");
		if (flagWon != null)
		{
			NGUITools.SetActive(flagWon, state == State.Win);
		}
		
		GameObject Glows = EB.Util.GetObjectExactMatch(gameObject, "Glows");
		if (Glows != null)
		{
			NGUITools.SetActive(Glows, showGlow);
		}
		
		GameObject front = EB.Util.GetObjectExactMatch(gameObject, "front");
		if (front != null)
		{
			EB.UIUtils.SetWidgetColor(front, col);
		}
		
		
		foreach(var sprite in _radarCircles)
		{
			if (sprite != null)
			{
				// Alpha is saved and restored because assigning color also overwrites it.
				float alpha = sprite.alpha;
				sprite.color = col;
				sprite.alpha = alpha;
			}
		}
		
		initialScale = new float[_radarCircles.Length];
		
		for(int i = 0; i < _radarCircles.Length; i++)
		{
			if (_radarCircles[i] != null)
			{
				// The authored x scale becomes the pulse's full size, and the circle starts
				// collapsed to zero.
				initialScale[i] = _radarCircles[i].transform.localScale.x;
                _radarCircles[i].transform.localScale = new Vector3(0, 0, 1);
			}
		}
		ShowPersonalBest(false, col);
		
		if(showGlow)
		{
			StartCoroutine("UpdateOuterPulse");
			StartCoroutine("UpdateInnerPulse");
		}
	}
	
	public void ShowPersonalBest(bool show, Color col)
	{
		GameObject personal = EB.Util.GetObjectExactMatch(gameObject, "best");
		if (personal != null)
		{
			NGUITools.SetActive(personal, show);
			if(show)
			{
				GameObject front = EB.Util.GetObjectExactMatch(gameObject, "front");
				EB.UIUtils.SetWidgetColor(front, col);
				GameObject back = EB.Util.GetObjectExactMatch(personal, "back");
				EB.UIUtils.SetWidgetColor(back, col);
			}
		}
	}
	
	/// <summary>
	/// Advances by the fixed time step. x is the position within the pulse, and timer wraps at
	/// _pulseTime + _pulseDelay. With 2 and 0.25, timer 0.5 gives alpha 0.5 at half scale, and from
	/// 2.0 to 2.25 the circle sits at scale zero.
	/// </summary>
	void UpdatePulse(ref float timer, UISprite pulseSprite, float initialScale)
	{
		timer += Time.fixedDeltaTime;
		float x = timer%_pulseTime;
		timer = timer%(_pulseTime+_pulseDelay);
		if (pulseSprite != null)
		{
			if(timer/_pulseTime > 1)
			{
                pulseSprite.transform.localScale = new Vector3(0, 0, 1);
			}
			else
			{
				pulseSprite.color = new Color(pulseSprite.color.r, pulseSprite.color.g, pulseSprite.color.b, 1-x);
				float target = initialScale*x;
				pulseSprite.transform.localScale = new Vector3(target, target, 1.0f);
			}
		}
	}
	
	System.Collections.IEnumerator UpdateOuterPulse()
	{
		yield return new WaitForSeconds(_pulseDelay);
		if (_radarCircles.Length > 1 && _radarCircles[1] != null)
		{
			// Runs one step per fixed update for as long as the coroutine lives. Index 1 is the
			// outer circle and index 0 the inner.
			while(true)
			{
				UpdatePulse(ref _timer1, _radarCircles[1], initialScale[1]);	
				yield return new WaitForFixedUpdate();
			}
		}
	}
	
	System.Collections.IEnumerator UpdateInnerPulse()
	{
		if (_radarCircles.Length > 0 && _radarCircles[0] != null)
		{
			while(true)
			{
				UpdatePulse(ref _timer0, _radarCircles[0], initialScale[0]);	
				yield return new WaitForFixedUpdate();
			}
		}
	}
}
