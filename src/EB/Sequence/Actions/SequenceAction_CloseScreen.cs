/*
 * Sequence action that closes the named screen, but only when the name is non-empty and
 * ScreenManager reports that screen open; it fires no trigger.
 */
using UnityEngine;
using EB.Sequence;

namespace EB.Sequence.Actions
{
	[MenuItem(Path="Actions/Close Screen")]
	public class SequenceAction_CloseScreen : EB.Sequence.Runtime.Action
	{				
		/// <summary> Name of screen to close. </summary>
		[Property]
		public string ScreenName = string.Empty;
		
		[Entry]
		public void Apply()
		{
			if (!string.IsNullOrEmpty(ScreenName) && ScreenManager.Instance.IsScreenOpen(ScreenName) == true)
				ScreenManager.Instance.CloseScreen(ScreenName);
		}
	}
}
