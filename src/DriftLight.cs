/*
 * When a Player-tagged collider enters the trigger, this activates a drift-lights sequence message
 * from this object, passing lightNumber as a string.
 */
using UnityEngine;

public class DriftLight : MonoBehaviour {
	private UISprite _thisSprite;
	public Color _onColor;

	public int lightNumber;
	// Use this for initialization
	void Start () {
		_thisSprite = gameObject.GetComponent<UISprite>();
	}
	
		void OnTriggerEnter( Collider col)
	{
		if(col.tag == "Player")
		{
			EB.Sequence.Component.Activate(this.gameObject, this.lightNumber.ToString(), typeof(SequenceEvent_DriftLightsMessage)); 
		}
	}
}
