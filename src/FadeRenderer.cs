using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Time = UnityEngine.Time;
using EB;

// See AnimateText.cs as a reference
public class FadeRenderer : MonoBehaviour
{

	/// <summary>
	/// One pending or running colour fade on the material of a GameObject's renderer.
	/// </summary>
	public class FadeRendererColor
	{
		public GameObject go;

		public Color startValue;
		public Color currentValue;
		public Color endValue;

		public float startTime;
		public float realStartTime;
		public float currentTime;
		public float endTime;
		public float realEndTime;
		public EZAnimation.EASING_TYPE easing;
		
		public bool useRealTime = false;
		
		// Immediately ends this animation
		public void End()
		{
			currentValue = endValue;
			// Applies the final colour before removal. No finished callback exists in this class.
			UpdateRenderer(this);
			animationList.Remove(this);
		}
	}

	private static GameObject _fadeRendererGameObject = null;

	// A static list of all texture animations created
	// Useful if you'd like to modify existing animations
	public static ArrayList animationList = new ArrayList();

	/// <summary>
	/// Uses game time only. realStartTime and realEndTime stay zero, so useRealTime must not be set
	/// on an animation made this way.
	/// </summary>
	public static FadeRendererColor Do(GameObject go, Color startValue, Color endValue, float duration, float delay = 0f)
	{
		if (_fadeRendererGameObject == null)
		{
			_fadeRendererGameObject = new GameObject("FadeRenderer");
			_fadeRendererGameObject.AddComponent<FadeRenderer>();
		}

		FadeRendererColor newAnim = new FadeRendererColor();
		newAnim.go = go;
		newAnim.startValue = startValue;
		newAnim.currentValue = startValue;
		newAnim.endValue = endValue;
		newAnim.startTime = Time.time + delay;
		newAnim.endTime = newAnim.startTime + duration;

		animationList.Add(newAnim);

		return newAnim;
	}
	
	public static FadeRendererColor Do(GameObject go, Color startValue, Color endValue, float duration, float delay, bool useRealTime)
	{
		if (_fadeRendererGameObject == null)
		{
			_fadeRendererGameObject = new GameObject("FadeRenderer");
			_fadeRendererGameObject.AddComponent<FadeRenderer>();
		}

		FadeRendererColor newAnim = new FadeRendererColor();
		newAnim.go = go;
		newAnim.startValue = startValue;
		newAnim.currentValue = startValue;
		newAnim.endValue = endValue;
		newAnim.startTime = Time.time + delay;
		// Both clocks are filled in so the useRealTime flag alone decides which pair Update reads.
		// Real time keeps running while Time.timeScale is zero.
		newAnim.realStartTime = Time.realtimeSinceStartup + delay;
		newAnim.endTime = newAnim.startTime + duration;
		newAnim.realEndTime = newAnim.realStartTime + duration;
		
		newAnim.useRealTime = useRealTime;

		animationList.Add(newAnim);

		return newAnim;
	}
	
	void Update()
	{
		// As in AnimateText, each removal breaks out of the loop to avoid changing the list during
		// enumeration. Only one animation ends per frame.
		foreach (FadeRendererColor item in animationList)
		{
			if (item != null)
			{
				// If object has been destroyed
				if (item.go == null)
				{
					animationList.Remove(item);
					break;
				}
				// Targets with no renderer or material are dropped rather than faded.
				if (item.go.renderer == null)
				{
					animationList.Remove(item);
					break;
				}
				if (item.go.renderer.material == null)
				{
					animationList.Remove(item);
					break;
				}
				
				// Choose to determine the time by time.time or time.realtimesinceStartup, real time will still produce the same in game time regardless of the game speed
				// defaults to using Time.time
				if(item.useRealTime == true)
				{
					// If animation is over:
					if(Time.realtimeSinceStartup > item.realEndTime)
					{
						// Make sure to set value to the end value
						item.currentValue = item.endValue;
						
						UpdateRenderer(item);
						
						animationList.Remove(item);
						break;
					}
					// If animation is not over yet:
					if(Time.realtimeSinceStartup > item.realStartTime)
					{
						float lerpValue = (Time.realtimeSinceStartup - item.realStartTime) / (item.realEndTime - item.realStartTime);
						
						item.currentValue = Color.Lerp(item.startValue, item.endValue, lerpValue);
						
						UpdateRenderer(item);
					}
				}
				else
				{
					// If animation is over:
					if (Time.time > item.endTime)
					{
						// Make sure to set value to the end value
						item.currentValue = item.endValue;
						
						UpdateRenderer(item);
						
						animationList.Remove(item);
						break;
					}
					// If animation is not over yet:
					if (Time.time > item.startTime)
					{
						float lerpValue = (Time.time - item.startTime) / (item.endTime - item.startTime);
						
						item.currentValue = Color.Lerp(item.startValue, item.endValue, lerpValue);
						
						UpdateRenderer(item);
					}
					
				}
			}
		}
	}
	
	/// <summary>
	/// Writes only to the first of _Color, _TintColor or _MainColor that the shader exposes. If it
	/// has none of them, nothing changes.
	/// </summary>
	private static void UpdateRenderer(FadeRendererColor theAnim)
	{
		// Set the color on the material
		if(theAnim.go.renderer.material.HasProperty("_Color"))
		{
			theAnim.go.renderer.material.SetColor("_Color", theAnim.currentValue);
		}
		else if(theAnim.go.renderer.material.HasProperty("_TintColor"))
		{
			theAnim.go.renderer.material.SetColor("_TintColor", theAnim.currentValue);
		}
		else if(theAnim.go.renderer.material.HasProperty("_MainColor"))
		{
			theAnim.go.renderer.material.SetColor("_MainColor", theAnim.currentValue);
		}
	}
}
