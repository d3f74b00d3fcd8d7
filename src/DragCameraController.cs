/*
 * Keeps a static handle to the latest instance and prepares the race director camera for a player
 * car. SetupPlayer finds the "Director Camera" object, sets its field of view and far plane, and
 * parents it to the car unless directors are ignored. It then sends that camera an Initialize
 * message carrying this controller, which CameraShake's Initialize uses to read the player car and
 * its engine. SetupAI records the opponent, and the Director methods reparent, show, hide or aim
 * the director camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DragCameraController : MonoBehaviour {
	
	public bool ignoreDirectors = false;
	public GameObject _playerCar;
	public GameObject _aiCar;
	public CarEngine _playerCarEngine;
	public GameObject _cameraLocs;
	
	//Vital variables
	private float _playerDist;
	private float _aiDist;
	private bool  _playerSet   = false;
	private bool  _aiSet 	   = false;
	
	private GameObject _directorGO;
	private Camera _directorCam;
	
	Vector3 _playerStartPos = Vector3.zero;
	Vector3 _aiStartPos = Vector3.zero;
	float _startingFOV = 45;
	float _startingFAR = 150;

	public float _lookAtDamping = 10.0f;
	public float _positionDamping = 0.25f;
	
	Vector3 _newPosition = Vector3.zero;
	Vector3 _previousPosition = Vector3.zero;
	Vector3 _targetFocus = Vector3.zero;
	
	public enum State
	{
		Start = 0,
		Drag,
		Drift,
		PostDrift,
		Finish,
	}
	
	bool _lookAtCar = false;
	float _amt;
	float percent;
		
	public Vector3 LastPosition = Vector3.zero;
	public Quaternion LastRotation = Quaternion.identity;
	
	Vector3 _lookAtPosition = Vector3.zero;
	
	Transform _carFocus;
	private bool _shifting;
	
	
	private static DragCameraController _instance;
	public static DragCameraController Instance { get { return _instance; } }
	
	public bool controlledByDirector = false;
	
	private int layerMaskToggled = 0;
	
	public State CurrentState;

	void Awake()
	{
		_instance = this;	
		
		// Bit mask with only the blur layer's bit set; a layer index of 8 gives 256.
		layerMaskToggled =  1 << LayerMask.NameToLayer("blur");
	}

	void SetupPlayer (GameObject newPlayerCar)
	{
		//Store the important vars
		EB.Debug.Log("SETTING UP THE PLAYER");
		
		_playerCar = newPlayerCar;
		// Assigned before the Initialize message at the end, so receivers find the engine already
		// set.
		_playerCarEngine = _playerCar.GetComponentInChildren<CarEngine>();
		_carFocus = _playerCar.transform;
		//Director set-up
		
		
		_directorGO = GameObject.Find("Director Camera");
		_directorCam = _directorGO.GetComponentInChildren<Camera>();
		_directorCam.enabled = true;
		_directorCam.fov = _startingFOV;
		_directorCam.far = _startingFAR;
		
		if(!ignoreDirectors)
		{
			//Director Camera
			_directorGO.transform.parent = _playerCar.transform;
			_directorCam.enabled = true;

		}
		
		_playerStartPos = _playerCar.transform.position;
		_playerSet = true;
		
		// SendMessage reaches components on the camera's own GameObject, so a CameraShake there
		// has no controller and stays idle until this call.
		_directorCam.SendMessage("Initialize", this);
	}
	
	void SetupAI (GameObject newAICar) {
		// A placeholder opponent named NullAICar is destroyed and leaves _aiSet false.
		if(newAICar.name == "NullAICar")
		{
			Destroy(newAICar);
			return;
		}

		_aiCar = newAICar;
		_aiStartPos = _aiCar.transform.position;
		_aiSet = true;
	}

	void FixedUpdate()
	{

		if(_directorCam != null && _directorGO != null)
		{
		}
	}
	
	public void OnDirectorControl()
	{
		if(!ignoreDirectors && _directorGO != null)
		{
			// Reparents to the CarEngine under LOCATOR_PLAYER rather than to the stored car, and
			// throws if that locator or engine is absent.
			_directorGO.transform.parent = GameObject.Find("LOCATOR_PLAYER").transform.GetComponentInChildren<CarEngine>().transform;
			
			_lookAtCar = false;
			controlledByDirector = true;
			
			_directorGO.gameObject.active = true;
			_directorCam.fov = 45;
			_directorCam.far = _startingFAR;
			controlledByDirector = true;
		}
		_directorCam.far = 175;
	}
	
	public void OnDirectorRelease()
	{
		if(!ignoreDirectors)
		{
			if(_directorCam != null)
			{
				// Deactivates the whole director GameObject; OnDirectorControl reactivates it.
				_directorGO.gameObject.active = false;
			}
			
			controlledByDirector = false;
		}
	}
	
	public void DirectorLookAtCar()
	{
		if(!ignoreDirectors)
		{
			_lookAtCar = true;
			
			// Throws unless _carFocus has been set. SetupPlayer assigns it.
			_directorGO.transform.LookAt(_carFocus.position);
			_lookAtPosition = _directorGO.transform.position;
		}
	}

	public void DirectorNoLookAt()
	{
		_lookAtCar = false;	
	}
	
	public void UpdateDirectorLookAt()
	{
		// Must be called repeatedly to keep tracking the car; the flag is set by DirectorLookAtCar
		// and cleared by DirectorNoLookAt and OnDirectorControl.
		if(_lookAtCar && !ignoreDirectors) 
		{
			_directorGO.transform.LookAt(_carFocus.position);
		}
	}
	
	private Vector3 camPositionLerped;
	private Vector3 newCamPosition;

	public void ShiftEffect()
	{
	}
	
	//Timer until effect is done!
	private IEnumerator WaitForShiftEnd()
	{
		yield return new WaitForSeconds(0.1f);
	}

}
