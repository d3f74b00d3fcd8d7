/*
 * Holds the DriftQualityMessageTarget that SequenceEvent_DriftQualityMessage writes into its
 * Message output, so that later sequence nodes can read the same object back through Value.
 */
using UnityEngine;
using EB.Sequence.Runtime;
using EB.Sequence;

/// <summary>
/// Variable holding a Drift Quality message
/// </summary>
[EB.Sequence.MenuItem(Path="Variables/Drift Quality Message", VariableType = typeof(SequenceEvent_DriftQualityMessage.DriftQualityMessageTarget))]
public class SequenceVariable_DriftQualityMessage : EB.Sequence.Runtime.Variable
{

    SequenceEvent_DriftQualityMessage.DriftQualityMessageTarget _DriftQualityMessage = null;

    public override object Value
    {
        get { return _DriftQualityMessage; }
        // The cast throws InvalidCastException for any other type, while null passes and empties
        // the slot.
        set { _DriftQualityMessage = (SequenceEvent_DriftQualityMessage.DriftQualityMessageTarget)value; }
    }

}
