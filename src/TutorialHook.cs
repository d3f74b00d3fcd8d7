using UnityEngine;

/// <summary>
/// Marks an object the tutorial can point at, by the id of what it shows (a gacha box or tab).
/// </summary>
public class TutorialHook : MonoBehaviour
{
    public string _tutorialId = string.Empty;
}
