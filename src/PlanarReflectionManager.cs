using UnityEngine;

/// <summary>
/// The mirror-like road reflections. Nothing is drawn here: it keeps its quality, the layers that
/// reflect, the clear colour and the environment it last reflected.
/// </summary>
public class PlanarReflectionManager
{
    public enum REFLECTION_QUALITY
    {
        OFF,
        LOW,
        MEDIUM,
        HIGH
    }

    static PlanarReflectionManager _instance;

    REFLECTION_QUALITY _quality;
    int _layerMask;
    Color _backgroundColor;
    RenderQualitySettings.EBG_ENV _environment;

    public static PlanarReflectionManager Instance
    {
        get { return _instance ?? (_instance = new PlanarReflectionManager()); }
    }

    public void Init(REFLECTION_QUALITY quality)
    {
        _quality = quality;
    }

    public void SetLayerMask(LayerMask mask)
    {
        _layerMask = mask;
    }

    public void SetBackgroundColor(Color color)
    {
        _backgroundColor = color;
    }

    // Only reflects when some layer does.
    public void Render(RenderQualitySettings.EBG_ENV environment)
    {
        if (_layerMask != 0)
        {
            _environment = environment;
        }
    }
}
