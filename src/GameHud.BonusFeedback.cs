/*
 * Runs the HUD's bonus banner from appearance to exit. The main coroutine resets every banner part
 * to a fixed layout and plays a staggered intro of scale, position and fade animations, with one
 * of two label-blink coroutines running beside it, and then plays an outro. When stayOn is true it
 * holds the banner until _showBonusFeedback is cleared by other code. Depending on
 * _awardDriftBonus it then records _bonusAmt or 0 in the local player's DriftBonuses. The blink
 * coroutines are started and stopped by string name, because Unity's StopCoroutine(string) only
 * finds coroutines started with the string overload. CloseBonusFeedbackLbl cuts the sequence short
 * through the coroutine stored in _bonusFeedbackCoroutine, and a separate small label is shown or
 * collapsed to zero scale.
 */
using System.Collections;
using UnityEngine;

public partial class GameHud : MonoBehaviour
{
	/// <summary>
	/// Plays one banner: amt becomes the whole number shown, color is the background tint and also
	/// picks the highlight set, and stayOn chooses between a timed display and a hold released
	/// through _showBonusFeedback.
	/// </summary>
	IEnumerator AnimateBonusFeedbackCoroutine( float amt, Color color, bool stayOn )
	{
		// If any of the seven parts is missing, the coroutine ends before setting any flag, so
		// nothing is shown and _animatingBonusFeedback keeps its previous value.
		if( _bonusFeedbackBG == null ||
			_bonusFeedbackAmountLbl == null ||
			_bonusFeedbackLbl == null ||
			_bonusFeedbackCoin == null ||
			_bonusFeedbackAdditive == null ||
			_bonusFeedbackEdgeTop == null ||
			_bonusFeedbackEdgeBottom == null )
		{
			yield break;
		}
		
		_animatingBonusFeedback = true;
		
		// In stayOn mode other code clears this to end the hold; it is read after the first 0.3 s
		// wait and in the polling loop below.
		_showBonusFeedback = stayOn;
		
		if( _bonusFeedbackBG.GetComponent<TweenColor>() != null )
		{
			Destroy( _bonusFeedbackBG.GetComponent<TweenColor>() );
		}
		
		// Close deactivates every part, so each run turns all seven back on before laying them
		// out.
		_bonusFeedbackBG.gameObject.SetActive( true );
		_bonusFeedbackAmountLbl.gameObject.SetActive( true );
		_bonusFeedbackLbl.gameObject.SetActive( true );
		_bonusFeedbackCoin.gameObject.SetActive( true );
		_bonusFeedbackAdditive.gameObject.SetActive( true );
		_bonusFeedbackEdgeTop.gameObject.SetActive( true );
		_bonusFeedbackEdgeBottom.gameObject.SetActive( true );
		
		// The cast truncates toward zero, so 12.9 shows as 12 and -0.5 as 0; the stored value is
		// also what gets added to DriftBonuses later.
		_bonusAmt = (int)amt;
		_bonusFeedbackAmountLbl.text = _bonusAmt.ToString();
		_bonusFeedbackBG.color = color;
				
		// The highlight is chosen only when color matches one of the five grade colors; for any
		// other color, the edges and the additive material keep whatever tint they had before.
		if( color == _perfect )
		{
			_bonusFeedbackEdgeTop.color = _perfectHighlight;
			_bonusFeedbackEdgeBottom.color = _perfectHighlight;
			_bonusFeedbackAdditive.renderer.material.color = _perfectHighlight;
		}
		else if( color == _great )
		{
			_bonusFeedbackEdgeTop.color = _greatHighlight;
			_bonusFeedbackEdgeBottom.color = _greatHighlight;
			_bonusFeedbackAdditive.renderer.material.color = _greatHighlight;
		}
		else if( color == _good )
		{
			_bonusFeedbackEdgeTop.color = _goodHighlight;
			_bonusFeedbackEdgeBottom.color = _goodHighlight;
			_bonusFeedbackAdditive.renderer.material.color = _goodHighlight;
		}
		else if( color == _early )
		{
			_bonusFeedbackEdgeTop.color = _earlyHighlight;
			_bonusFeedbackEdgeBottom.color = _earlyHighlight;
			_bonusFeedbackAdditive.renderer.material.color = _earlyHighlight;
		}
		else if( color == _miss )
		{
			_bonusFeedbackEdgeTop.color = _missHighlight;
			_bonusFeedbackEdgeBottom.color = _missHighlight;
			_bonusFeedbackAdditive.renderer.material.color = _missHighlight;
		}
		
		// Start scales: the background is five times its original width, the edges twice, and the
		// coin three times in x and y; the labels and additive are reset to their originals so an
		// earlier outro's changes do not carry over.
		_bonusFeedbackBG.transform.localScale = Vector3.Scale( _bonusFeedbackBGOrigScale, new Vector3( 5, 1, 1 ) );
		_bonusFeedbackEdgeTop.transform.localScale = Vector3.Scale( _bonusFeedbackEdgeTopOrigScale, new Vector3( 2, 1, 1 ) );
		_bonusFeedbackEdgeBottom.transform.localScale = Vector3.Scale( _bonusFeedbackEdgeBottomOrigScale, new Vector3( 2, 1, 1 ) );
		_bonusFeedbackCoin.transform.localScale = Vector3.Scale( _bonusFeedbackCoinOrigScale, new Vector3( 3.0f, 3.0f, 1.0f ) );
		_bonusFeedbackAmountLbl.transform.localScale = _bonusFeedbackAmountLblOrigScale;
		_bonusFeedbackLbl.transform.localScale = _bonusFeedbackLblOrigScale;
		_bonusFeedbackAdditive.transform.localScale = _bonusFeedbackAdditiveOrigScale;
		
		_bonusFeedbackBG.color = new Color( _bonusFeedbackBG.color.r, _bonusFeedbackBG.color.g, _bonusFeedbackBG.color.b, 1.0f );
		_bonusFeedbackEdgeTop.color = new Color( _bonusFeedbackEdgeTop.color.r, _bonusFeedbackEdgeTop.color.g, _bonusFeedbackEdgeTop.color.b, 0.0f );
		_bonusFeedbackEdgeBottom.color = new Color( _bonusFeedbackEdgeBottom.color.r, _bonusFeedbackEdgeBottom.color.g, _bonusFeedbackEdgeBottom.color.b, 0.0f );
		_bonusFeedbackCoin.color = new Color( _bonusFeedbackCoin.color.r, _bonusFeedbackCoin.color.g, _bonusFeedbackCoin.color.b, 0.0f );
		_bonusFeedbackAmountLbl.color = new Color( _bonusFeedbackAmountLbl.color.r, _bonusFeedbackAmountLbl.color.g, _bonusFeedbackAmountLbl.color.b, 0.0f );
		_bonusFeedbackLbl.color = new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 0.0f );
		
		// Fixed local layout: the edges start off to the sides at x = +360 and x = -360 and slide
		// to x = 0 in the intro animations below.
		_bonusFeedbackBG.transform.localPosition = new Vector3( 0, 97, 0 );
		_bonusFeedbackEdgeTop.transform.localPosition = new Vector3( 360, 118, -1);
		_bonusFeedbackEdgeBottom.transform.localPosition = new Vector3( -360, 75, -1 );
		_bonusFeedbackCoin.transform.localPosition = new Vector3( 0, 97, -1 );
		_bonusFeedbackAmountLbl.transform.localPosition = new Vector3( 29, 100, -1 );
		_bonusFeedbackLbl.transform.localPosition = new Vector3( -29, 100, -1 );
		_bonusFeedbackAdditive.transform.localPosition = new Vector3( 0, 97, -40 );
		
		// Staggered intro: the background first scales to 364 by 64, then a later By-mode call
		// uses 1.2 times its original width; the coin bounces back to its original scale, and the
		// edges shrink back to theirs.
		AnimateScale.Do( _bonusFeedbackBG.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( 364.0f, 64.0f, 1.0f ), new EZAnimation.Interpolator( EZAnimation.sinusInOut ), 0.3f, 0.0f );
		AnimateScale.Do( _bonusFeedbackBG.gameObject, EZAnimation.ANIM_MODE.By, new Vector3( 364.0f, 64.0f, 1.0f ), Vector3.Scale( _bonusFeedbackBGOrigScale, new Vector3( 1.2f, 1.0f, 1.0f ) ), new EZAnimation.Interpolator( EZAnimation.sinusInOut ), 1.0f, 0.5f );
		AnimateScale.Do( _bonusFeedbackCoin.gameObject, EZAnimation.ANIM_MODE.To, _bonusFeedbackCoinOrigScale, new EZAnimation.Interpolator( EZAnimation.bounceOut ), 0.5f, 0.3f );
		AnimateScale.Do( _bonusFeedbackEdgeTop.gameObject, EZAnimation.ANIM_MODE.To, _bonusFeedbackEdgeTopOrigScale, new EZAnimation.Interpolator( EZAnimation.linear ), 0.5f, 0.3f );
		AnimateScale.Do( _bonusFeedbackEdgeBottom.gameObject, EZAnimation.ANIM_MODE.To, _bonusFeedbackEdgeBottomOrigScale, new EZAnimation.Interpolator( EZAnimation.linear ), 0.5f, 0.3f );
		
		AnimatePosition.Do( _bonusFeedbackEdgeTop.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( 0.0f, 118f, -1f ), new EZAnimation.Interpolator( EZAnimation.backOut ), 0.5f, 0.3f );
		AnimatePosition.Do( _bonusFeedbackEdgeBottom.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( 0.0f, 75f, -1f ), new EZAnimation.Interpolator( EZAnimation.backOut ), 0.5f, 0.3f );
		
		// After sliding in, both edges get a slow quadratic By-mode move with an offset of -30 in
		// x.
		AnimatePosition.Do( _bonusFeedbackEdgeTop.gameObject, EZAnimation.ANIM_MODE.By, new Vector3( 0.0f, 118f, -1f ), new Vector3( -30f, 118f, -1f ), new EZAnimation.Interpolator( EZAnimation.quadraticOut ), 2.0f, 0.8f );
		AnimatePosition.Do( _bonusFeedbackEdgeBottom.gameObject, EZAnimation.ANIM_MODE.By, new Vector3( 0.0f, 75f, -1f ), new Vector3( -30f, 75f, -1f ), new EZAnimation.Interpolator( EZAnimation.quadraticOut ), 2.0f, 0.8f );
		
		FadeRenderer.Do( _bonusFeedbackAdditive, new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.0f ), new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 1.0f ), 0.1f, 0.0f );
		FadeRenderer.Do( _bonusFeedbackAdditive, new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.0f ), new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.2f ), 0.1f, 0.1f );
		FadeRenderer.Do( _bonusFeedbackAdditive, new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.0f ), new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 1.0f ), 0.1f, 0.2f );
		FadeRenderer.Do( _bonusFeedbackAdditive, new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.0f ), new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.2f ), 0.1f, 0.3f );
		
		// A timed banner blinks for a count set by _feedbackTotalDisplayTime; a held banner blinks
		// until one of the stops below.
		if( !stayOn )
		{
			StartCoroutine( "BlinkBonusLabels" );
		}
		else
		{
			StartCoroutine( "BlinkBonusLabelsUntilStopped" );
		}
		
		// If the hold was released during this wait, blinking stops and the coroutine ends without
		// an outro: the parts stay active, nothing is added to DriftBonuses, and both flags keep
		// their values.
		yield return new WaitForSeconds( 0.3f );
		
		if( stayOn &&  !_showBonusFeedback )
		{
			StopCoroutine( "BlinkBonusLabelsUntilStopped" );
			yield break;
		}
		
		TweenColor.Begin( _bonusFeedbackCoin.gameObject, 0.5f, new Color( _bonusFeedbackCoin.color.r, _bonusFeedbackCoin.color.g, _bonusFeedbackCoin.color.b, 1.0f ) );
		
		TweenColor.Begin( _bonusFeedbackEdgeTop.gameObject, 0.25f, new Color( _bonusFeedbackEdgeTop.color.r, _bonusFeedbackEdgeTop.color.g, _bonusFeedbackEdgeTop.color.b, 1.0f ) );
		TweenColor.Begin( _bonusFeedbackEdgeBottom.gameObject, 0.25f, new Color( _bonusFeedbackEdgeBottom.color.r, _bonusFeedbackEdgeBottom.color.g, _bonusFeedbackEdgeBottom.color.b, 1.0f ) );
		
		bool driftBonus = false;
		
		if( stayOn )
		{
			driftBonus = true;
			
			// Polls once per frame; the hold lasts exactly as long as other code leaves
			// _showBonusFeedback true.
			while( _showBonusFeedback )
			{
				yield return new WaitForEndOfFrame();
			}
			
			_canDisplayNewMessage = true;
			
			// When the bonus is awarded, its amount is recorded and the outro plays after 0.25 s.
			// Otherwise 0 is recorded, both blinkers stop, and the coroutine ends with the banner
			// still showing. Each hold that reaches this point adds exactly one entry.
			if( _awardDriftBonus )
			{
				_callBackHudManager._localPlayerController.DriftBonuses.Add( _bonusAmt );
				yield return new WaitForSeconds( 0.25f );
			}
			else
			{
				StopCoroutine( "BlinkBonusLabels" );
				StopCoroutine( "BlinkBonusLabelsUntilStopped" );
				
				_callBackHudManager._localPlayerController.DriftBonuses.Add( 0 );
				yield break;
			}
		}
		
		if( !driftBonus )
		{
			// Example: with _feedbackTotalDisplayTime = 2, this waits 1.6 s after the 0.3 s intro.
			// BlinkBonusLabels was scheduled for 10 cycles of 0.2 s, so the stop below cuts it off
			// partway.
			yield return new WaitForSeconds( _feedbackTotalDisplayTime * 0.8f );
		}
		
		// Both are stopped because either one may be running, depending on stayOn.
		StopCoroutine("BlinkBonusLabels");
		StopCoroutine("BlinkBonusLabelsUntilStopped");
		
		FadeRenderer.Do( _bonusFeedbackAdditive, new Color(_bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.2f ), new Color( _bonusFeedbackAdditive.renderer.material.color.r, _bonusFeedbackAdditive.renderer.material.color.g, _bonusFeedbackAdditive.renderer.material.color.b, 0.0f ) , 0.1f, 0.0f );
		
		// Outro: the top edge exits left to x = -300 and the bottom edge right to x = +300, the
		// coin and labels rise to y = 140, and the background collapses to zero height at three
		// times its width.
		AnimatePosition.Do( _bonusFeedbackEdgeTop.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( -300.0f, 97.0f, 0.0f ), new EZAnimation.Interpolator( EZAnimation.quarticOut ), 0.25f, 0.2f );
		AnimatePosition.Do( _bonusFeedbackEdgeBottom.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( 300.0f, 97.0f, 0.0f ), new EZAnimation.Interpolator( EZAnimation.quarticOut ), 0.25f, 0.2f );
		AnimatePosition.Do( _bonusFeedbackCoin.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( 0.0f, 140.0f, 0.0f ), new EZAnimation.Interpolator( EZAnimation.quarticOut ), 0.25f, 0.2f );
		AnimatePosition.Do( _bonusFeedbackLbl.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( -29.0f, 140.0f, -1.0f ), new EZAnimation.Interpolator( EZAnimation.quarticOut ), 0.25f, 0.2f );
		AnimatePosition.Do( _bonusFeedbackAmountLbl.gameObject, EZAnimation.ANIM_MODE.To, new Vector3( 29.0f, 140.0f, -1.0f ), new EZAnimation.Interpolator( EZAnimation.quarticOut ), 0.25f, 0.2f );
		
		AnimateScale.Do( _bonusFeedbackBG.gameObject, EZAnimation.ANIM_MODE.To, Vector3.Scale( _bonusFeedbackBGOrigScale, new Vector3( 3.0f, 0.0f, 1.0f ) ), new EZAnimation.Interpolator( EZAnimation.sinusInOut ), 0.25f, 0.2f );
		
		TweenColor.Begin( _bonusFeedbackEdgeTop.gameObject, 0.25f, new Color( _bonusFeedbackEdgeTop.color.r, _bonusFeedbackEdgeTop.color.g, _bonusFeedbackEdgeTop.color.b, 0.0f ) );
		TweenColor.Begin( _bonusFeedbackEdgeBottom.gameObject, 0.25f, new Color( _bonusFeedbackEdgeBottom.color.r, _bonusFeedbackEdgeBottom.color.g, _bonusFeedbackEdgeBottom.color.b, 0.0f ) );
		
		// The background, coin and labels fade only after this 0.2 s gap, so they start fading as
		// their moves end.
		yield return new WaitForSeconds( 0.2f );
		
		TweenColor.Begin( _bonusFeedbackBG.gameObject, 0.25f, new Color( _bonusFeedbackBG.color.r, _bonusFeedbackBG.color.g, _bonusFeedbackBG.color.b, 0.0f ) );
		TweenColor.Begin( _bonusFeedbackCoin.gameObject, 0.25f, new Color( _bonusFeedbackCoin.color.r, _bonusFeedbackCoin.color.g, _bonusFeedbackCoin.color.b, 0.0f ) );
		TweenColor.Begin( _bonusFeedbackLbl.gameObject, 0.25f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 0.0f ) );
		TweenColor.Begin( _bonusFeedbackAmountLbl.gameObject, 0.25f, new Color( _bonusFeedbackAmountLbl.color.r, _bonusFeedbackAmountLbl.color.g, _bonusFeedbackAmountLbl.color.b, 0.0f ) );
		
		// Waits for the 0.25 s fades to finish before allowing a new message; the parts stay
		// active but transparent until the next run or Close.
		yield return new WaitForSeconds( 0.25f );
		
		_canDisplayNewMessage = true;
		_animatingBonusFeedback = false;
	}
	
	/// <summary>
	/// Each cycle is 0.2 s, so totalBlinks = display time × 5 makes blinking last about the display
	/// time; for example, 3.0 gives 15 cycles, or 3 s. A value below 0.2 gives no cycles.
	/// </summary>
	IEnumerator BlinkBonusLabels()
	{
		int totalBlinks = (int)( _feedbackTotalDisplayTime * 5.0f );
		
		for( int i = 0; i < totalBlinks; i++ )
		{
			// If a label is missing, neither branch yields, so the remaining iterations all run
			// within the same frame.
			if( _bonusFeedbackLbl != null && _bonusFeedbackAmountLbl != null )
			{	
				TweenColor.Begin( _bonusFeedbackLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 0.7f ) );
				// The amount label's target RGB is read from _bonusFeedbackLbl, so both labels end
				// each tween with that label's tint at alpha 0.7, and later at 1.0.
				TweenColor.Begin( _bonusFeedbackAmountLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 0.7f ) );
				
				yield return new WaitForSeconds( 0.1f );
			}
			
			if( _bonusFeedbackLbl != null && _bonusFeedbackAmountLbl != null )
			{	
				TweenColor.Begin( _bonusFeedbackLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 1.0f ) );
				TweenColor.Begin( _bonusFeedbackAmountLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 1.0f ) );
				
				yield return new WaitForSeconds( 0.1f );
			}
		}
	}
	
	/// <summary>
	/// Runs with no exit of its own; only the by-name StopCoroutine calls in the main coroutine end
	/// it.
	/// </summary>
	IEnumerator BlinkBonusLabelsUntilStopped()
	{
		while( true )
		{
			if( _bonusFeedbackLbl != null && _bonusFeedbackAmountLbl != null )
			{	
				TweenColor.Begin( _bonusFeedbackLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 0.7f ) );
				TweenColor.Begin( _bonusFeedbackAmountLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 0.7f ) );
				
				yield return new WaitForSeconds( 0.1f );
			}
			
			if( _bonusFeedbackLbl != null && _bonusFeedbackAmountLbl != null )
			{	
				TweenColor.Begin( _bonusFeedbackLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 1.0f ) );
				TweenColor.Begin( _bonusFeedbackAmountLbl.gameObject, 0.1f, new Color( _bonusFeedbackLbl.color.r, _bonusFeedbackLbl.color.g, _bonusFeedbackLbl.color.b, 1.0f ) );
				
				yield return new WaitForSeconds( 0.1f );
			}
		}
	}
	
	/// <summary>
	/// Hides the banner at once by deactivating every part, and stops its animation.
	/// </summary>
	public void CloseBonusFeedbackLbl()
	{
		// Does nothing unless a banner run has set the flag. Stopping relies on
		// _bonusFeedbackCoroutine holding the running coroutine, and deactivating the parts hides
		// the banner at once without waiting for an outro.
		if( _animatingBonusFeedback )
		{
			StopCoroutine(_bonusFeedbackCoroutine);
			StopCoroutine("BlinkBonusLabels");
			
			_bonusFeedbackBG.gameObject.SetActive( false );
			_bonusFeedbackAmountLbl.gameObject.SetActive( false );
			_bonusFeedbackLbl.gameObject.SetActive( false );
			_bonusFeedbackCoin.gameObject.SetActive( false );
			_bonusFeedbackAdditive.gameObject.SetActive( false );
			_bonusFeedbackEdgeTop.gameObject.SetActive( false );
			_bonusFeedbackEdgeBottom.gameObject.SetActive( false );
			
			_animatingBonusFeedback = false;
		}
	}
	
	/// <summary>
	/// Shows or clears the small feedback label. It does nothing if any of its three parts is
	/// missing.
	/// </summary>
	void AnimateFeedbackSmallLbl( string message, Color color )
	{
		if( _feedbackColorBar_Small == null ||
			_feedbackText_Small == null ||
			_feedbackGreyBar_Small == null )
		{
			return;
		}
		
		// An empty message hides the label by scaling all three parts to zero while leaving them
		// active; a null message is not equal to string.Empty, so it takes the show branch.
		if( message == string.Empty )
		{
			_feedbackColorBar_Small.transform.localScale = Vector3.zero;
			_feedbackText_Small.transform.localScale = Vector3.zero;
			_feedbackGreyBar_Small.transform.localScale = Vector3.zero;
		}
		else
		{
			_feedbackText_Small.text = message;
			
			// The text is always reset to white, and only the colored bar takes the given color.
			// The parts are then scaled back to their stored originals, which undoes an earlier
			// zero-scale hide.
			_feedbackText_Small.color = Color.white;
			_feedbackColorBar_Small.color = color;
			
			_feedbackColorBar_Small.transform.localScale = _feedbackColorBarOrigScale_Small;
			_feedbackText_Small.transform.localScale = _feedbackTextOrigScale_Small;
			_feedbackGreyBar_Small.transform.localScale = _feedbackGreyBarOrigScale_Small;
		}
	}
}
