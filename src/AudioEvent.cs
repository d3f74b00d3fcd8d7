using UnityEngine;

/// <summary>
/// A sound the emitters play. There is no sound device here, so it only keeps its settings.
/// </summary>
public class AudioEvent : MonoBehaviour
{
    public bool m_Loop;
}
