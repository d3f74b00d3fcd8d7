using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when the game raises the game event of this name
/// </summary>
[EB.Sequence.MenuItem(Path = "Events/Game Event")]
public class SequenceEvent_GameEvent : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Name of the game event to respond to
    /// </summary>
    [EB.Sequence.Property]
    public string eventName = string.Empty;

    /// <summary>
    /// The game raises its events with the event's name as the target.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
        return (target as string) == eventName;
    }
}
