/*
 * Cycles each of four channels through a list of timed colors, crossfading into the next color,
 * and publishes the result as four global shader vectors. Init must run before DoUpdate, since it
 * allocates the per-channel index and elapsed-time arrays that UpdateChannel reads and writes.
 * DoUpdate advances every channel by the same smoothed frame time and transposes the four channel
 * colors so that each vector carries one color component for all channels.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class HolidayLightAnimator : MonoBehaviour
{
    [System.Serializable]
    public class Animation
    {
        public Color	color			= Color.white;
        public float	duration		= 3.0f;
    }

    [System.Serializable]
    public class Channel
    {
        public List<Animation>	animations;

        public Channel()
        {
            animations = new List<Animation>();
        }
    }

    public List<Channel>	channels;
    public float			crossfadeTime;

    private int[]			currentAnimationIndex;
    private float[]			currentAnimationDuration;

    /// <summary>
    /// Fills in four empty channels and a half-second crossfade only when nothing was serialized,
    /// so values set in the inspector are kept.
    /// </summary>
    void Start()
    {
        if (channels == null)
        {
            channels = new List<Channel>(4);
            for (int i = 0; i < 4; ++i)
                channels.Add(new Channel());
            crossfadeTime = 0.5f;
        }
    }

    public void Init()
    {
        currentAnimationIndex = new int[4];
        currentAnimationDuration = new float[4];
    }

    /// <summary>
    /// Elapsed time runs from 0 to duration plus crossfadeTime per animation; with duration 3 and
    /// crossfade 0.5, at 3.2 the color is 40 percent of the way to the next one, and past 3.5 the
    /// channel moves on.
    /// </summary>
    Color UpdateChannel(int c, float dT)
    {
        Channel channel = channels[c];
        if (channel == null || channel.animations == null || channel.animations.Count == 0)
            return Color.white;

        // Wraps the index back to the start if the list was shortened since the last frame.
        if (currentAnimationIndex[c] >= channel.animations.Count)
            currentAnimationIndex[c] = 0;
        Animation currentAnimation = channel.animations[currentAnimationIndex[c]];

        currentAnimationDuration[c] += dT;
        if (currentAnimationDuration[c] > currentAnimation.duration + crossfadeTime)
        {
            // go to next animation, no blending
            currentAnimationIndex[c] = (currentAnimationIndex[c] + 1) % channel.animations.Count;
            currentAnimation = channel.animations[currentAnimationIndex[c]];
            // Time past the threshold is dropped rather than carried into the next animation.
            currentAnimationDuration[c] = 0.0f;
            return currentAnimation.color;
        }
        else if (currentAnimationDuration[c] > currentAnimation.duration && channel.animations.Count > 1)
        {
            int nextAnimationIndex = (currentAnimationIndex[c] + 1) % channel.animations.Count;
            Animation nextAnimation = channel.animations[nextAnimationIndex];

            // do blending
            return Color.Lerp(currentAnimation.color, nextAnimation.color, (currentAnimationDuration[c] - currentAnimation.duration) / crossfadeTime);
        }

        // just the current animation
        return currentAnimation.color;
    }

    // update shader properties
    public void DoUpdate()
    {
        if (channels == null || channels.Count < 4)
            return;

        float dT = Time.smoothDeltaTime;
        Color[] colors = {
            UpdateChannel(0, dT),
            UpdateChannel(1, dT),
            UpdateChannel(2, dT),
            UpdateChannel(3, dT),
        };

        // Vector r holds the red of channels 0 to 3 in its x, y, z and w slots, and g, b and a
        // follow the same layout.
        Color r = new Color(colors[0].r, colors[1].r, colors[2].r, colors[3].r);
        Color g = new Color(colors[0].g, colors[1].g, colors[2].g, colors[3].g);
        Color b = new Color(colors[0].b, colors[1].b, colors[2].b, colors[3].b);
        Color a = new Color(colors[0].a, colors[1].a, colors[2].a, colors[3].a);

        Shader.SetGlobalVector("holidayLightColorR", r);
        Shader.SetGlobalVector("holidayLightColorG", g);
        Shader.SetGlobalVector("holidayLightColorB", b);
        Shader.SetGlobalVector("holidayLightColorA", a);
    }
}
