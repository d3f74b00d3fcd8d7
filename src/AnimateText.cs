/*
 * Animates a number shown in a UILabel from one value to another over time, with an optional
 * delay, prefix, suffix, localization id and looping sound. Do builds a TextAnimation and adds it
 * to the static animationList. On first use it also creates one hidden host GameObject carrying
 * this component. The host's Update walks that list each frame and interpolates linearly once the
 * start time has passed. It then calls UpdateLabel to format the text. Animations that finish, or
 * whose label has been destroyed, are removed, and OnFinish fires the finished delegate and stops
 * the sound.
 */
using System.Collections;
using UnityEngine;

// Useful for animating a label's text between two values
public class AnimateText : MonoBehaviour
{
	/// <summary>
	/// Chooses how UpdateLabel turns the current value into text. The Minutes variants treat the
	/// value as total seconds and split it into minutes and seconds. CustomFormat uses the prefix
	/// as the whole format string.
	/// </summary>
	public enum Formatting
	{
		Int,				// 2000
		OneDecimal,			// 2000.0
		TwoDecimal,			// 2000.00
		ThreeDecimal,		// 2000.000
		SecondsOneDecimal,	// 20 s
		SecondsTwoDecimal,  // 20 s
		SecondsThreeDecimal,// 20 s
		MinutesOneDecimal,  // 0:20
		MinutesTwoDecimal,  // 0:20
		MinutesThreeDecimal,// 0:20
		CustomFormat,		// 20 (with a prefix which contains a custom C# formatting string
	}
	
	/// <summary>
	/// State of one number animation, kept in animationList from Do until it finishes, End is
	/// called or its label is destroyed. Update reads its public fields every frame, so changing
	/// endValue or endTime on a live instance changes the rest of the run.
	/// </summary>
	public class TextAnimation
	{
		public UILabel label;

		public float startValue = 0.0f;
		/// <summary>
		/// Recomputed by Update each frame and read by UpdateLabel; it starts equal to startValue.
		/// </summary>
		public float currentValue = 0.0f;
		public float endValue = 0.0f;

		/// <summary>
		/// startTime and endTime are Time.time values in seconds, set by Do as the current time
		/// plus delay, and that plus duration.
		/// </summary>
		public float startTime;
		public float currentTime;
		public float endTime;

		public string prefix;
		public string suffix;
		/// <summary>
		/// When set, the formatted text is passed to EB.Localizer.Format together with this id;
		/// CustomFormat ignores it.
		/// </summary>
		public string stringId;	// Optional
		public Formatting formatting;
		
		/// <summary>
		/// Makes OnAnimationUpdate fire the started delegate only once per animation.
		/// </summary>
		private bool animationStarted = false;
		private EB.Action< UILabel > _onAnimationFinishedDelegate = null;
		private EB.Action< UILabel > _onAnimationStartedDelegate = null;

		// sound to play during animation
		public AudioEmitter emitter = null;

		public EB.Action< UILabel > OnAnimationFinishedDelegate
		{
			get
			{
				return _onAnimationFinishedDelegate;
			}
			
			set
			{
				_onAnimationFinishedDelegate = value;
			}
		}
		
		public EB.Action< UILabel > OnAnimationStartedDelegate
		{
			get
			{
				return _onAnimationStartedDelegate;
			}
			
			set
			{
				_onAnimationStartedDelegate = value;
			}
		}

		// Immediately ends this animation
		public void End()
		{
			// Jumps straight to the end value even before startTime, so a delayed animation can be
			// skipped. The label is written first, then the animation is removed from the list,
			// and OnFinish runs last.
			currentValue = endValue;
			UpdateLabel(this);
			animationList.Remove(this);
			OnFinish();
		}
		
		/// <summary>
		/// Finish path shared by End and Update. It passes the label to the finished delegate; when
		/// Update removes the animation because its label was destroyed, that label is the
		/// destroyed one. It then stops the looping sound.
		/// </summary>
		public void OnFinish()
		{
			if (OnAnimationFinishedDelegate != null)
			{
				OnAnimationFinishedDelegate(label);
			}
			
			if(emitter != null)
			{
				emitter.Stop();
			}
		}
		
		/// <summary>
		/// Update calls this on every frame inside the start-to-end window. If the first frame
		/// after startTime is already past endTime, for example with a zero duration, the finish
		/// branch runs instead and the started delegate never fires.
		/// </summary>
		public void OnAnimationUpdate()
		{
			if (animationStarted == false)
			{
				animationStarted = true;
				
				if (OnAnimationStartedDelegate != null)
				{
					OnAnimationStartedDelegate(label);
				}
			}
		}
	}
	
	/// <summary>
	/// Hidden host of the AnimateText component whose Update drives every animation. It is created
	/// by the first Do and reused afterwards.
	/// </summary>
	private static GameObject _animateTextGameObject = null;
	
	// A static list of all text animations created
	// Useful if you'd like to modify existing animations
	public static ArrayList animationList = new ArrayList();
	private EB.Action< UILabel > _onAnimationFinishedDelegate = null;
	
	//=========================================================================================================
	
	public EB.Action< UILabel > OnAnimationFinishedDelegate
	{
		get
		{
			return _onAnimationFinishedDelegate;
		}
		
		set
		{
			_onAnimationFinishedDelegate = value;
		}
	}
	
	/// <summary>
	/// Overload with a localization id but no prefix or suffix; both end up as empty strings.
	/// </summary>
	public static TextAnimation Do(UILabel label, float startValue, float endValue, string stringId, Formatting formatting, float duration, float delay, EB.Action< UILabel > del = null, AudioEmitter emitter = null)
	{
		return Do(label, startValue, endValue, null, null, stringId, formatting, duration, delay, del, emitter);
	}
	
	/// <summary>
	/// Overload with prefix and suffix but no localization id; delay defaults to zero.
	/// </summary>
	public static TextAnimation Do(UILabel label, float startValue, float endValue, string prefix, string suffix, Formatting formatting, float duration, float delay = 0f, EB.Action< UILabel > del = null, AudioEmitter emitter = null)
	{
		return Do(label, startValue, endValue, prefix, suffix, null, formatting, duration, delay, del, emitter);
	}
	
	public static TextAnimation Do(UILabel label, float startValue, float endValue, string prefix, string suffix, string stringId, Formatting formatting, float duration, float delay, EB.Action< UILabel > del = null, AudioEmitter emitter = null)
	{
		// A destroyed host compares equal to null through UnityEngine.Object's == overload, so a
		// new host is created whenever the old one is gone.
		if (_animateTextGameObject == null)
		{
			_animateTextGameObject = new GameObject("TextAnimation");
			_animateTextGameObject.AddComponent<AnimateText>();
		}
		
		TextAnimation newAnim = new TextAnimation();
		newAnim.label = label;
		newAnim.startValue = startValue;
		newAnim.currentValue = startValue;
		newAnim.endValue = endValue;
		// Example: called at Time.time 10 with delay 1 and duration 2, the window runs from 11 to
		// 13, and at 12 the value is halfway. Before 11 the label text is left untouched.
		newAnim.startTime = Time.time + delay;
		newAnim.endTime = newAnim.startTime + duration;
		newAnim.OnAnimationFinishedDelegate = del;
		newAnim.suffix = suffix;
		newAnim.formatting = formatting;
		newAnim.emitter = emitter;
		newAnim.stringId = stringId;
		
		// Null becomes empty because for CustomFormat the prefix is the format string itself, and
		// string.Format throws ArgumentNullException on a null format.
		if (prefix != null)
		{
			newAnim.prefix = prefix;
		}
		else
		{
			newAnim.prefix = string.Empty;
		}
		
		if (suffix != null)
		{
			newAnim.suffix = suffix;
		}
		else
		{
			newAnim.suffix = string.Empty;
		}
		
		
		// The returned object is the same instance kept in the list, so calling End or editing
		// fields on it affects the running animation.
		animationList.Add(newAnim);

		return newAnim;
	}
	
	void Update()
	{
		foreach (TextAnimation item in animationList)
		{
			if (item != null)
			{
				// If object has been destroyed
				if (item.label == null)
				{
					// A destroyed label compares equal to null. The loop breaks right after
					// removal because changing an ArrayList invalidates its foreach enumerator, so
					// items later in the list wait for the next frame.
					animationList.Remove(item);
					item.OnFinish();
					break;
				}
				
				// If animation is over:
				if (Time.time > item.endTime)
				{
					// Make sure to set value to the end value
					item.currentValue = item.endValue;
					
					// Writes the exact end value, so the final text does not stay at whatever the
					// previous frame reached.
					UpdateLabel(item);
					
					animationList.Remove(item);
					item.OnFinish();
					break;
				}
				// If animation is not over yet:
				if (Time.time > item.startTime)
				{
					item.OnAnimationUpdate();
					
					// This branch runs only when startTime < Time.time <= endTime, so the divisor
					// is positive and lerpValue lies in (0, 1]; a zero duration always takes the
					// finish branch first. Example: start 0, end 2000 and lerpValue 0.25 give 500.
					float lerpValue = (Time.time - item.startTime) / (item.endTime - item.startTime);
					item.currentValue = item.startValue * (1.0f - lerpValue) + item.endValue * lerpValue;
					
					UpdateLabel(item);
					
					// play the emitter audio, if available.
					if(item.emitter != null && !item.emitter.GetIsPlaying())
					{
						// Looping is switched on so the sound lasts for the whole run until
						// OnFinish stops it. The GetIsPlaying check keeps Play from restarting the
						// sound every frame.
						item.emitter.m_AudioEvent.m_Loop = true;
						item.emitter.Play();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the text from currentValue according to formatting. Every case except CustomFormat
	/// also applies the localization id when one is set, and shows "--" when start, current and end
	/// are all zero.
	/// </summary>
	private static void UpdateLabel(TextAnimation theAnim)
	{
		switch (theAnim.formatting)
	    {
			case Formatting.Int:
				// The localization step receives the whole prefix, number and suffix text, not the
				// bare number.
				theAnim.label.text = theAnim.prefix + EB.Localizer.FormatNumber(theAnim.currentValue, true) + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				// A zero-to-zero animation therefore shows "--" instead of a zero, replacing any
				// prefix, suffix or localized text.
				if(theAnim.currentValue == 0.0f && theAnim.startValue == 0.0f && theAnim.endValue == 0.0f)
				{
					theAnim.label.text = "--";
				}
				break;
			case Formatting.MinutesOneDecimal:
			{
				// The value is taken as seconds: 125.5 gives 2 minutes and 5.5 seconds, shown as
				// "2:05.5" because the "00.0" pattern pads the seconds to two digits.
				int minutes = (int)(theAnim.currentValue / 60.0f);
				float seconds = theAnim.currentValue % 60.0f;
				theAnim.label.text = theAnim.prefix + minutes.ToString("0") + ":" + seconds.ToString("00.0") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if(theAnim.currentValue == 0.0f && theAnim.startValue == 0.0f && theAnim.endValue == 0.0f)
				{
					theAnim.label.text = "--";
				}
				break;
			}
			case Formatting.MinutesTwoDecimal:
			{
				// Same split with two decimals: 65.25 shows as "1:05.25".
				int minutes = (int)(theAnim.currentValue / 60.0f);
				float seconds = theAnim.currentValue % 60.0f;
				theAnim.label.text = theAnim.prefix + minutes.ToString("0") + ":" + seconds.ToString("00.00") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if(theAnim.currentValue == 0.0f && theAnim.startValue == 0.0f && theAnim.endValue == 0.0f)
				{
					theAnim.label.text = "--";
				}
				break;
			}
			case Formatting.MinutesThreeDecimal:
			{
				int minutes = (int)(theAnim.currentValue / 60.0f);
				float seconds = theAnim.currentValue % 60.0f;
				theAnim.label.text = theAnim.prefix + minutes.ToString("0") + ":" + seconds.ToString("00.000") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if(theAnim.currentValue == 0.0f && theAnim.startValue == 0.0f && theAnim.endValue == 0.0f)
				{
					theAnim.label.text = "--";
				}
				break;
			}
			case Formatting.SecondsOneDecimal:
				// Plain seconds with one decimal: 20 becomes "20.0" before the suffix is added.
				theAnim.label.text = theAnim.prefix + theAnim.currentValue.ToString("0.0") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if(theAnim.currentValue == 0.0f && theAnim.startValue == 0.0f && theAnim.endValue == 0.0f)
				{
					theAnim.label.text = "--";
				}
				break;
				
			case Formatting.SecondsTwoDecimal:
				theAnim.label.text = theAnim.prefix + theAnim.currentValue.ToString("0.00") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if(theAnim.currentValue == 0.0f && theAnim.startValue == 0.0f && theAnim.endValue == 0.0f)
				{
					theAnim.label.text = "--";
				}
				break;

			case Formatting.SecondsThreeDecimal:
				theAnim.label.text = theAnim.prefix + theAnim.currentValue.ToString("0.000") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if(theAnim.currentValue == 0.0f && theAnim.startValue == 0.0f && theAnim.endValue == 0.0f)
				{
					theAnim.label.text = "--";
				}
				break;
			
			case Formatting.CustomFormat:
				// The prefix is the entire format string, with currentValue as argument {0};
				// suffix, stringId and the "--" rule are not applied. Example: prefix "{0:0}%"
				// with 42.6 shows "43%".
				theAnim.label.text = string.Format(theAnim.prefix, theAnim.currentValue);
				break;
			
			default:
				// Any other formatting value leaves the label text unchanged.
				EB.Debug.LogError ("Unsupported format: {0}", theAnim.formatting);
				break;
	    }
		
	}
		
}
