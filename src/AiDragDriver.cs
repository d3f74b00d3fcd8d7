using UnityEngine;

// Drives a car down the strip: shifts up once the RPM reaches the perfect shift point less the difficulty's
// margin (an expert shifts exactly on it) and fires its NOS once in second gear.
public class AiDragDriver : MonoBehaviour
{
    private CarEngine _carEngine;
    private bool _nosUsed;
    private bool _armed;

    public UserSettings.DIFFICULTY Difficulty { get; set; } = UserSettings.DIFFICULTY.EXPERT;
    public bool UseNOS { private get; set; } = true;

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        _carEngine = GetComponent<CarEngine>();
        _nosUsed = false;
        _armed = true;
    }

    void Update()
    {
        // No shifting while the launch still has the tires spinning (its RPM is the spin's, not the wheels').
        if (!_carEngine.EngineOn || !_carEngine.RaceStarted || GetComponent<LaunchController>()?.Skidding == true)
        {
            return;
        }

        ShiftIfNeeded();
        if (UseNOS && !_nosUsed && _carEngine.Gear == 2 && _carEngine.CarNOS.HasNOS())
        {
            _nosUsed = true;
            _carEngine.ApplyNOS();
        }
    }

    // After a shift the driver waits for the RPM to fall below the new gear's point (the clutch is out until then).
    public void ShiftIfNeeded()
    {
        bool due = _carEngine.RPM >= _carEngine.PerfectShiftRPM - EarlyShiftRPM();
        if (due && _armed && _carEngine.Gear < _carEngine.CarGear.GetTotalGears())
        {
            _carEngine.ShiftUp();
        }
        _armed = !due;
    }

    private float EarlyShiftRPM()
    {
        switch (Difficulty)
        {
            case UserSettings.DIFFICULTY.NOVICE: return Tuning.Instance.DifficultyNoviceShiftRPM;
            case UserSettings.DIFFICULTY.EASY: return Tuning.Instance.DifficultyEasyShiftRPM;
            case UserSettings.DIFFICULTY.MEDIUM: return Tuning.Instance.DifficultyMediumShiftRPM;
            case UserSettings.DIFFICULTY.HARD: return Tuning.Instance.DifficultyHardShiftRPM;
            default: return 0f;
        }
    }
}
