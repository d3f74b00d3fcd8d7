using UnityEngine;

// The engine sound a car plays: its stock sound file and volume, replaced by an engine upgrade's sound mod.
public class RevEngineModel : MonoBehaviour
{
    public string _engineSoundFileName;
    public float _volume = 1f;

    private string _soundFileName;
    private float _soundVolume;

    public void CopyFrom(RevEngineModel fromData)
    {
        _engineSoundFileName = fromData._engineSoundFileName;
        _volume = fromData._volume;
    }

    // An upgrade without a sound mod (stock has none) keeps the car's own sound and volume.
    public void Initialize(string soundModFileName, float volume)
    {
        _soundFileName = string.IsNullOrEmpty(soundModFileName) ? _engineSoundFileName : soundModFileName;
        _soundVolume = volume > 0f ? volume : _volume;
    }
}
