using UnityEngine;
using System;
using EB.Sequence;
using EB.Sequence.Runtime;

namespace EB.Sequence.Actions
{
	[MenuItem(Path="Actions/Copy Position")]
	public class SequenceAction_CopyPosition: global::EB.Sequence.Runtime.Action
	{
		[Variable(ExpectedType=typeof(GameObject))]
		public global::EB.Sequence.Runtime.Variable From = global::EB.Sequence.Runtime.Variable.Null;

		[Variable(ExpectedType=typeof(GameObject))]
		public global::EB.Sequence.Runtime.Variable To = global::EB.Sequence.Runtime.Variable.Null;

		[Property]
		public bool _copyPosition = true;

		[Property]
		/// <summary> Applies position offset over position from 'From' object </summary>
		public Vector3 _positionOffset = Vector3.zero;

		[Property]
		/// <summary> Applies local position offset over position applied from 'From' object </summary>
		public Vector3 _localPositionOffset = Vector3.zero;
		
		[Property]
		/// <summary> Copy the target's rotation </summary>
		public bool _copyRotation = true;

		[Property]
		/// <summary> Applies rotation offset over rotation from 'From' object </summary>
		public Vector3 _rotationOffset = Vector3.zero;

		[Property]
		/// <summary> Applies local rotation offset over rotation applied from 'From' object </summary>
		public Vector3 _localRotationOffset = Vector3.zero;

		[Trigger]
		public global::EB.Sequence.Runtime.Trigger Out = new global::EB.Sequence.Runtime.Trigger();
		
		#region Action implementation
		[Entry]
		public void Copy()
		{
			GameObject targetFrom = (GameObject)From.Value;
			GameObject targetTo = (GameObject)To.Value;

			if(targetFrom == null)
				EB.Debug.LogWarning("'From' Value is null on CopyPosition node in Sequence: " + Parent.name);
			
			if(targetTo == null)
				EB.Debug.LogWarning("'To' Value is null on CopyPosition node in Sequence: " + Parent.name);
			
			// A missing object logs a warning, then still fires Out without changing anything.
			if (targetFrom == null || targetTo == null)
			{
				Out.Invoke();
				return;
			}

			if(_copyPosition)
			{
				// Copies the local position, so the result matches in world space only when both
				// objects share the same parent space.
				targetTo.transform.localPosition = targetFrom.transform.localPosition + _localPositionOffset;
				// The world offset is added after the local copy, so _positionOffset (0,1,0)
				// raises the object one unit in world Y whatever its parent.
				targetTo.transform.position += _positionOffset;
			}
			
			if(_copyRotation)
			{
				// Adds the offset to the source's local Euler angles before converting, for
				// example (0,90,0) + (0,10,0) = (0,100,0).
				targetTo.transform.localRotation = Quaternion.Euler(targetFrom.transform.localEulerAngles + _localRotationOffset);
				// Transform.Rotate with one Vector3 turns in the object's own space, applied after
				// the copied rotation.
				targetTo.transform.Rotate(_rotationOffset);
			}
					
			Out.Invoke();
		}
		#endregion
	}
}
