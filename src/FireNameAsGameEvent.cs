/*
 * When a Player or FlipCar collider enters the trigger, this activates a sequence game event named
 * after this object.
 */
using UnityEngine;

public class FireNameAsGameEvent : MonoBehaviour {
	void OnTriggerEnter(Collider col)
	{
		if(col.tag == "Player" || col.tag == "FlipCar")
			EB.Sequence.Component.Activate(this.gameObject, this.gameObject.name, typeof(SequenceEvent_GameEvent)); 
	}
}
