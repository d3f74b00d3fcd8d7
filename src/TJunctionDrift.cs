/*
 * Runs the drift markers of one track corner, driven by trigger messages from the cars that pass
 * through it. A car moves through the corner in this order: OnDriftModeStart (player only),
 * OnDriftWarning, OnCornerEnter, OnDriftEnter, then OnDrifting for the player or OnDriftingAI for
 * AI cars, and finally the exit callbacks. Each step sets fields on the car's PlayerController and
 * CarEngine, such as drift state, turn curves, turn radius, pivot and exit point, and for the
 * player it also fires sequence events. The gate visuals (line, entrance and exit areas, curves,
 * background, particles) are recoloured by the feedback and fail methods. Reset puts them back to
 * the tints that Awake recorded.
 */
using System;
using UnityEngine;
using System.Collections;

public class TJunctionDrift : MonoBehaviour
{
    public Transform _exitLocator;
    public PlayerController.TURN_TYPE _turnType;
    /// <summary>
    /// Wheel angle given to CarEngine.WheelTurnAngle in OnDriftWarning when the car is not AI;
    /// _aiWheelTurnAngle is used for AI cars.
    /// </summary>
    public float _playerWheelTurnAngle;
    public float _aiWheelTurnAngle;
    /// <summary>
    /// Positions of these locators become CarEngine.TurnExitPosition, picked per car kind, in both
    /// OnDriftWarning and DoDriftEnter.
    /// </summary>
    public GameObject _playerCarExitLocator;
    public GameObject _aiCarExitLocator;
    /// <summary>
    /// Handed to PlayerController.DriftStartTrigger in OnDriftWarning; DoDriftEnter treats a null
    /// there as a car that never got the warning setup.
    /// </summary>
    public GameObject _driftStartTrigger;

    /// <summary>
    /// Copied to PlayerController.OnLastCorner for the player in OnDriftWarning; only set from
    /// outside through IsLastCorner.
    /// </summary>
    private bool _isLastCorner = false;
    private TrackPieceData _trackPieceData;
    private CornerAnimationCurves _cornerCurves;
	/// <summary>
	/// Starting tint for the drift curve(s) in Awake; it is light blue with about a quarter alpha.
	/// </summary>
	Color off = new Color (0.0f, 0.74117654f, 1.0f, 0.25098041f);
	/// <summary>
	/// Keeps the Blink loop running; Reset clears it.
	/// </summary>
	private bool _blink = false;
    /// <summary>
    /// Shared by FailCorner and FailCornerEnd, so after either one runs neither runs again until
    /// Reset.
    /// </summary>
    private bool _failedCorner = false;
    private GameObject _driftCurve;
    private GameObject _driftCurve2;
    private GameObject _driftEntrance;
    private GameObject _gate_line;
    private GameObject _drift_entrance_area;
    private GameObject _drift_entrance_area_off;
    private GameObject _driftExit;
    private GameObject _drift_exit_area;
    private GameObject _drift_exit_area_off;    
    private GameObject _gate_sign;
    private GameObject _gate_bg;
    private GameObject _onDrifting;
    private GameObject _onDriftingAI;
    /// <summary>
    /// Makes FireParticles play at most once between Resets.
    /// </summary>
    private bool _particlesFired = false;
    /// <summary>
    /// World positions of the two drift triggers after Awake; OnDriftWarning moves each trigger
    /// back here before pushing it forward, so repeated warnings do not add up.
    /// </summary>
    private Vector3 _onDriftingOrigLoc;
    private Vector3 _onDriftingAIOrigLoc;
    private GameObject playerCar;
    /// <summary>
    /// Frame numbers of the last accepted OnDriftEnter per car kind; every AI car shares one
    /// counter.
    /// </summary>
    private int _frameCountOfLastContactPlayer;
    private int _frameCountOfLastContactAI;


    /// <summary>
    /// Maps each child GameObject with a MeshRenderer to the tint it had in Awake, for Reset to
    /// restore.
    /// </summary>
    private Hashtable _originalColors = new Hashtable();

    void Awake()
    {
        // Needed later for the track radius and catch-up multiplier; Awake assumes the component
        // is on the same object.
        _trackPieceData = gameObject.GetComponent<TrackPieceData>();

        _driftCurve = EB.Util.GetObjectExactMatch(gameObject, "Drift_Curve");
		_driftCurve.renderer.material.SetColor("_TintColor", off);

        LoopingScaleAnimation scaleAnim = null;
        // Only R180 pieces have a second curve, so _driftCurve2 stays null on other turn types and
        // every use of it is guarded by the turn type.
        if (_turnType == PlayerController.TURN_TYPE.R180)
        {
            _driftCurve2 = EB.Util.GetObjectExactMatch(gameObject, "Drift_Curve_2");
			_driftCurve2.renderer.material.SetColor("_TintColor", off);
        }

        // Makes the gate background pulse between 1.5 and 1.6 scale.
        scaleAnim = EB.Util.GetObjectExactMatch(gameObject, "gate_bg").AddComponent<LoopingScaleAnimation>();
        scaleAnim._duration = 0.15f;
        scaleAnim._delay = 0f; 
        scaleAnim._smallScale = new Vector3(1.5f, 1.5f, 1.5f);
        scaleAnim._largeScale = new Vector3(1.6f, 1.6f, 1.6f);

        _driftEntrance = EB.Util.GetObjectExactMatch(gameObject, "DriftEntrance");
        _gate_line = EB.Util.GetObjectExactMatch(_driftEntrance, "gate_line");
        _drift_entrance_area = EB.Util.GetObjectExactMatch(_driftEntrance, "drift_entrance_area");
        _drift_entrance_area_off = EB.Util.GetObjectExactMatch(_driftEntrance, "drift_entrance_area_off");
		// The same dim white is set on the exit area's off copy below, and both become part of the
		// tints recorded in _originalColors.
		_drift_entrance_area_off.renderer.material.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.11372549f));
		
        _driftExit = EB.Util.GetObjectExactMatch(gameObject, "DriftExit");        
        // The exit gate's children have the same names as the entrance's, so the lookup is scoped
        // to _driftExit to get the exit copies.
        _drift_exit_area = EB.Util.GetObjectExactMatch(_driftExit, "drift_entrance_area");
        _drift_exit_area_off = EB.Util.GetObjectExactMatch(_driftExit, "drift_entrance_area_off");
		_drift_exit_area_off.renderer.material.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.11372549f));
        
        _gate_bg = EB.Util.GetObjectExactMatch(gameObject, "gate_bg");
        _gate_sign = EB.Util.GetObjectExactMatch(gameObject, "gate_sign");

        // Lights the arrow on the side the car turns toward: right for R90 and R180, left for
        // everything else.
        if (_turnType == PlayerController.TURN_TYPE.R180 || _turnType == PlayerController.TURN_TYPE.R90)
        {
            EB.Util.GetObjectExactMatch(gameObject, "turn_arrow_glow_right").renderer.material.SetColor("_TintColor", Color.white);
        }
        else
        {
            EB.Util.GetObjectExactMatch(gameObject, "turn_arrow_glow_left").renderer.material.SetColor("_TintColor", Color.white);
        }

        _onDrifting = EB.Util.GetObjectExactMatch(gameObject, "OnDrifting");
        // Clones the player's drift trigger so AI cars have their own trigger, which
        // OnDriftWarning can place separately for each car kind.
        _onDriftingAI = (GameObject)Instantiate(_onDrifting, _onDrifting.transform.position, _onDrifting.transform.rotation);
        _onDriftingAI.transform.parent = _onDrifting.transform.parent;
        _onDriftingAI.name = "OnDriftingAI";
        SendOnCollisionMessage sendOnCollisionMessageComponent = _onDriftingAI.GetComponent<SendOnCollisionMessage>();
        // Collisions with the clone are sent to OnDriftingAI instead of OnDrifting, which is how
        // player and AI drift starts are kept apart.
        sendOnCollisionMessageComponent._methodName = "OnDriftingAI";

        _onDriftingOrigLoc = _onDrifting.transform.position;
        _onDriftingAIOrigLoc = _onDriftingAI.transform.position;

        // Runs after the clone is parented, so any renderers on the clone are also recorded. A
        // GameObject can carry only one MeshRenderer, so Hashtable.Add never sees the same key
        // twice here.
        foreach (MeshRenderer _renderer in gameObject.GetComponentsInChildren<MeshRenderer>())
        {
            if (_renderer != null)
            {
                if (_renderer.material.HasProperty("_TintColor"))
                {
                    _originalColors.Add(_renderer.gameObject, _renderer.material.GetColor("_TintColor"));
                }
                else if (_renderer.material.HasProperty("Main Color"))
                {
                    _originalColors.Add(_renderer.gameObject, _renderer.material.GetColor("Main Color"));
                }
            }
        }

        // this prevents a double event from triggering
        _frameCountOfLastContactPlayer = 0;
        _frameCountOfLastContactAI = 0;
    }

    public CornerAnimationCurves CornerCurves
    {
        get { return _cornerCurves; }
        set { _cornerCurves = value; }
    }

    /// <summary>
    /// Entry point of the player's drift mode. StartedDriftMode on the controller makes it run once
    /// per controller even if the trigger fires again.
    /// </summary>
    void OnDriftModeStart(GameObject carObj)
    {
        if (carObj.transform.root.tag.Equals("Player"))
        {
            PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();

            if (playerController.StartedDriftMode)
            {
                return;
            }
            else
            {
                EB.Debug.Log("TJunctionDrift - ON DRIFT MODE START: " + carObj.transform.root.tag);
            }

            // The gate line starts blinking here, and OnDrifting stops it when the drift begins.
            StartCoroutine("Blink");
            EB.Sequence.Component.Activate(gameObject, "OnDriftModeStart", typeof(SequenceEvent_GameEvent));
            if (_turnType == PlayerController.TURN_TYPE.R180 || _turnType == PlayerController.TURN_TYPE.R90)
            {
                EB.Sequence.Component.Activate(gameObject, "OnDriftApproachRight", typeof(SequenceEvent_GameEvent));
            }
            else if(_turnType == PlayerController.TURN_TYPE.L90)
            {
                EB.Sequence.Component.Activate(gameObject, "OnDriftApproachLeft", typeof(SequenceEvent_GameEvent));
            }

            playerCar = carObj;
            playerController.StartedDriftMode = true;
        }
    }

    /// <summary>
    /// Prepares a player or AI car for the turn: curves, wheel angle, exit point, state, and
    /// distance to the start trigger. DoDriftEnter also calls it when the car arrives with no
    /// DriftStartTrigger.
    /// </summary>
    void OnDriftWarning(GameObject carObj)
    {
        EB.Debug.Log("TJunctionDrift - ON DRIFT WARNING: " + carObj.transform.root.tag);

        if (!carObj.transform.root.tag.Equals("AI") && !carObj.transform.root.tag.Equals("Player"))
        {
            return;
        }

        PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();
        CarEngine carEngine = carObj.transform.root.GetComponentInChildren<CarEngine>();
        

        // The yaw and wheel curves are read from _cornerCurves, so CornerCurves must be assigned
        // before any car reaches this corner. An unhandled turn type keeps whatever curves the
        // controller already had.
        playerController.TurnType = _turnType;
        if (_turnType == PlayerController.TURN_TYPE.L90 || _turnType == PlayerController.TURN_TYPE.R90)
        {
            playerController.DriftYawCurve = _cornerCurves._ninetyDegreeTurn;            
            playerController.DriftWheelCurve = _cornerCurves._ninetyDegreeWheelTurn;
        }
        else if (_turnType == PlayerController.TURN_TYPE.R180)
        {
			playerController.DriftYawCurve = _cornerCurves._hundredEightDegreeTurn;
            playerController.DriftWheelCurve = _cornerCurves._hundredEightDegreeWheelTurn;
		}

        // Car kind is taken from the tag of the controller's parent, not the root tag checked
        // above.
        bool isAI = (playerController.gameObject.transform.parent.gameObject.tag == "AI");

        carEngine.WheelTurnAngle = isAI ? _aiWheelTurnAngle : _playerWheelTurnAngle;
        carEngine.TurnExitPosition = isAI ? _aiCarExitLocator.transform.position : _playerCarExitLocator.transform.position;
        playerController.DriftState = PlayerController.DRIFT_STATE.ENTERING_DRIFT_ZONE;
        playerController.DriftStartTrigger = _driftStartTrigger;
        // Forward distance in the car's local space to the start trigger, less half the car. For
        // example, a trigger 12 units ahead with HalfCarLength 2 gives 10.
        playerController.DriftStartDistance = playerController.transform.InverseTransformPoint(playerController.DriftStartTrigger.transform.position).z - playerController.HalfCarLength;    
        
        if (!isAI)
        {
            EB.Debug.Log("TJunctionDrift - ON DRIFT WARNING - FIRING SEQUENCE EVENTS: Player");
            // Pushes the player trigger forward along its parent's z by half the car collider's z
            // scale plus 0.5. For a collider scaled 4 in z, that is 2.5 units.
            _onDrifting.transform.position = _onDriftingOrigLoc;
            _onDrifting.transform.localPosition += new Vector3(0f, 0f, EB.Util.GetObjectExactMatch(carObj.transform.root.gameObject, "Collider").transform.localScale.z * 0.5f + 0.5f);
                
            EB.Sequence.Component.Activate(gameObject, "OnDriftEnter", typeof(SequenceEvent_GameEvent));
            EB.Sequence.Component.Activate(gameObject, "OnDriftWarning", typeof(SequenceEvent_GameEvent));
            // Clears any earlier drift button press so the press for this corner is judged on its
            // own.
            playerController.DriftBtnPressed = false;
            if (_isLastCorner)
            {
                playerController.OnLastCorner = true;
            }
        }
        else
        {
            _onDriftingAI.transform.position = _onDriftingAIOrigLoc;
            _onDriftingAI.transform.localPosition += new Vector3(0f, 0f, EB.Util.GetObjectExactMatch(carObj.transform.root.gameObject, "Collider").transform.localScale.z * 0.5f + 0.5f);
            
        }
        
    }

    /// <summary>
    /// Debounced front end of DoDriftEnter. It updates the turn type on every contact, then lets a
    /// contact through only if more than 100 frames have passed since the last accepted one for
    /// that car kind.
    /// </summary>
    void OnDriftEnter(GameObject carObj)
    {
        if (!carObj.transform.root.tag.Equals("AI") && !carObj.transform.root.tag.Equals("Player"))
        {
            return;
        }

        PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();

        if (playerController != null)
        {
            playerController.TurnType = _turnType;
        }
        
        // Uses the tag of the touching collider itself, not the root. A collider tagged neither
        // Player nor AI only gets its turn type set.
        if (carObj.collider.tag == "Player")
        {
            // Because the counter starts at 0, no contact passes until frame 101. After a contact
            // at frame 500, one at 550 is ignored and one at 601 passes.
            if (Time.frameCount - _frameCountOfLastContactPlayer > 100)
            {
                _frameCountOfLastContactPlayer = Time.frameCount;
                DoDriftEnter(carObj);
            }
        }
        else if (carObj.collider.tag == "AI")
        {
            if (Time.frameCount - _frameCountOfLastContactAI > 100)
            {
                _frameCountOfLastContactAI = Time.frameCount;
                DoDriftEnter(carObj);
            }
        }
    }

    /// <summary>
    /// Marks the car as drifting and sets it toward the exit. For the player it also fires the
    /// enter-check sequence event.
    /// </summary>
    void DoDriftEnter(GameObject carObj)
    {
        EB.Debug.Log("TJunctionDrift - ON DRIFT ENTER: " + carObj.transform.root.tag);        

        CarEngine carEngine = carObj.transform.root.GetComponentInChildren<CarEngine>();
        carEngine.IsDrifting = true;
        PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();
        // If the fallback warning below runs, it writes ENTERING_DRIFT_ZONE after this line, so
        // that becomes the state the car ends up with.
        playerController.DriftState = PlayerController.DRIFT_STATE.EXITING_HIGHLIGHTED_ZONE;
        carEngine.TurnExitPosition = carObj.transform.root.tag.Equals("AI") ? _aiCarExitLocator.transform.position : _playerCarExitLocator.transform.position;

        // a car that missed the drift warning marker gets its warning setup here
        if (playerController.DriftStartTrigger == null)
        {
            OnDriftWarning(carObj);
        }
        
        if (carObj.transform.root.tag.Equals("Player"))
        {
            EB.Debug.Log("TJunctionDrift - ON DRIFT ENTER - FIRING SEQUENCE EVENTS: Player");
            
            EB.Sequence.Component.Activate(gameObject, "OnDriftEnterCheck", typeof(SequenceEvent_GameEvent));
        }
    }

    /// <summary>
    /// Starts the actual drift turn for the player car. It is reached through the original
    /// OnDrifting trigger, and AI roots return at once.
    /// </summary>
    void OnDrifting(GameObject carObj)
    {
        if (carObj.transform.root.tag == "AI")
        {
            return;
        }

        if (!(carObj.transform.root.tag == "AI") &&
            !(carObj.transform.root.tag == "Player"))
        {
            return;
        }
        
        EB.Debug.Log("TJunctionDrift - ON DRIFTING: " + carObj.transform.root.tag);

        PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();
        CarEngine carEngine = carObj.transform.root.GetComponentInChildren<CarEngine>();

        if (playerController == null || carEngine == null)
        {
            EB.Debug.LogError("PLayer controller or car engine is null!");
            return;
        }

        playerController.DriftState = PlayerController.DRIFT_STATE.DRIFTING;

        // activate wheel smoke when starting a drift turn
        CarController carController = carEngine.gameObject.GetComponent<CarController>();
        if (carController != null)
        {
            carController.ForceSmokeOn = true;
            carController.ForceTireSkidOn = true;
        }

        bool isAI = (playerController.gameObject.transform.parent.gameObject.tag == "AI");
        // Only logged below. It is the forward distance from the car to the player trigger, minus
        // half the collider's z scale.
        float distanceToTrigger = carEngine.transform.InverseTransformPoint(_onDrifting.transform.position).z - EB.Util.GetObjectExactMatch(carObj.transform.root.gameObject, "Collider").transform.localScale.z * 0.5f;

        if (_turnType == PlayerController.TURN_TYPE.R180)
        {
            carEngine.TurnRadius = GetTurnRadius(isAI);
        }
        else
        {
            carEngine.TurnRadius = GetTurnRadius(isAI);
        }
        
        // Places the turn pivot one turn radius to the side of the car, so TurnRadius has to be
        // set first.
        SetStartingDriftPosition(playerController, carEngine, carEngine.TurnRadius);

        if (carObj.transform.root.tag == "AI")
        {
            if (_turnType == PlayerController.TURN_TYPE.L90)
            {
                carEngine.SetupCatchupTranslationMultiplier(_trackPieceData._catchupTranslationMultiplier);
            }
        }
        else
        {
            EB.Debug.Log("DISTANCE TO TRIGGER: " + distanceToTrigger);
            EB.Debug.Log("Starting drift position: " + carEngine.StartingDriftPosition);
            EB.Debug.Log("TURN RADIUS: " + carEngine.TurnRadius);

            // Ends the gate blink started in OnDriftModeStart. The gate_line keeps whichever blink
            // colour it last had.
            StopCoroutine("Blink");

            if (_turnType == PlayerController.TURN_TYPE.R90 || _turnType == PlayerController.TURN_TYPE.R180)
            {
                carEngine.SetupCatchupTranslationMultiplier(_trackPieceData._catchupTranslationMultiplier);
            }
        }

        // Called last, so Turn sees the state, radius, pivot and multiplier set above.
        playerController.Turn();
    }

    /// <summary>
    /// AI version of OnDrifting, sent by the cloned OnDriftingAI trigger. Player roots return at
    /// once, so it works with the AI trigger's position.
    /// </summary>
    void OnDriftingAI(GameObject carObj)
    {
        if (carObj.transform.root.tag == "Player")
        {
            return;
        }

        if (!(carObj.transform.root.tag == "AI") &&
            !(carObj.transform.root.tag == "Player"))
        {
            return;
        }

        PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();
        CarEngine carEngine = carObj.transform.root.GetComponentInChildren<CarEngine>();

        if (playerController == null || carEngine == null)
        {
            EB.Debug.LogError("PLayer controller or car engine is null!");
            return;
        }

        playerController.DriftState = PlayerController.DRIFT_STATE.DRIFTING;

        // activate wheel smoke for AI when starting a drift turn
        CarController carController = carEngine.gameObject.GetComponent<CarController>();
        if (carController != null)
        {
            carController.ForceSmokeOn = true;
            carController.ForceTireSkidOn = true;
        }

        bool isAI = (playerController.gameObject.transform.parent.gameObject.tag == "AI");
        float distanceToTrigger = carEngine.transform.InverseTransformPoint(_onDriftingAI.transform.position).z - EB.Util.GetObjectExactMatch(carObj.transform.root.gameObject, "Collider").transform.localScale.z * 0.5f;
        
        // Both branches call GetTurnRadius the same way; the radius still depends on turn type and
        // car kind inside it.
        if (_turnType == PlayerController.TURN_TYPE.R180)
        {
            carEngine.TurnRadius = GetTurnRadius(isAI);
        }
        else
        {
            carEngine.TurnRadius = GetTurnRadius(isAI);
        }
        
        SetStartingDriftPosition(playerController, carEngine, carEngine.TurnRadius);

        if (carObj.transform.root.tag == "AI")
        {
            // For AI cars the catch-up multiplier is set only on left turns.
            if (_turnType == PlayerController.TURN_TYPE.L90)
            {
                carEngine.SetupCatchupTranslationMultiplier(_trackPieceData._catchupTranslationMultiplier);
            }
        }
        else
        {
            EB.Debug.Log("DISTANCE TO TRIGGER: " + distanceToTrigger);
            EB.Debug.Log("Starting drift position: " + carEngine.StartingDriftPosition);
            EB.Debug.Log("TURN RADIUS: " + carEngine.TurnRadius);

            StopCoroutine("Blink");

            if (_turnType == PlayerController.TURN_TYPE.R90 || _turnType == PlayerController.TURN_TYPE.R180)
            {
                carEngine.SetupCatchupTranslationMultiplier(_trackPieceData._catchupTranslationMultiplier);
            }
        }

        playerController.Turn();
    }

    // the center (pivot) of the turn circle for a drift turn moves with the direction of the car
    void SetStartingDriftPosition(PlayerController playerController, CarEngine carEngine, float turnRadius)
    {
        // Offsets the car's local position by turnRadius along the axis to the side of its travel
        // direction. For example, FORWARD with L90, radius 45, at (10,0,100) gives a pivot at
        // (-35,0,100). A direction or turn type not listed leaves StartingDriftPosition unchanged.
        switch (carEngine.CurrentDirection)
        {
            case CarEngine.TRAVEL_DIRECTION.FORWARD:
                switch (_turnType)
                {
                    case PlayerController.TURN_TYPE.L90:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition - new Vector3(turnRadius, 0f, 0f);
                        break;
                    case PlayerController.TURN_TYPE.R90:
                    case PlayerController.TURN_TYPE.R180:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition + new Vector3(turnRadius, 0f, 0f);
                        break;
                }
                break;
            // For sideways travel the side axis is z: a left turn adds radius to z and a right
            // turn subtracts it.
            case CarEngine.TRAVEL_DIRECTION.RIGHT:
                switch (_turnType)
                {
                    case PlayerController.TURN_TYPE.L90:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition + new Vector3(0f, 0f, turnRadius);
                        break;
                    case PlayerController.TURN_TYPE.R90:
                    case PlayerController.TURN_TYPE.R180:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition - new Vector3(0f, 0f, turnRadius);
                        break;
                }
                break;
            // Backward travel mirrors FORWARD, so a left pivot lies at +x.
            case CarEngine.TRAVEL_DIRECTION.BACKWARD:
                switch (_turnType)
                {
                    case PlayerController.TURN_TYPE.L90:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition + new Vector3(turnRadius, 0f, 0f);
                        break;
                    case PlayerController.TURN_TYPE.R90:
                    case PlayerController.TURN_TYPE.R180:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition - new Vector3(turnRadius, 0f, 0f);
                        break;
                }
                break;
            case CarEngine.TRAVEL_DIRECTION.LEFT:
                switch (_turnType)
                {
                    case PlayerController.TURN_TYPE.L90:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition - new Vector3(0f, 0f, turnRadius);
                        break;
                    case PlayerController.TURN_TYPE.R90:
                    case PlayerController.TURN_TYPE.R180:
                        carEngine.StartingDriftPosition = carEngine.transform.localPosition + new Vector3(0f, 0f, turnRadius);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Brightens the exit area through OnCornerExit before firing the event.
    /// </summary>
    void OnDriftExitPerfectStart(GameObject carObj)  // this method gets called on both AI and player, but we're only interested in the player
    {
        if (carObj.transform.root.tag.Equals("Player"))
        {            
            OnCornerExit();
            EB.Sequence.Component.Activate(gameObject, "OnDriftExitPerfectStart", typeof(SequenceEvent_GameEvent));
        }
    }

    void OnDriftExitPerfectEnd(GameObject carObj)  // this method gets called on both AI and player, but we're only interested in the player
    {
        if (carObj.transform.root.tag.Equals("Player"))
        {
            EB.Sequence.Component.Activate(gameObject, "OnDriftExitPerfectEnd", typeof(SequenceEvent_GameEvent));

            PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();
            if (playerController.TurnType == PlayerController.TURN_TYPE.R180 || playerController.TurnType == PlayerController.TURN_TYPE.R90)
            {
                // These exit events are sent with a null target instead of this gate's object. The
                // side is taken from the controller's TurnType, which OnDriftWarning and
                // OnDriftEnter set.
                EB.Sequence.Component.Activate(null, "OnDriftRightExit", typeof(SequenceEvent_GameEvent));
            }
            else if (playerController.TurnType == PlayerController.TURN_TYPE.L90)
            {
                EB.Sequence.Component.Activate(null, "OnDriftLeftExit", typeof(SequenceEvent_GameEvent));
            }
        }
    }

    public bool IsLastCorner
    {
        get { return _isLastCorner; }
        set { _isLastCorner = value; }
    }

    /// <summary>
    /// Called on any car. Player or AI cars are put into ENTERING_HIGHLIGHTED_ZONE, and only the
    /// player brightens the gate.
    /// </summary>
    public void OnCornerEnter(GameObject carObj)
    {
        if (carObj.transform.root.tag.Equals("Player") || carObj.transform.root.tag.Equals("AI"))
        {
            PlayerController playerController = carObj.transform.root.GetComponentInChildren<PlayerController>();
            playerController.DriftState = PlayerController.DRIFT_STATE.ENTERING_HIGHLIGHTED_ZONE;
        }
        
        if (carObj.transform.root.tag.Equals("Player"))
        {                
            // Doubles the alpha of the gate line and the entrance areas. Calls are not capped, so
            // a second call before Reset doubles again. For example, 0.1137 becomes 0.2275, then
            // 0.455.
            _gate_line.renderer.material.SetColor("_TintColor", new Color(_gate_line.renderer.material.GetColor("_TintColor").r, _gate_line.renderer.material.GetColor("_TintColor").g, _gate_line.renderer.material.GetColor("_TintColor").b, _gate_line.renderer.material.GetColor("_TintColor").a * 2));
            _drift_entrance_area.renderer.material.SetColor("_TintColor", new Color(_drift_entrance_area.renderer.material.GetColor("_TintColor").r, _drift_entrance_area.renderer.material.GetColor("_TintColor").g, _drift_entrance_area.renderer.material.GetColor("_TintColor").b, _drift_entrance_area.renderer.material.GetColor("_TintColor").a * 2));
			_drift_entrance_area_off.renderer.material.SetColor("_TintColor", new Color(_drift_entrance_area_off.renderer.material.GetColor("_TintColor").r, _drift_entrance_area_off.renderer.material.GetColor("_TintColor").g, _drift_entrance_area_off.renderer.material.GetColor("_TintColor").b, _drift_entrance_area_off.renderer.material.GetColor("_TintColor").a * 2));
        }
    }
    /// <summary>
    /// Doubles the alpha of both exit areas, in the same way OnCornerEnter does for the entrance.
    /// </summary>
    public void OnCornerExit()
    {
        _drift_exit_area.renderer.material.SetColor("_TintColor", new Color(_drift_exit_area.renderer.material.GetColor("_TintColor").r, _drift_exit_area.renderer.material.GetColor("_TintColor").g, _drift_exit_area.renderer.material.GetColor("_TintColor").b, _drift_exit_area.renderer.material.GetColor("_TintColor").a * 2));
        _drift_exit_area_off.renderer.material.SetColor("_TintColor", new Color(_drift_exit_area_off.renderer.material.GetColor("_TintColor").r, _drift_exit_area_off.renderer.material.GetColor("_TintColor").g, _drift_exit_area_off.renderer.material.GetColor("_TintColor").b, _drift_exit_area_off.renderer.material.GetColor("_TintColor").a * 2));
    }
    public void EnterCornerPerfect()
    {
        EnterCornerFeedback(PlayerController.START_SHIFT_QUALITY.PERFECT);
    }
    public void EnterCornerGreat()
    {
        EnterCornerFeedback(PlayerController.START_SHIFT_QUALITY.GREAT);
    }
    public void EnterCornerGood()
    {
        EnterCornerFeedback(PlayerController.START_SHIFT_QUALITY.GOOD);
    }
    /// <summary>
    /// A poor entry is reported as LATE and uses the miss colours.
    /// </summary>
    public void EnterCornerPoor()
    {
        EnterCornerFeedback(PlayerController.START_SHIFT_QUALITY.LATE);
    }
    public void EnterCornerEarly()
    {
        EnterCornerFeedback(PlayerController.START_SHIFT_QUALITY.EARLY);
    }
    /// <summary>
    /// Turns a drift-entry grade into colours from Tuning. The gate colour goes on the line and
    /// entrance areas, and the fill colour goes on the background and curves. EARLY shares GOOD's
    /// colours, and a grade not listed leaves both white.
    /// </summary>
    public void EnterCornerFeedback(PlayerController.START_SHIFT_QUALITY quality)
    {
        Color colorFill = Color.white;
        Color colorGate = Color.white;

        switch (quality)
        {
            case PlayerController.START_SHIFT_QUALITY.PERFECT:
                colorFill = Tuning.Instance.DriftPerfectColor;
                colorGate = Tuning.Instance.DriftPerfectGateColor;
                break;
            case PlayerController.START_SHIFT_QUALITY.GREAT:
                colorFill = Tuning.Instance.DriftGreatColor;
                colorGate = Tuning.Instance.DriftGreatGateColor;
                break;
            case PlayerController.START_SHIFT_QUALITY.GOOD:
            case PlayerController.START_SHIFT_QUALITY.EARLY:
                colorFill = Tuning.Instance.DriftGoodColor;
                colorGate = Tuning.Instance.DriftGoodGateColor;
                break;
            case PlayerController.START_SHIFT_QUALITY.LATE:
                colorFill = Tuning.Instance.DriftMissColor;
                colorGate = Tuning.Instance.DriftMissGateColor;
                break;
        }

        // Called before the recolouring, but its effect happens only on the first grade after a
        // Reset.
        FireParticles(quality);

        _gate_line.renderer.material.SetColor("_TintColor", colorGate);
        _drift_entrance_area.renderer.material.SetColor("_TintColor", colorGate);
        _drift_entrance_area_off.renderer.material.SetColor("_TintColor", colorGate);
        // Sets the material's main colour rather than _TintColor, with the alpha fixed at 0.5.
        _gate_bg.renderer.material.color = new Color(colorFill.r, colorFill.g, colorFill.b, 0.5f);

        if (_turnType == PlayerController.TURN_TYPE.R180)
        {
            FadeRenderer.Do(_driftCurve, _driftCurve.renderer.material.GetColor("_TintColor"), colorFill, 0.5f, 0f);
            FadeRenderer.Do(_driftCurve2, _driftCurve2.renderer.material.GetColor("_TintColor"), colorFill, 0.5f, 0f);
        }
        else
        {
            FadeRenderer.Do(_driftCurve, _driftCurve.renderer.material.GetColor("_TintColor"), colorFill, 0.5f, 0f);
        }
    }

    /// <summary>
    /// Plays the gate's particle burst once, coloured by grade, and hides the gate sign. PERFECT
    /// and GREAT use the fill colours; GOOD, EARLY and LATE use the gate colours.
    /// </summary>
    public void FireParticles(PlayerController.START_SHIFT_QUALITY quality)
    {
        if (!_particlesFired)
        {
            _particlesFired = true;
            // The particle system is found by name on each call that gets past the flag.
            ParticleSystem p = EB.Util.GetObjectExactMatch(gameObject, "Particles").GetComponent<ParticleSystem>();
            switch (quality)
            {
                case PlayerController.START_SHIFT_QUALITY.PERFECT:
                    p.startColor = Tuning.Instance.DriftPerfectColor;
                    break;
                case PlayerController.START_SHIFT_QUALITY.GREAT:
                    p.startColor = Tuning.Instance.DriftGreatColor;
                    break;
                case PlayerController.START_SHIFT_QUALITY.GOOD:
                    p.startColor = Tuning.Instance.DriftGoodGateColor;
                    break;
                case PlayerController.START_SHIFT_QUALITY.EARLY:
                    p.startColor = Tuning.Instance.DriftGoodGateColor;
                    break;
                case PlayerController.START_SHIFT_QUALITY.LATE:
                    p.startColor = Tuning.Instance.DriftMissGateColor;
                    break;
            }
            p.Play();
            NGUITools.SetActive(_gate_sign, false);
        }
    }

    /// <summary>
    /// Sets both exit areas to a fixed green with no fade. Reset restores them.
    /// </summary>
    public void ExitCornerSuccessfully()
    {
        _drift_exit_area.renderer.material.SetColor("_TintColor", new Color(0f, 1f, 0f, 0.3529412f));
        _drift_exit_area_off.renderer.material.SetColor("_TintColor", new Color(0f, 1f, 0f, 0.3529412f));
    }

    /// <summary>
    /// Fails the whole gate. Its flag is the same one FailCornerEnd uses, so whichever is called
    /// first is the only one that runs.
    /// </summary>
    public void FailCorner()
    {
        if (!_failedCorner)
        {
            _failedCorner = true;
            StartCoroutine("FailCornerCoroutine");            
        }
    }

    /// <summary>
    /// Fails only the exit areas, sharing the once-per-Reset flag with FailCorner.
    /// </summary>
    public void FailCornerEnd()
    {
        if (!_failedCorner)
        {
            _failedCorner = true;
            StartCoroutine("FailCornerEndCoroutine");            
        } 
    }

    /// <summary>
    /// Turns the exit areas red with partial alpha, waits, then fades them to clear red. R180 waits
    /// 1 second and other turns wait 0.5 seconds.
    /// </summary>
    private IEnumerator FailCornerEndCoroutine()
	{
		if(_turnType == PlayerController.TURN_TYPE.R180)
		{
            FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);

            yield return new WaitForSeconds(1f);

            if (_driftCurve != null && _driftCurve2 != null)
            {
                FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                
            }
        }
		else
		{
            FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);

            yield return new WaitForSeconds(0.5f);

            if (_driftCurve != null)
            {
                FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
            }
		}
    }

	/// <summary>
	/// Turns every gate piece red (curves fully red, others with partial alpha), waits 1 second on
	/// R180 or 0.5 seconds otherwise, then fades them all to clear red.
	/// </summary>
	private IEnumerator FailCornerCoroutine()
	{
        if (_turnType == PlayerController.TURN_TYPE.R180)
		{
            FadeRenderer.Do(_driftCurve, _driftCurve.renderer.material.GetColor("_TintColor"), Color.red, 0.25f, 0f);
            FadeRenderer.Do(_driftCurve2, _driftCurve2.renderer.material.GetColor("_TintColor"), Color.red, 0.25f, 0f);
            FadeRenderer.Do(_gate_line, _gate_line.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_entrance_area, _drift_entrance_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_entrance_area_off, _drift_entrance_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);

            yield return new WaitForSeconds(1f);

            // After the wait both curves are checked again, since the coroutine resumes a frame
            // later and the objects may be gone by then.
            if (_driftCurve != null && _driftCurve2 != null)
            {
                FadeRenderer.Do(_driftCurve, _driftCurve.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_driftCurve2, _driftCurve2.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_gate_line, _gate_line.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_entrance_area, _drift_entrance_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_entrance_area_off, _drift_entrance_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
            }
        }
        else
        {
            FadeRenderer.Do(_driftCurve, _driftCurve.renderer.material.GetColor("_TintColor"), Color.red, 0.25f, 0f);
            FadeRenderer.Do(_gate_line, _gate_line.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_entrance_area, _drift_entrance_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_entrance_area_off, _drift_entrance_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);
            FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0.23529412f), 0.25f, 0f);

            yield return new WaitForSeconds(0.5f);

            if (_driftCurve != null)
            {
                FadeRenderer.Do(_driftCurve, _driftCurve.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_gate_line, _gate_line.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_entrance_area, _drift_entrance_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_entrance_area_off, _drift_entrance_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_exit_area, _drift_exit_area.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
                FadeRenderer.Do(_drift_exit_area_off, _drift_exit_area_off.renderer.material.GetColor("_TintColor"), new Color(1f, 0f, 0f, 0f), 0.5f, 0f);
            }
		}
	}
	
    /// <summary>
    /// Readies the corner for another pass: it stops the blink, shows the sign again, restores the
    /// tints recorded in Awake, and clears the particle, blink and fail flags. Trigger positions
    /// and the debounce frame counters are not touched.
    /// </summary>
    public void Reset()
    {
        StopCoroutine("Blink");  
        NGUITools.SetActive(_gate_sign, true);

        // Walks the same child renderers that Awake recorded. The colour is read back from
        // _originalColors with the renderer's GameObject as the key.
        foreach (MeshRenderer _renderer in gameObject.GetComponentsInChildren<MeshRenderer>())
        {
            if (_renderer != null)
            {
                if (_renderer.material.HasProperty("_TintColor"))
                {
                    _renderer.material.SetColor("_TintColor", (Color)_originalColors[_renderer.gameObject]);
                }
                else if (_renderer.material.HasProperty("Main Color"))
                {
                    _renderer.material.SetColor("Main Color", (Color)_originalColors[_renderer.gameObject]);
                }
            }

            // gate_bg also gets a fixed main colour, because EnterCornerFeedback writes
            // material.color, which the tint restore above may not cover.
            if (_renderer.name == "gate_bg")
            {
                _renderer.material.color = new Color(0.0f, 0.23137255f, 0.27450982f, 0.7607843f);
            }
        }

        _particlesFired = false;
        _blink = false;
        _failedCorner = false;
    }

    /// <summary>
    /// Alternates the gate line between a strong cyan and a faint glow every 0.15 seconds, a 0.3
    /// second cycle. It searches the children again on each phase and runs until
    /// StopCoroutine("Blink") or until _blink is false.
    /// </summary>
    private IEnumerator Blink()
    {
        _blink = true;
        Color originalColorLine = new Color(0.43529412f, 0.49411765f, 0.49411765f, 0.8392157f);
        Color originalColorGlow = new Color(0.25490198f, 0.8745098f, 1f, 0.2f);
        Color fullColor = new Color(0.09803922f, 0.76862746f, 0.76862746f, 0.8392157f);

        while (_blink)
        {
            foreach (MeshRenderer _renderer in gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                if (_renderer != null && _renderer.name == "gate_line")
                {
                    _renderer.material.SetColor("_TintColor", fullColor);
                }
            }
            
            yield return new WaitForSeconds(0.15f);

            foreach (MeshRenderer _renderer in gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                if (_renderer != null && _renderer.name == "gate_line")
                {
                    _renderer.material.SetColor("_TintColor", originalColorGlow);
                }
            }
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Picks the turn radius from Tuning by turn type, the track piece radius (only 45 or 66 are
    /// handled for 90-degree turns) and car kind. R180 ignores the piece radius.
    /// </summary>
    private float GetTurnRadius(bool isAI)
    {
        if (_turnType == PlayerController.TURN_TYPE.L90)
        {
            if (_trackPieceData.Radius == 45)
            {
                if (isAI)
                {
                    return Tuning.Instance.Left_45_AI_Radius;
                }
                else
                {
                    return Tuning.Instance.Left_45_Player_Radius;
                }
            }
            else if (_trackPieceData.Radius == 66)
            {
                if (isAI)
                {
                    return Tuning.Instance.Left_66_AI_Radius;
                }
                else
                {
                    return Tuning.Instance.Left_66_Player_Radius;
                }
            }
        }
        else if (_turnType == PlayerController.TURN_TYPE.R90)
        {
            if (_trackPieceData.Radius == 45)
            {
                if (isAI)
                {
                    return Tuning.Instance.Right_45_AI_Radius;
                }
                else
                {
                    return Tuning.Instance.Right_45_Player_Radius;
                }
            }
            else if (_trackPieceData.Radius == 66)
            {
                if (isAI)
                {
                    return Tuning.Instance.Right_66_AI_Radius;
                }
                else
                {
                    return Tuning.Instance.Right_66_Player_Radius;
                }
            }
        }
        else if (_turnType == PlayerController.TURN_TYPE.R180)
        {
            if (isAI)
            {
                return Tuning.Instance.Right_180_AI_Radius;
            }
            else
            {
                return Tuning.Instance.Right_180_Player_Radius;
            }
        }
        // Reached for a 90-degree turn whose piece radius is neither 45 nor 66, or for another
        // turn type. The 0 it returns makes SetStartingDriftPosition put the pivot on the car
        // itself.
        EB.Debug.LogError("Turn type is not valid for " + this.gameObject.name);
        return 0f;
    }
}
