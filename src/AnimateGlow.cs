/*
 * Runs an endless glow sweep on a sprite that starts fully transparent: every CycleTime seconds,
 * the TweenColor fades it in while AnimatePosition slides the object along local x. Once the
 * object has left its start, the tween plays back and the object snaps home.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(TweenColor))]
public class AnimateGlow : MonoBehaviour
{
	
	public float CycleTime = 10f;
	public float GlowSpeed = .5f;
	public float FadeDuration = .5f;
	
	public float _distanceToTravel;
	
	Vector3 origPos;
	TweenColor Tweencolor;
	Vector3 PositionToMove;
	
	UISlicedSprite sprite;
	
	// Use this for initialization
	void Start () 
	{
		sprite = EB.Util.FindComponent<UISlicedSprite>(gameObject);
		sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
		origPos = transform.localPosition;
		PositionToMove = new Vector3(origPos.x + _distanceToTravel, origPos.y, origPos.z);
		Tweencolor = EB.Util.FindComponent<TweenColor>(gameObject);
		Tweencolor.enabled = false;

		StartCoroutine(AnimateButton());
	}
	
	
	IEnumerator AnimateButton()
	{
		while(true)
		{
			// The move uses ANIM_MODE.By, so this is an offset: with _distanceToTravel 30, the
			// object moves 30 units along local x from where it is.
			PositionToMove = new Vector3(_distanceToTravel, 0f, 0f);
			
			Tweencolor.duration = FadeDuration;
			
			// After a slide has begun, the next pass lands here, fades the glow out and restores
			// the position.
			if(origPos != transform.localPosition)
			{
				yield return new WaitForSeconds(FadeDuration);
				
				Tweencolor.Play(false);
				
				yield return new WaitForSeconds(1);
				
				transform.localPosition = origPos;													
			}
			else if (origPos == transform.localPosition)
			{
			    yield return new WaitForSeconds (CycleTime);
			
				if(Tweencolor.enabled == false)
				{
					Tweencolor.enabled = true;
				}
				
			    Tweencolor.Play(true);
			        
			    AnimatePosition.Do (gameObject, EZAnimation.ANIM_MODE.By, PositionToMove,new EZAnimation.Interpolator(EZAnimation.sinusInOut), GlowSpeed, 0f, null, null);								 
			}
			yield return null;
		}		
	}
}
