/*
 * Holds the DriftLightsMessageTarget that SequenceEvent_DriftLightsMessage writes into its Message
 * output, so that later sequence nodes can read it back through Value.
 */
using UnityEngine;
using EB.Sequence.Runtime;
using EB.Sequence;

/// <summary>
/// Variable holding a Drift Lights message
/// </summary>
[EB.Sequence.MenuItem(Path="Variables/Drift Lights Message", VariableType = typeof(SequenceEvent_DriftLightsMessage.DriftLightsMessageTarget))]
public class SequenceVariable_DriftLightsMessage : EB.Sequence.Runtime.Variable
{

    SequenceEvent_DriftLightsMessage.DriftLightsMessageTarget _DriftLightsMessage = null;

    public override object Value
    {
        get { return _DriftLightsMessage; }
        // The cast throws InvalidCastException for any other type, while null passes and empties
        // the slot.
        set { _DriftLightsMessage = (SequenceEvent_DriftLightsMessage.DriftLightsMessageTarget)value; }
    }

}
