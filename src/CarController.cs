using UnityEngine;

// Runs its car's engine every physics step, adds up the distance travelled and shows tire smoke while the wheels
// spin or a drift forces it on.
public class CarController : MonoBehaviour
{
    public ParticleSystem _tireSmoke;

    private CarEngine _carEngine;

    public float DistanceTravelled { get; set; }
    public bool ForceSmokeOn { get; set; }
    public bool ForceTireSkidOn { get; set; }

    void Start()
    {
        _carEngine = GetComponent<CarEngine>();
    }

    void FixedUpdate()
    {
        _carEngine.UpdateEngine(Time.fixedDeltaTime);
        if (_carEngine.EngineOn)
        {
            DistanceTravelled += _carEngine.Speed * Time.fixedDeltaTime;
        }

        // The forced flags last for one drift turn.
        if (!_carEngine.IsDrifting)
        {
            ForceSmokeOn = ForceTireSkidOn = false;
        }

        bool smoke = ForceSmokeOn || ForceTireSkidOn || _carEngine.TiresSkidding;
        if (smoke && !_tireSmoke.isPlaying)
        {
            _tireSmoke.Play();
        }
        else if (!smoke && _tireSmoke.isPlaying)
        {
            _tireSmoke.Stop();
        }
    }
}
