/*
 * Holds the HudMessageSETarget that SequenceEvent_HudMessage places in its Message output, making
 * the text, color and duration readable by later nodes.
 */
using UnityEngine;
using EB.Sequence.Runtime;
using EB.Sequence;

/// <summary>
/// Variable holding a HUD message
/// </summary>
[EB.Sequence.MenuItem(Path="Variables/Hud Message", VariableType = typeof(SequenceEvent_HudMessage.HudMessageSETarget))]
public class SequenceVariable_HudMessage : EB.Sequence.Runtime.Variable
{

    SequenceEvent_HudMessage.HudMessageSETarget _hudMessage = null;

    public override object Value
    {
        get { return _hudMessage; }
        // A value of any other type throws InvalidCastException.
        set { _hudMessage = (SequenceEvent_HudMessage.HudMessageSETarget)value; }
    }

}
