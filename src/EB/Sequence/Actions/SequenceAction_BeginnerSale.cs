/*
 * Sequence action whose single entry opens the SaleUI popup through ScreenManager; it invokes no
 * trigger afterwards.
 */
using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

namespace EB.Sequence.Actions
{
	[MenuItem(Path="Actions/Beginner Sale")]
	public class SequenceAction_BeginnerSale : Action
	{
		[Trigger]
		public global::EB.Sequence.Runtime.Trigger Finished = new global::EB.Sequence.Runtime.Trigger();
		
		[Entry]
		public void StartBeginnerSale()
		{
			ScreenManager.Instance.OpenPopup("SaleUI", true);
		}
	}
	
}
