using UnityEngine;

// A car's drift bookkeeping: while the car turns through a drift corner it keeps how far through the turn the car
// is (percent of the turn, counting on at the turn's pace once the car has come out of it), and when the drift
// has run its course (Tuning's second stage) it takes the car out of drift mode. A car that missed the corner's entry
// brakes, throttle off, once it is the player controller's miss percent (Tuning's, for a 90 or a 180 degree corner)
// into the turn, down to the speed its tires hold there, and drives on when the drift is over. The HUD drives it for
// the player each frame of a drift; an AI car drives its own.
public class DriftCarController : MonoBehaviour
{
    private const float MIN_PROGRESS_RATE = 100f;

    private PlayerController _playerController;
    private CarEngine _carEngine;
    private float _progressRate;
    private bool _missBraking;

    void Start()
    {
        _playerController = GetComponent<PlayerController>();
        _carEngine = GetComponent<CarEngine>();
    }

    void Update()
    {
        if (_playerController.IsAI && _playerController.DriftState != PlayerController.DRIFT_STATE.NONE)
        {
            UpdateDriftApproach();
        }
    }

    public void UpdateDriftApproach()
    {
        if (_playerController.DriftState != PlayerController.DRIFT_STATE.DRIFTING || Time.deltaTime <= 0f)
        {
            return;
        }

        float previous = _playerController.DriftTimeSinceCompletion;
        _playerController.PreviousDriftTimeSinceCompletion = previous;
        if (_carEngine.IsDrifting)
        {
            float progress = _playerController.DriftTotalTurnProgress;
            _progressRate = Mathf.Max((progress - previous) / Time.deltaTime, MIN_PROGRESS_RATE);
            _playerController.DriftTimeSinceCompletion = progress;
        }
        else
        {
            _playerController.DriftTimeSinceCompletion = previous + Mathf.Max(_progressRate, MIN_PROGRESS_RATE) * Time.deltaTime;
        }

        bool brake = _carEngine.IsDrifting && _playerController.PressedDriftType == PlayerController.DRIFT_TYPE.NO_BUTTON_PRESS
            && _playerController.DriftTotalTurnProgress >= _playerController.GetDriftMissCornerPercentToBrake() && _carEngine.Speed > _carEngine.CornerGripSpeed;
        if (brake != _missBraking)
        {
            _missBraking = brake;
            _carEngine.BrakeInCorner(brake);
        }

        if (_playerController.DriftTimeSinceCompletion >= Tuning.Instance.DriftTimeSinceCompletionStage2)
        {
            ResetDriftState();
        }
    }

    public void ResetDriftState()
    {
        _playerController.DriftState = PlayerController.DRIFT_STATE.NONE;
        _playerController.DriftStartTrigger = null;
        _playerController.StartedDriftMode = false;
        _playerController.DriftBtnPressed = false;
        _playerController.ResetDriftValues();
        _carEngine.IsDrifting = false;
        _progressRate = 0f;
        _missBraking = false;
        _carEngine.BrakeInCorner(false);
    }
}
