using UnityEngine;

// A checkpoint gate of a heist track; TrackGenerator measures how far along the track it stands, which places
// its marker on the HUD's progress bar.
public class GateHeist : MonoBehaviour
{
    public float DistanceFromStartLine { get; set; }
}
