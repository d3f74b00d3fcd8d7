/*
 * Drives one or two sliced-sprite progress bars by animating their x scale through
 * AnimateProgressBar. It keeps the last requested value of each bar, so repeated requests are
 * skipped and a running animation is finished before a new one starts. Values are shifted by
 * startOffset before they reach the animation, and the second bar can be placed at the end of the
 * first.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    public UISlicedSprite _firstBarSprite;
    public UISlicedSprite _secondBarSprite;

    private float _firstBarCurValue = 0;
    private float _secondBarCurValue = 0;
    public AudioEmitter _emitter;
    public float startOffset = 50f;
    public float secondBarStartOffset = 34f;

    AnimateProgressBar.ProgressBarAnimation _firstBarAnim;
    AnimateProgressBar.ProgressBarAnimation _secondBarAnim;

    public void Awake()
    {
        if (_secondBarSprite != null)
	    {
            // reset the position of the second bar on start up
            _secondBarSprite.gameObject.transform.localPosition = _firstBarSprite.gameObject.transform.localPosition;
	    }  
    }

    public float FirstBarCurValue
    {
        get { return _firstBarCurValue; }
    }

    public float SecondBarCurValue
    {
        get { return _secondBarCurValue; }
    }

    public void SetFirstBarValue(float newValue, float duration, float delay, bool animate = true)
    {
        if (newValue == _firstBarCurValue)
        {
            return;
        }

        if (_firstBarAnim != null)
        {
            AnimateProgressBar.Finish(_firstBarAnim);
        }

        // Example: going from 20 to 60 with startOffset 50 animates from 70 to 110; only this bar
        // passes the audio emitter.
        _firstBarAnim = AnimateProgressBar.Do(_firstBarSprite, (_firstBarCurValue + startOffset), (newValue + startOffset), duration, delay, animate, _emitter);
        _firstBarCurValue = newValue;
    }
    
    public void SetSecondBarValue(float newValue, float duration, float delay, bool animate = true)
    {
        // Zero snaps the second bar to an x scale of zero without animation, and the equality
        // check below then returns.
        if (newValue == 0)
        {
            if (_secondBarAnim != null)
            {
                AnimateProgressBar.Finish(_secondBarAnim);
            }
            _secondBarCurValue = newValue;
            _secondBarSprite.transform.localScale = new Vector3(0, _secondBarSprite.transform.localScale.y, _secondBarSprite.transform.localScale.z);
        }

        if (newValue == _secondBarCurValue)
        {
            return;
        }

        if (_secondBarAnim != null)
        {
            AnimateProgressBar.Finish(_secondBarAnim);
        }

        _secondBarAnim = AnimateProgressBar.Do(_secondBarSprite, (_secondBarCurValue + startOffset), (newValue + startOffset), duration, delay, animate, null);
        _secondBarCurValue = newValue;
    }

    public void RepositionSecondBar(float firstBarScale)
    {
        // Example: the first bar at x -100 with scale 200 and secondBarStartOffset 34 places the
        // second bar at 66. A scale of 20 would give -114, which is clamped to -100, so the second
        // bar never starts left of the first.
        float adjustedScale = (_firstBarSprite.gameObject.transform.localPosition.x + firstBarScale) - secondBarStartOffset;
        if (adjustedScale < _firstBarSprite.gameObject.transform.localPosition.x)
        {
            adjustedScale = _firstBarSprite.gameObject.transform.localPosition.x;
        }
        _secondBarSprite.gameObject.transform.localPosition = new Vector3(adjustedScale, _secondBarSprite.gameObject.transform.localPosition.y, _secondBarSprite.gameObject.transform.localPosition.z);
    }

    public void ResetAll()
    {
        ResetFirstBar();
        ResetSecondBar();
    }

    public void ResetFirstBar()
    {
        ResetBar(ref _firstBarSprite, ref _firstBarCurValue);
    }

    public void ResetSecondBar()
    {
        ResetBar(ref _secondBarSprite, ref _secondBarCurValue);
    }

    void ResetBar(ref UISlicedSprite sprite, ref float currentValue)
    {
        // Sets the value and the x scale to zero at once without finishing any running animation
        // on that bar.
        currentValue = 0;
        sprite.transform.localScale = new Vector3(0, sprite.transform.localScale.y, sprite.transform.localScale.z);
    }

    public void OnDestroy()
    {
        AnimateProgressBar.FinishAll();
    }
}
