using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when a race is completed
/// </summary>
[EB.Sequence.MenuItem(Path = "Events/On Race Complete")]
public class SequenceEvent_OnRaceComplete : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Id of the race to match
    /// </summary>
	[EB.Sequence.Property]
    public string RaceID = string.Empty;

    /// <summary>
    /// A non-string target becomes null, and the empty default RaceID never equals null. Unlike
    /// race selection, an empty ID here does not match everything.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
        string thisID = target as string;
        if (RaceID == thisID)
        {
            return true;
        }

        return false;
    }
}
