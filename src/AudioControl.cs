using UnityEngine;

/// <summary>
/// Game-wide audio settings. The music and effect levels are kept in PlayerPrefs; there is no sound
/// device here, so the jukebox, mute and pause states are only kept.
/// </summary>
public static class AudioControl
{
    static bool _jukeboxOn;
    static bool _muted;
    static bool _paused;

    public static bool IsSlowDevice { get; set; }

    public static float MusicLevel
    {
        get { return PlayerPrefs.GetFloat("MusicLevel", 1f); }
        set { PlayerPrefs.SetFloat("MusicLevel", value); }
    }

    public static float SFXLevel
    {
        get { return PlayerPrefs.GetFloat("SFXLevel", 1f); }
        set { PlayerPrefs.SetFloat("SFXLevel", value); }
    }

    // Music plays only when its level is above zero.
    public static void EnableJukebox(bool enable)
    {
        _jukeboxOn = enable && MusicLevel > 0f;
    }

    public static void Mute(bool mute)
    {
        _muted = mute;
    }

    public static void Pause(bool pause)
    {
        _paused = pause;
    }

    public static void PlayOutOfFuel()
    {
    }
}
