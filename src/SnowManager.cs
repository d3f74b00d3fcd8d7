using UnityEngine;

/// <summary>
/// Winter weather for the environments. There is no weather data here, so it never snows and the
/// shader levels stay as they are.
/// </summary>
public class SnowManager
{
    static SnowManager _instance;

    bool _snowing;
    GameObject _dcCamera;

    public static SnowManager Instance
    {
        get { return _instance ?? (_instance = new SnowManager()); }
    }

    public void Init()
    {
        _snowing = false;
    }

    public bool IsSnowing()
    {
        return _snowing;
    }

    public RenderQualitySettings.EBG_LOD RemapLOD(RenderQualitySettings.EBG_LOD lod)
    {
        return lod;
    }

    // The camera that would draw the falling snow.
    public void SetDCCamera(GameObject camera)
    {
        _dcCamera = camera;
    }

    // The new environment has no weather either.
    public void SwitchEnvironment()
    {
        _snowing = false;
    }
}
