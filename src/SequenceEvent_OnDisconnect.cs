using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

// Event that gets triggered when the network manager tells us we've lost connectivity

[EB.Sequence.MenuItem(Path = "Events/OnDisconnect")]
public class SequenceEvent_OnDisconnect : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Ignores instigator and target and fires on every activation check it receives.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
        return true;
    }    
}
