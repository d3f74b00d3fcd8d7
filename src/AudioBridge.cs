using UnityEngine;

/// <summary>
/// Plays a one-shot audio event without an emitter of its own. There is no sound device here.
/// </summary>
public static class AudioBridge
{
    public static void Play(AudioEvent audioEvent)
    {
    }
}
