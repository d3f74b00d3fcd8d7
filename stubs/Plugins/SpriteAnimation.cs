// Replacement for SpriteManager 2 (EZ GUI's sprite kit): SpriteAnimation, a flipbook that can be paused (no frames to show here).
using UnityEngine;

public partial class SpriteAnimation : MonoBehaviour
{
    public bool paused;

    public void TogglePause(bool pause)
    {
        paused = pause;
    }
}
