using UnityEngine;

/// <summary>
/// The game's home for the sequences' shared variables, on the Setup object for the whole run. The
/// values themselves are kept by EB.Sequence.VariableManager under their names.
/// </summary>
public class SequenceVariableManager : MonoBehaviour
{
}
