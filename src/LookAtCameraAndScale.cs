/*
 * Faces a camera and scales with its distance, so the object's on-screen size stays roughly
 * steady. It prefers Main Camera and switches to Director Camera when the current camera is
 * disabled.
 */
using UnityEngine;
using System.Collections;

public class LookAtCameraAndScale : MonoBehaviour
{
	private Camera _cameraToLookAt;
	private bool _initialized;
	
	float _startingDistance;
	float _scaleFactor = 1.2f;
	
	Vector3 _origScale;
	
	Vector3 _lastLookAtPosition;
	
	private void Start ()
	{
		StartCoroutine("Initialize");
	}
	
	private IEnumerator Initialize ()
	{
		while (!_initialized) {

			SetMainCamera ();
			if (_initialized) {
				_origScale = transform.localScale;
				// Original scale and distance are taken once, at the first find, and are kept
				// after a camera switch.
				_startingDistance = Vector3.Magnitude(_cameraToLookAt.transform.position - transform.position);
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	private void SetMainCamera ()
	{
		if (GameObject.Find ("Main Camera") != null) {
			_cameraToLookAt = GameObject.Find ("Main Camera").GetComponentInChildren<Camera>();
			_initialized = true;
			_lastLookAtPosition = _cameraToLookAt.transform.position;
		}
	}
	
	private void SetDirectorCamera ()
	{
		if (GameObject.Find ("Director Camera") != null) {
			_cameraToLookAt = GameObject.Find ("Director Camera").GetComponentInChildren<Camera>();
			_initialized = true;
			_lastLookAtPosition = _cameraToLookAt.transform.position;
		}
	}
	
	private void Update ()
	{
		if (_initialized && _cameraToLookAt != null) {
			if(_cameraToLookAt.enabled)
			{
				if(_cameraToLookAt.gameObject.active )
				{
					// Aims at a point a small fraction of the way from last frame's camera
					// position toward the current one, about 8 percent at 60 fps.
					transform.LookAt (Vector3.Lerp(_lastLookAtPosition, _cameraToLookAt.transform.position, Time.deltaTime * 5f));
					float currentDistance = Vector3.Magnitude(_cameraToLookAt.transform.position - transform.position);
					// Scale follows the distance ratio raised to 1.2; twice the starting distance
					// gives about 2.3 times the original scale.
					float distanceScale = Mathf.Pow(currentDistance/_startingDistance, _scaleFactor);
					
					transform.localScale = _origScale * distanceScale;
					
				}
				
				// Overrides the yaw set by LookAt: a fixed local 90 degrees under Main Camera,
				// otherwise the director camera's yaw plus 180.
				if(_cameraToLookAt.name == "Main Camera") {
					transform.localEulerAngles = new Vector3 (transform.localEulerAngles.x, 90, transform.localEulerAngles.z);
				}
				else {
					transform.eulerAngles = new Vector3(transform.eulerAngles.x, 180 + _cameraToLookAt.transform.eulerAngles.y, transform.eulerAngles.z);
				}
			}
			else
			{
				SetDirectorCamera ();	
			}
			_lastLookAtPosition = _cameraToLookAt.transform.position;
		}
	}
}
