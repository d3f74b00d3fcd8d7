/*
 * Sequence action that turns on or off the CameraShake component found on the GameObject named DC.
 */
using UnityEngine;
using EB.Sequence;

namespace EB.Sequence.Actions
{
	[MenuItem(Path="Actions/Camera Shake")]
	public class SequenceAction_CameraShake : EB.Sequence.Runtime.Action
	{				
		[Property]
		public int amount = 0;
		
		[Entry]
		public void Enable()
		{
			// Each entry looks the object up by name again rather than caching it.
			GameObject rc = GameObject.Find("DC");
			CameraShake cameraShake = rc.GetComponent<CameraShake>();
			
			cameraShake.Enable(true);
		}
		
		[Entry]
		public void Disable()
		{
			GameObject rc = GameObject.Find("DC");
			CameraShake cameraShake = rc.GetComponent<CameraShake>();
			
			cameraShake.Enable(false);			
		}
	}
}
