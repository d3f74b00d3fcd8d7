/*
 * Turns this object to face a camera each frame, found by name in the order Director Camera, Main
 * Camera, MainCamera. The search retries at each end of frame at start, and again in Update
 * whenever the camera reference is lost.
 */
using UnityEngine;
using System.Collections;

public class LookAtCamera : MonoBehaviour
{
	private Camera _cameraToLookAt;
	private bool _initialized;
	
	private void Start ()
	{
		StartCoroutine("Initialize");
	}
	
	private IEnumerator Initialize ()
	{
		while (!_initialized) {
			SetCamera();
			yield return new WaitForEndOfFrame();
		}
	}
	
	private void SetCamera ()
	{
		if (GameObject.Find ("Director Camera") != null) {
			_cameraToLookAt = GameObject.Find ("Director Camera").GetComponentInChildren<Camera>();
			_initialized = true;
		} else if (GameObject.Find ("Main Camera") != null) {
			_cameraToLookAt = GameObject.Find ("Main Camera").camera;
			_initialized = true;
		} else if (GameObject.Find ("MainCamera") != null) {
			_cameraToLookAt = GameObject.Find ("MainCamera").camera;
			_initialized = true;
		}
	}
	
	private void Update ()
	{
		if (_initialized && _cameraToLookAt != null) 
		{
			// Facing pauses while the camera's GameObject is inactive.
			if(_cameraToLookAt.gameObject.active )
			{
				transform.LookAt (_cameraToLookAt.transform);
			}
		} else {
			_initialized = false;
			SetCamera ();
		}
	}
}
