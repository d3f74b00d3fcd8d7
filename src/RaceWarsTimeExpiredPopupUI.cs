using UnityEngine;

// The popup the garage opens once when the race wars challenge runs out of time.
public class RaceWarsTimeExpiredPopupUI : MonoBehaviour
{
    // Set by the garage when it opens the popup, so it opens only once.
    public static bool _timeoutOpen = false;

    void OnBackClicked()
    {
        ScreenManager.Instance.ClosePopup("RaceWarsTimeExpiredPopupUI");
        ScreenManager.Instance.BroadcastMessage("OnRaceWarsChallengeClosed", SendMessageOptions.DontRequireReceiver);
    }
}
