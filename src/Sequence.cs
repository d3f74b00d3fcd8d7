/*
 * Sequence component that starts its sequence automatically from Unity's Start.
 */
using UnityEngine;
using EB.Sequence;

public class Sequence : EB.Sequence.Component
{
	protected virtual void Start()
	{
		StartSequence();
	}
}
