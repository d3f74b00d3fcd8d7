/*
 * Holds a string in one of two modes. With an empty Name it keeps its own copy, which Init seeds
 * from IntialValue. With a Name it reads and writes through VariableManager under that key,
 * registering in Init and unregistering in Dispose.
 */
using UnityEngine;
using System;
using System.Text;
using EB.Sequence.Runtime;
using EB.Sequence;

/// <summary>
/// String variable, shared globally when it has a name
/// </summary>
[EB.Sequence.MenuItem(Path = "Variables/String", VariableType=typeof(string))]
public class SequenceVariable_String : EB.Sequence.Runtime.Variable
{
	[EB.Sequence.Property]
	public string IntialValue = string.Empty;

	[EB.Sequence.Property]
	public string Name = string.Empty;
	
	string _value = null;
	
	public bool IsGlobal { 
		get {return !string.IsNullOrEmpty(Name); }
	}
	
	
	public override object Value
	{
		get {
			if (IsGlobal)
			{
				// IntialValue is handed to GetString as the value it falls back on.
				return EB.Sequence.VariableManager.Instance.GetString(Name, IntialValue);
			}
			else
			{
				return _value;
			}
		}
		set {
			if (IsGlobal)
			{
				EB.Sequence.VariableManager.Instance.SetVariable(Name, (string)value);
			}
			else {
				
				_value = (string)value;
				
				// Only the local path calls ValueChanged here.
				ValueChanged();
			}
		}
	}
		
	public override void Init()
	{
		_value = IntialValue;
		base.Init();
		if (IsGlobal)
		{
			EB.Debug.Log(this.Parent.name);
			EB.Debug.Log("Name: " + Name);
			VariableManager.Instance.AddNode(this, Name);
		}
	}
		
	public override void Dispose()
	{
		if (IsGlobal) {
			// This mirrors the AddNode call in Init, so the same Name must still be set when the
			// node is disposed.
			VariableManager.Instance.RmvNode(this, Name);
		}
		base.Dispose();
	}
}
