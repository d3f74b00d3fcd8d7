/*
 * At start, once, sets this object's yaw to the Main Camera's yaw plus 180, throwing if that
 * camera is absent.
 */
using UnityEngine;

public class RaceTransitionSnapRotation : MonoBehaviour
{
	private Camera _cameraToLookAt;
	
	void Start ()
	{
		_cameraToLookAt = GameObject.Find ("Main Camera").GetComponentInChildren<Camera>();
		transform.eulerAngles = new Vector3 (transform.eulerAngles.x, _cameraToLookAt.transform.eulerAngles.y + 180, transform.eulerAngles.z);
	}
}
