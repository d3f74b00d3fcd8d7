/*
 * Turns a traffic cone into a trigger that, when the player touches it, switches to physics, is
 * flung upward with spin and a sound, then is destroyed once below height zero.
 */
using UnityEngine;
using System.Collections;

public class Pylon : MonoBehaviour {

	public static AudioEvent _pylonAudioEvent;
	private Vector3 origPosition = new Vector3();
	private Vector3 origRotation = new Vector3();

	// Use this for initialization
	void Start () {
		// All cones share one audio event, created by the first Start.
		if (_pylonAudioEvent == null) 
			_pylonAudioEvent = ((GameObject)Instantiate(Resources.Load("Audio/AudioEvent_PHX_TrafficCone"))).GetComponent<AudioEvent>();
		transform.position = new Vector3(transform.position.x, 0.01f, transform.position.z);
		collider.isTrigger = true;
		rigidbody.isKinematic = true;
		rigidbody.useGravity = false;

	}


	void OnTriggerEnter(Collider col)
	{
		if(col.gameObject.tag == "Player")
		{		
			rigidbody.isKinematic = false;
			rigidbody.useGravity = true;
			rigidbody.velocity = new Vector3(0,10,0);
			rigidbody.AddExplosionForce(100, col.transform.position, 0);
			rigidbody.AddTorque(new Vector3(Random.Range(-100, 100), Random.Range(-100, 100), Random.Range(-100, 100)));
			AudioBridge.Play(_pylonAudioEvent);
			StartCoroutine("WaitToDestroy");
		}
	}

	IEnumerator WaitToDestroy()
	{
		// The delay lets the upward launch lift the cone before the height check.
		yield return new WaitForSeconds(0.25f);
		while(transform.position.y > 0)
		{
			yield return new WaitForSeconds(0.1f);
		}
		Destroy(gameObject);
	}

}
