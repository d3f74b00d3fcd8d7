/*
 * Sequence action that waits until no level-up popups remain, asks the login manager once to
 * change the user's name, and fires Out when the local user has a name.
 */
using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;


namespace EB.Sequence.Actions
{
	[MenuItem(Path="Actions/Change Name")]
	public class SequenceAction_ChangeName : Action
	{
		private bool _isReady = false;
		/// <summary>
		/// Keeps ChangeName from being requested again on later frames.
		/// </summary>
		private bool _inProgress = false;

		/// <summary> Exit trigger. </summary>
		[Trigger(EditorName = "Out")]
		public global::EB.Sequence.Runtime.Trigger Out = new global::EB.Sequence.Runtime.Trigger();



		[Entry]
		public void Login()
		{
			// A user who already has a name skips the rename entirely.
			if (EB.Sparx.Hub.Instance.LoginManager.LocalUser.HasName)
			{
				Out.Invoke();
			}
			else
			{
				if (Profile.Instance.NumOfLevelUpPopups == 0)
				{
					_isReady = true;
				}

				this.Activate();
			}
		}
		
		public override bool Update()
		{
			if (!_isReady && Profile.Instance.NumOfLevelUpPopups == 0)
			{
				_isReady = true;
			}

			if (_isReady && !_inProgress)
			{
				_inProgress = true;
				EB.Sparx.Hub.Instance.LoginManager.ChangeName();
			}

			if (EB.Sparx.Hub.Instance.LoginManager.LocalUser.HasName)
			{
				Out.Invoke();
				// Returning false ends the per-frame updates after Out has fired.
				return false;
			}

			return true;
		}
	}
}
