/*
 * Holds the GenericGameEventTarget that SequenceEvent_GenericGameEvent stores in its eventObject
 * output, so that later nodes can read the event name and payload.
 */
using UnityEngine;
using System;
using EB.Sequence.Runtime;
using EB.Sequence;

/// <summary>
/// Variable holding a generic game event
/// </summary>
[EB.Sequence.MenuItem(Path="Variables/Generic Object", VariableType = typeof(SequenceEvent_GenericGameEvent.GenericGameEventTarget))]
public class SequenceVariable_GenericObject : EB.Sequence.Runtime.Variable
{
	SequenceEvent_GenericGameEvent.GenericGameEventTarget _genericObject = null;

    public override object Value
    {
        get { return _genericObject; }
		// The cast throws InvalidCastException for any other type, while null is accepted.
		set { _genericObject = (SequenceEvent_GenericGameEvent.GenericGameEventTarget)value; }
    }

}
