using UnityEngine;

// Drives an AI car through drift corners: when the car enters a corner's drift zone it presses for the turn at
// the entry its difficulty reaches (Tuning's percent for novice to hard, an expert always at 100), judged like
// the player's press: above 87.5 percent is a perfect entry, below it an early one. Its car's collider carries the
// AI tag, by which the corners and the track's triggers tell it from the player's car. In a drift-lap race it counts
// the car's laps where the HUD's lap bar counts them: the first at the lap line, LAP_LINE_BEFORE_START metres short of
// a lap of its track, each next one a lap of its track further on.
public class AiDriftDriver : MonoBehaviour
{
    private const float PERFECT_ENTRY_PERCENT = 87.5f;
    private const float LAP_LINE_BEFORE_START = 66f;

    private PlayerController _playerController;
    private CarController _carController;
    private GameObject _judgedCorner;

    public UserSettings.DIFFICULTY Difficulty { get; set; } = UserSettings.DIFFICULTY.EXPERT;

    void Start()
    {
        _playerController = GetComponent<PlayerController>();
        _carController = GetComponent<CarController>();
        EB.Util.GetObjectExactMatch(gameObject, "Collider").tag = "AI";
    }

    void Update()
    {
        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT_LAP
            && _carController.DistanceTravelled >= (_playerController.CurrentLap + 1) * RaceManager.Instance.RaceTrackInfo._totalTrackLengthAI - LAP_LINE_BEFORE_START)
        {
            _playerController.CurrentLap++;
        }

        GameObject corner = _playerController.DriftStartTrigger;
        if (_playerController.DriftState == PlayerController.DRIFT_STATE.NONE || corner == null)
        {
            _judgedCorner = null;
            return;
        }
        if (corner == _judgedCorner)
        {
            return;
        }

        _judgedCorner = corner;
        float entry = EntryPercent();
        _playerController.CurrentDriftEntryPercent = entry;
        _playerController.DriftBtnPressed = true;
        if (entry > PERFECT_ENTRY_PERCENT)
        {
            _playerController.PressedDriftType = PlayerController.DRIFT_TYPE.PERFECT;
            _playerController.NumDriftPerfect++;
        }
        else
        {
            _playerController.PressedDriftType = PlayerController.DRIFT_TYPE.GOOD;
            _playerController.NumDriftEarly++;
        }
    }

    private float EntryPercent()
    {
        switch (Difficulty)
        {
            case UserSettings.DIFFICULTY.NOVICE: return Tuning.Instance.DifficultyNoviceDrift;
            case UserSettings.DIFFICULTY.EASY: return Tuning.Instance.DifficultyEasyDrift;
            case UserSettings.DIFFICULTY.MEDIUM: return Tuning.Instance.DifficultyMediumDrift;
            case UserSettings.DIFFICULTY.HARD: return Tuning.Instance.DifficultyHardDrift;
            default: return 100f;
        }
    }
}
