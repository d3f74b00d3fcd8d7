using UnityEngine;

/// <summary>
/// Scrolls the texture of its renderer's material at a steady speed, unless paused.
/// </summary>
public class UVScroll : MonoBehaviour
{
    public Vector2 _scrollSpeed = Vector2.zero;

    bool _paused;

    public void TogglePause(bool pause)
    {
        _paused = pause;
    }

    void Update()
    {
        if (!_paused && renderer != null)
        {
            renderer.material.mainTextureOffset += _scrollSpeed * Time.deltaTime;
        }
    }
}
