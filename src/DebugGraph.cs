/*
 * Holds inspector settings for an on-screen graph: position, background size, colours, label,
 * visibility, width scale, value range and latest value.
 */
using UnityEngine;

public class DebugGraph : MonoBehaviour
{
    public Vector2 _location = new Vector2(0, 0);
    public Vector2 _bgSize = new Vector2(100, 100);
    public Color _graphColor = Color.red;
    public Color _bgColor = Color.white;
    public string _label = "Graph";
    public bool _visible = true;
    public int _widthScale = 1;
    public int _min ;
    public int _max = 5;
    public float _latestValue ;

    public void AddPoint(float newPoint)
    {
    }
}
