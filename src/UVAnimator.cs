using UnityEngine;

/// <summary>
/// Plays a flipbook laid out as a grid of frames on its renderer's texture, row by row from the top
/// left, looping, unless paused.
/// </summary>
public class UVAnimator : MonoBehaviour
{
    public int _columns = 1;
    public int _rows = 1;
    public float _framesPerSecond = 10f;

    bool _paused;
    float _time;

    public void TogglePause(bool pause)
    {
        _paused = pause;
    }

    void Update()
    {
        if (_paused || renderer == null)
        {
            return;
        }
        _time += Time.deltaTime;
        int frame = (int)(_time * _framesPerSecond) % (_columns * _rows);
        renderer.material.mainTextureOffset = new Vector2((float)(frame % _columns) / _columns, 1f - (float)(frame / _columns + 1) / _rows);
    }
}
