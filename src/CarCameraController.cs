/*
 * Copies the position and rotation of a followed object onto this one every frame; OnPlayerReady
 * sets that object, and until then nothing moves.
 */
using UnityEngine;

public class CarCameraController : MonoBehaviour {
	public GameObject _locator_camera_drift_left;
	
	void Start ()
	{

	}
	
	void Update ()
	{
		if ( _locator_camera_drift_left == null ) {			
			return;
		}
		
		transform.position = _locator_camera_drift_left.transform.position;
		transform.rotation = _locator_camera_drift_left.transform.rotation;
	}
	
	void OnPlayerReady(GameObject player)
	{
		_locator_camera_drift_left = player;
	}
}
