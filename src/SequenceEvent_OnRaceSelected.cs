using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when a race is selected
/// </summary>
[EB.Sequence.MenuItem(Path = "Events/On Race Selected")]
public class SequenceEvent_OnRaceSelected : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Id of the race to match; empty matches any race
    /// </summary>
	[EB.Sequence.Property]
    public string _raceID = string.Empty;

    /// <summary>
    /// An empty _raceID accepts any race. Otherwise the target's ToString() must equal it exactly.
    /// A null target throws.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
        string thisID = target.ToString();
		if (!string.IsNullOrEmpty(_raceID)) 
		{
			return (_raceID == thisID);
		}
		else 
		{
			return true;
		}
    }    

}
