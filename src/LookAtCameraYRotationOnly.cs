/*
 * Yaws this object to face BillboardTarget.Target while keeping it upright; on slow devices it is
 * disabled, so Update never runs there.
 */
using UnityEngine;

public class LookAtCameraYRotationOnly : MonoBehaviour
{
	void Start()
	{
		if(RenderQualitySettings.IsSlowDevice())
		{
			enabled = false;
		}
	}
	
	void Update ()
	{
		if (BillboardTarget.Target != null) 
		{
			Vector3 forward = BillboardTarget.Target.position - transform.position;
			forward.y = 0; // clamp the looking direction 
			
			transform.LookAt(transform.position + forward);
		}
	}
}
