using UnityEngine;

public class RotateAtSpeedOnYAxis : MonoBehaviour {
	
	public float rotateSpeed = 1;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Speed is given in degrees per second.
		gameObject.transform.Rotate(new Vector3(0.0f, Time.deltaTime * rotateSpeed, 0.0f));
	}
}
