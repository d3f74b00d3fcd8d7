/*
 * Lets a sequence react to a HUD message: CheckActivate receives a HudMessageSETarget carrying
 * text, color and duration, and on a name match stores it in the Message output for later nodes.
 */
using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when a HUD message is sent
/// </summary>
[EB.Sequence.MenuItem(Path = "Events/Hud Message")]
public class SequenceEvent_HudMessage : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Name of the event we respond to
    /// </summary>
    const string EVENT_NAME = "OnHudMessage";

    /// <summary>
    /// Output variable receiving the message
    /// </summary>
    [EB.Sequence.Variable(ExpectedType = typeof(HudMessageSETarget),
                          Direction = EB.Sequence.Direction.Output)]
    public EB.Sequence.Runtime.Variable Message = EB.Sequence.Runtime.Variable.Null;

    public override bool CheckActivate(GameObject instigator, object target)
    {
        // This is a direct cast, so a target of any other type throws InvalidCastException rather
        // than returning false; a null target passes here and then fails below.
        HudMessageSETarget msg = (HudMessageSETarget)target;

        // _eventName is private and set only by its initializer, so every HudMessageSETarget
        // reports OnHudMessage and this test passes for any non-null message.
        if (msg.EventName == EVENT_NAME)
        {
            Message.Value = msg;
            return true;
        }

        return false;
    }

    public class HudMessageSETarget
    {
        public string _message = string.Empty;
        public Color _color = Color.white;
        public float _duration = 1.0f;

        string _eventName = "OnHudMessage";

        public HudMessageSETarget(string message, Color color, float duration)
        {
            _message = message;
            _color = color;
            _duration = duration;
        }

        public string EventName
        {
            get { return _eventName; }
        }
    }
}
