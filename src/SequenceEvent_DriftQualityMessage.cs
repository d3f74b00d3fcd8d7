using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when setting a Drift Quality
/// </summary>
[EB.Sequence.MenuItem(Path = "Events/Drift Quality Message")]
public class SequenceEvent_DriftQualityMessage : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Name of the event we respond to
    /// </summary>
    const string EVENT_NAME = "OnMessage";

    /// <summary>
    /// Output variable receiving the message
    /// </summary>
    [EB.Sequence.Variable(ExpectedType = typeof(DriftQualityMessageTarget),
                          Direction = EB.Sequence.Direction.Output)]
    public EB.Sequence.Runtime.Variable Message = EB.Sequence.Runtime.Variable.Null;

    /// <summary>
    /// Builds a message from the target. A non-string target gives a null _message instead of
    /// throwing.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
        DriftQualityMessageTarget msg = new DriftQualityMessageTarget(target as string);

        // EventName always returns "OnMessage", which equals EVENT_NAME, so this branch is taken
        // on every call.
        if (msg.EventName == EVENT_NAME)
        {
            Message.Value = msg;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Payload for the output variable. Only the message text varies; the event name is fixed at
    /// construction.
    /// </summary>
    public class DriftQualityMessageTarget
    {
        public string _message = string.Empty;

        string _eventName = "OnMessage";

        public DriftQualityMessageTarget(string message)
        {
            _message = message;
        }

        public string EventName
        {
            get { return _eventName; }
        }
    }
}
