/*
 * Sequence action with two entries that set or clear the shared
 * DirectorInformation.LerpToNextCamera flag, each then firing Finished.
 */
using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

namespace EB.Sequence.Actions
{
	[MenuItem(Path="Actions/Camera Lerp")]
	public class SequenceAction_CameraLerp : Action
	{
		/// <summary> Exit trigger. </summary>
		[Trigger]
		public global::EB.Sequence.Runtime.Trigger Finished = new global::EB.Sequence.Runtime.Trigger();
		
		[Entry]
		public void Enable()
		{
			DirectorInformation.LerpToNextCamera = true;
			// The flag is set first, so listeners to the OnCameraLerp game event see it already
			// on; Disable raises no event.
			global::EB.Sequence.Component.Activate(null, "OnCameraLerp", typeof(SequenceEvent_GameEvent));
			
			Finished.Invoke();
		}
		
		[Entry]
		public void Disable()
		{
			DirectorInformation.LerpToNextCamera = false;			

			Finished.Invoke();
		}
	}
}
