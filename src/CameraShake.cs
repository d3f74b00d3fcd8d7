using UnityEngine;

/// <summary>
/// Jitters the local position and rotation by amounts that grow with the player car's speed, and
/// stays idle until Initialize has set a controller.
/// </summary>
public class CameraShake : MonoBehaviour {
	DragCameraController _dcc;
	GameObject _playerCar;
	public CarEngine _playerCarEngine;
	
	float _maxRotation = 0.75f;
	
	float _maxAmplitude;
	float timer = 0.0f;
	
	float _speedMultiplier;
	float _maxRandomRange;
	
	float _minDamping = 7.5f;
	float _maxDamping = 12.5f;
	
	float _minSpeedThreshold = 10.0f;
	float _maxSpeedThreshold = 50.0f;
	
	float _damping = 0.5f;
	
	Vector3 _newTargetPosition = Vector3.zero;
	Vector3 _newTargetRotation = Vector3.zero;
	
	bool _enabled = true;

	//Setting up the dcc
	void Initialize (DragCameraController newDCC) {
		_dcc = newDCC;
		if (_dcc != null) {
			_playerCar = _dcc._playerCar;
			_playerCarEngine = _dcc._playerCarEngine;
		}
	}
	
	void Update () {
		if (_dcc != null && _enabled == true) {
		
			// Timer runs from 0 to pi. At a damping of 10, one cycle takes about 0.1 seconds.
			timer += (Time.deltaTime * 3.1415927f ) * _damping;
	
			//The random range we should use for our vibration depends how fast we're going
			_speedMultiplier = Mathf.Clamp01( (_playerCarEngine.Speed - _minSpeedThreshold) / (_maxSpeedThreshold-_minSpeedThreshold) );
			_maxRandomRange = _speedMultiplier;
			
			//If we're done with one random timer, do it all again!
			if (timer > 3.1415927f) {
				//Lets generate some new points!
				SetDamping();
				SetNewTargetPosition();
				SetNewTargetRotation();
				// Subtracting pi instead of resetting to zero keeps any overshoot, so the cycle
				// length stays steady.
				timer -=  3.1415927f;
			}
			//Other wise lets lerp to the end!
			else {
				transform.localPosition = Vector3.Lerp(transform.localPosition, _newTargetPosition, Time.deltaTime * _damping);
				transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(_newTargetRotation), Time.deltaTime * _damping);	
			}
			
		}
	}

	//Set a new random target vector3 position
	void SetNewTargetPosition () {
		// Flips the sign of y on each new target so the camera bobs up and down. X and z are
		// always zero.
		if ( _newTargetPosition.y > 0.0f) {
			// Nothing in this class assigns _maxAmplitude, so it stays zero and this offset is
			// zero unless it is set some other way.
			_newTargetPosition = ( Random.insideUnitSphere * _maxRandomRange) * _maxAmplitude;
			_newTargetPosition = new Vector3( _newTargetPosition.x * 0.0f, Mathf.Abs( _newTargetPosition.y ) * 1.25f,0.0f);	
		} else {
			_newTargetPosition = ( Random.insideUnitSphere * _maxRandomRange) * _maxAmplitude;
			_newTargetPosition = new Vector3( _newTargetPosition.x * 0.0f, -Mathf.Abs( _newTargetPosition.y ) * 1.25f,0.0f);	
		}
	}

	//Sets new Quaternion rotation
	void SetNewTargetRotation () {
		// Only pitch (x) gets a random angle. Yaw is multiplied by zero. The range is up to ±0.75
		// degrees at full speed.
		_newTargetRotation = new Vector3 (Random.Range(-_maxRandomRange * _maxRotation, _maxRandomRange * _maxRotation), Random.Range(-_maxRandomRange * _maxRotation, _maxRandomRange * _maxRotation) * 0.0f ,0.0f) ;
	}
	
	void SetDamping () {
		// Damping ranges from 7.5 to 12.5 with speed, plus or minus 2.5 of random jitter, so it
		// can go as low as 5.
		_damping = Mathf.Lerp(_minDamping, _maxDamping, _speedMultiplier) + Random.Range(-2.5f, 2.5f);
	}
	
	public void Enable (bool isEnabled) {
		_enabled = isEnabled;
	}
	
}
