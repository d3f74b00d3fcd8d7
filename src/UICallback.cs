using UnityEngine;
/// <summary>
/// This script is just to be placed onto a Button. It allows to send
/// OnClick events to another gameObject/MonoBehaviour, without having
/// to define a class for each specific instance. This script is
/// attached to anything that has a collider calls the targeted method
/// OnClick (mouse up without drag).
/// </summary>
[AddComponentMenu("NGUI/UICallback")]
[RequireComponent(typeof(Collider))]
public class UICallback : MonoBehaviour
{

	public MonoBehaviour Target;
	public string Method;

	/// <summary>
	/// With no Target the button's own GameObject receives Method; RequireReceiver logs an error if
	/// nothing implements it.
	/// </summary>
	void OnClick() { if (Target != null) Target.SendMessage(Method, gameObject, SendMessageOptions.RequireReceiver); else gameObject.SendMessage(Method, gameObject, SendMessageOptions.RequireReceiver); }
}
