using UnityEngine;
using EB.Sequence;
using EB.Sequence.Runtime;

/// <summary>
/// Event Triggered when a button is clicked
/// </summary>
[EB.Sequence.MenuItem(Path="Events/OnButtonClick")]
public class SequenceEvent_OnButtonClick : EB.Sequence.Runtime.Event
{
    /// <summary>
    /// Id to match; empty matches any button
    /// </summary>
	[EB.Sequence.Property]
    public string TutorialId = string.Empty;

    /// <summary>
    /// An empty TutorialId accepts every click. Otherwise the target's ToString() must equal it
    /// exactly. A null target throws.
    /// </summary>
    public override bool CheckActivate(GameObject instigator, object target)
    {
        string thisID = target.ToString();
		if (!string.IsNullOrEmpty(TutorialId)) 
		{
			return (TutorialId == thisID);
		}
		else {
						return true;
				}
    }    

}
