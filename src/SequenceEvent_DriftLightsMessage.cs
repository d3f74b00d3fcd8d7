using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when setting a Drift Lights 
/// </summary>
[EB.Sequence.MenuItem(Path="Events/Drift Lights Message")]
public class SequenceEvent_DriftLightsMessage : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Name of the event we respond to
    /// </summary>
    const string EVENT_NAME = "OnMessage";

    /// <summary>
    /// Output variable receiving the message
    /// </summary>
    [EB.Sequence.Variable(ExpectedType = typeof(DriftLightsMessageTarget),
                          Direction = EB.Sequence.Direction.Output)]
    public EB.Sequence.Runtime.Variable Message = EB.Sequence.Runtime.Variable.Null;

    /// <summary>
    /// Builds a message from the target so the output variable can carry it. A target that is not a
    /// string gives a null _message rather than an exception.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
        DriftLightsMessageTarget msg = new DriftLightsMessageTarget(target as string);

        // EventName is fixed to "OnMessage" inside the target class, so this test matches for
        // every target passed in.
        if (msg.EventName == EVENT_NAME)
        {
            Message.Value = msg;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Payload handed to the output variable. Its event name cannot be set from outside.
    /// </summary>
    public class DriftLightsMessageTarget
    {
        public string _message = string.Empty;

        string _eventName = "OnMessage";

        public DriftLightsMessageTarget(string message)
        {
            _message = message;
        }

        public string EventName
        {
            get { return _eventName; }
        }
    }
}
