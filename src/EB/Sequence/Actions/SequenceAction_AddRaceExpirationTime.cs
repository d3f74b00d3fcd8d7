/*
 * Sequence action that gives a race's class a time limit, stored as an expiry of the current time
 * plus the tuned boss pink-slip limit, then fires Done.
 */
using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;


namespace EB.Sequence.Actions
{
	[MenuItem(Path="Actions/Add Race Expiration Time")]
	public class SequenceAction_AddRaceExpirationTime : Action
	{
		/// <summary> The race id </summary>
		[Variable(Direction=Direction.In, ExpectedType=typeof(string))]
		public global::EB.Sequence.Runtime.Variable _raceId = global::EB.Sequence.Runtime.Variable.Null;
		
		/// <summary> The Race mode. </summary>
		[Property(MapTo=typeof(RaceDB.RACE_MODE))]
		public int RaceMode = 4;
		
		/// <summary>
		/// When true, a race already played gets no expiry and the action exits straight away.
		/// </summary>
		[Property]
		public bool AddExpiryTimeIfNotPlayed = true;

		/// <summary> Exit trigger. </summary>
		[Trigger]
		public global::EB.Sequence.Runtime.Trigger Done = new global::EB.Sequence.Runtime.Trigger();

		[Entry]
		public void AddExpirationTime()
		{
			string raceId = _raceId.Value.ToString();
			
			if (AddExpiryTimeIfNotPlayed && Profile.Instance.IsRacePlayed(raceId))
			{
				Done.Invoke();
				return;
			}

			// The expiry is keyed by the race's class from RaceDB rather than by the race id
			// itself.
			Profile.Instance.AddBossPinkSlipExpiryTime (RaceDB.GetClass (raceId), EB.Time.Now + Tuning.Instance.BossPinkSlipRaceTimeLimit);

			Done.Invoke();
		}
	}
}
