using UnityEngine;

/// <summary>
/// Debug switches. debugUnlock shows hidden and used cars and hidden parts; it is off in a normal game.
/// </summary>
public static class DebugMenu
{
    public static bool debugUnlock;

    public static void DeletePlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }
}
