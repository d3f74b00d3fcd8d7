/*
 * Animates a bar's length through its sprite's x scale. Do sets the start value at once; when
 * animating, it queues the entry in one static list and lazily creates a single persistent driver
 * object. The driver's Update advances every queued entry: it waits out the delay, starts the
 * emitter once, then lerps from From to To over Duration. At the end Finish removes the entry,
 * snaps it to To and stops the emitter, and FinishAll drains the list through Finish.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grows or shrinks a bar sprite (its x scale is the bar's length) from one value to another after
/// a delay, with an optional emitter sounding while it moves. One hidden object drives every bar.
/// </summary>
public class AnimateProgressBar : MonoBehaviour
{
    public class ProgressBarAnimation
    {
        public UISlicedSprite Sprite;
        public float From;
        public float To;
        public float Duration;
        public float Delay;
        public float Elapsed;
        public AudioEmitter Emitter;
        public bool Started;
    }

    /// <summary>
    /// Update walks a copy of this list because Finish and the null-sprite check remove entries
    /// during the loop.
    /// </summary>
    static readonly List<ProgressBarAnimation> _running = new List<ProgressBarAnimation>();
    static AnimateProgressBar _driver;

    public static ProgressBarAnimation Do(UISlicedSprite sprite, float from, float to, float duration, float delay, bool animate, AudioEmitter emitter)
    {
        ProgressBarAnimation anim = new ProgressBarAnimation { Sprite = sprite, From = from, To = to, Duration = duration, Delay = delay, Emitter = emitter };
        // Without animation the bar jumps straight to its end value and nothing is queued, so
        // Finish on the returned object does nothing.
        SetLength(sprite, animate ? from : to);
        if (animate)
        {
            if (_driver == null)
            {
                GameObject go = new GameObject("AnimateProgressBar");
                DontDestroyOnLoad(go);
                _driver = go.AddComponent<AnimateProgressBar>();
            }
            _running.Add(anim);
        }
        return anim;
    }

    // Jumps a running animation to its end value.
    public static void Finish(ProgressBarAnimation anim)
    {
        // Remove returns false for an entry that was never queued or is already finished, so a
        // second call leaves the bar and emitter alone.
        if (_running.Remove(anim))
        {
            SetLength(anim.Sprite, anim.To);
            if (anim.Emitter != null)
            {
                anim.Emitter.Stop();
            }
        }
    }

    public static void FinishAll()
    {
        while (_running.Count > 0)
        {
            Finish(_running[0]);
        }
    }

    static void SetLength(UISlicedSprite sprite, float length)
    {
        Vector3 scale = sprite.transform.localScale;
        sprite.transform.localScale = new Vector3(length, scale.y, scale.z);
    }

    void Update()
    {
        foreach (ProgressBarAnimation anim in _running.ToArray())
        {
            if (anim.Sprite == null)
            {
                _running.Remove(anim);
                continue;
            }
            anim.Elapsed += Time.deltaTime;
            if (anim.Elapsed < anim.Delay)
            {
                continue;
            }
            if (!anim.Started && anim.Emitter != null)
            {
                anim.Emitter.Play();
            }
            anim.Started = true;
            // A zero duration jumps straight to the end. For example, delay 0.5, duration 2 and
            // elapsed 1.5 give t 0.5, halfway between From and To.
            float t = anim.Duration > 0f ? Mathf.Clamp01((anim.Elapsed - anim.Delay) / anim.Duration) : 1f;
            SetLength(anim.Sprite, Mathf.Lerp(anim.From, anim.To, t));
            if (t >= 1f)
            {
                Finish(anim);
            }
        }
    }
}
