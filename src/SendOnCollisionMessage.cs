/*
 * Passes the other object from each trigger or collision entry to the method named by _methodName
 * on _receiver, via SendMessage.
 */
using UnityEngine;

public class SendOnCollisionMessage:MonoBehaviour
{
	public GameObject _receiver;
	public string _methodName = string.Empty;
		
	private void OnTriggerEnter( Collider collider )
    {
		SendCollisionMessage(collider.gameObject);
    }

	private void OnCollisionEnter(Collision collision)
	{
		SendCollisionMessage(collision.gameObject);
	}

	private void SendCollisionMessage( GameObject gameObj )
	{
		// Nothing is sent until both a receiver and a method name are set.
		if(_receiver == null || _methodName.Equals(string.Empty))
			return;
		
		_receiver.SendMessage(_methodName,gameObj);
	}
}
