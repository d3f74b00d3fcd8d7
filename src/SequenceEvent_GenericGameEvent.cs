using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when a game event with a matching name is raised
/// </summary>
[EB.Sequence.MenuItem(Path = "Events/Generic Game Event")]
public class SequenceEvent_GenericGameEvent : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Name of the game event to respond to
    /// </summary>
	[EB.Sequence.Property]
    public string eventName = string.Empty;

    /// <summary>
    /// Output variable receiving the event object
    /// </summary>
    [EB.Sequence.Variable(ExpectedType = typeof(GenericGameEventTarget),
                          Direction = EB.Sequence.Direction.Output)]
    public EB.Sequence.Runtime.Variable eventObject = EB.Sequence.Runtime.Variable.Null;

    /// <summary>
    /// Fires only when the raised event's name equals the configured eventName. The match is
    /// case-sensitive and exact.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
		// The target must be a GenericGameEventTarget. Any other type throws InvalidCastException,
		// and a null target throws on the next line.
		GenericGameEventTarget msg = (GenericGameEventTarget) target;

		if (msg._eventName == eventName)
        {
            eventObject.Value = msg;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pairs an event name with an arbitrary payload object, which may be null.
    /// </summary>
    public class GenericGameEventTarget
    {
		public object _eventObject;
		public string _eventName = string.Empty;

		public GenericGameEventTarget(string eventName, object eventObject)
        {
			this._eventName = eventName;
			this._eventObject = eventObject;
        }
    }
}
