/*
 * Moves this anchor between two points according to how far a car has driven, and makes every
 * renderer on that car sample light probes from the anchor's position. Update finds the car by
 * locator name and then its CarController, retrying each frame until both exist. AssignLightProbes
 * is a separate call that swaps the scene's light probe set and environment render settings by
 * environment type and turns probes on for the car's renderers. The most recent instance to run
 * Awake becomes the static Instance.
 */
using UnityEngine;

public class LightProbeAnchor : MonoBehaviour 
{
    static LightProbeAnchor _instance;

    public Vector3 startPosition;
    public Vector3 endPosition;
    /// <summary>
    /// Distance driven for one full out-and-back cycle of the anchor.
    /// </summary>
    public float distanceBetweenLights = 50f;
    /// <summary>
    /// Overwritten every frame with the lerp fraction, so its inspector value has no lasting
    /// effect.
    /// </summary>
    public float timer = 1f;
    public bool isAICar;

    GameObject _car;
    CarController _carController;
    Vector3 _carStart = Vector3.zero;

    public static LightProbeAnchor Instance
    {
        get { return _instance; }
    }
    void Awake()
    {
        _instance = this;
    }
    void Update()
    {        
        if (_car == null)        
            _car = GameObject.Find(isAICar?"LOCATOR_AI":"LOCATOR_PLAYER");
        

        if (_carController == null && _car != null)
            _carController = _car.GetComponentInChildren<CarController>();
        
        if (_car != null && _carController != null)
        {
            var distanceTravelled = _carController.DistanceTravelled;

            // Example with spacing 50: a distance of 60 gives 10 / 50 = 0.2, and the fold below
            // gives |0.2 - 0.5| * 2 = 0.6.
            timer = (distanceTravelled % distanceBetweenLights ) / distanceBetweenLights;
            // Folds the sawtooth into a triangle: 1 (endPosition) at each multiple of the spacing
            // and 0 (startPosition) halfway between.
            timer = Mathf.Abs(timer - 0.5f) * 2;

            // Vector3.Lerp clamps its fraction, so a negative distance, whose remainder is
            // negative, leaves the anchor at endPosition.
            transform.position = Vector3.Lerp(startPosition, endPosition, timer);
            // Renderers are reassigned every frame, which also covers renderers added to the car
            // later.
            UpdateLightProbes( _car);
        }
    }
    public void UpdateLightProbes( GameObject car)
    {
        // Assign our anchor to the renderers to trigger light probe interpolation
        Renderer[] rs = car.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rs)
            r.lightProbeAnchor = transform;
    }

    public void AssignLightProbes(GameObject car, CarDB.ENVIRONMENT_TYPE env)
    {
        LightProbes newLightProbes = null;

        switch (env)
        {
            case CarDB.ENVIRONMENT_TYPE.CITY:
                    // For city races the current race decides the set: a scene name containing
                    // "tunnel", matched case-sensitively, selects the tunnel probes.
                    RaceDB.RaceData race = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId);

                    if (race.sceneName.Contains("tunnel"))
                    {
                        newLightProbes = EB.Assets.Load<LightProbes>("Bundles/environments/LightProbes/LightProbes_Tunnel");
                        RenderQualitySettings.Instance.LoadEnvironmentSettings(RenderQualitySettings.EBG_ENV.TUNNEL, false);
                    }
                    else
                    {
                        newLightProbes = EB.Assets.Load<LightProbes>("Bundles/environments/LightProbes/LightProbes_City");
                        RenderQualitySettings.Instance.LoadEnvironmentSettings(RenderQualitySettings.EBG_ENV.CITY, false);
                    }
                break;
            case CarDB.ENVIRONMENT_TYPE.WAREHOUSE:
                newLightProbes = EB.Assets.Load<LightProbes>("Bundles/environments/LightProbes/LightProbes_Warehouse");
                RenderQualitySettings.Instance.LoadEnvironmentSettings(RenderQualitySettings.EBG_ENV.WAREHOUSE, false);
                break;
            case CarDB.ENVIRONMENT_TYPE.AIRPORT:
                newLightProbes = EB.Assets.Load<LightProbes>("Bundles/environments/LightProbes/LightProbes_Runway");
                RenderQualitySettings.Instance.LoadEnvironmentSettings(RenderQualitySettings.EBG_ENV.RUNWAY, false);
                break;
            // Any other environment type falls back to the garage probes and settings.
            default:
                newLightProbes = EB.Assets.Load<LightProbes>("Bundles/environments/LightProbes/LightProbes_Garage");
                RenderQualitySettings.Instance.LoadEnvironmentSettings(RenderQualitySettings.EBG_ENV.GARAGE, false);
                break;
        }

        // If the load returns null the scene keeps its previous probes, yet the car's renderers
        // are still switched to use probes below.
        if (newLightProbes != null)
            LightmapSettings.lightProbes = newLightProbes;

        // Enable light probes on the car's renderers
        Renderer[] rs = car.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in rs)
            r.useLightProbes = true;
    }
}
