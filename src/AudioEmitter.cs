using UnityEngine;

/// <summary>
/// Plays audio events from its object. Nothing is heard here: a one-shot has no length, so only a
/// looping event counts as playing, until Stop.
/// </summary>
public class AudioEmitter : MonoBehaviour
{
    public enum PlayMode
    {
        Once,
        PlayTillEnd,
        PersistInScene,
        Preload
    }

    public AudioEvent m_AudioEvent;
    public PlayMode m_PlayMode = PlayMode.Once;

    bool _playing;

    public void Play()
    {
        Play(m_AudioEvent);
    }

    public void Play(AudioEvent audioEvent)
    {
        _playing = enabled && audioEvent != null && audioEvent.m_Loop;
    }

    public void Stop()
    {
        _playing = false;
    }

    public bool GetIsPlaying()
    {
        return _playing;
    }
}
