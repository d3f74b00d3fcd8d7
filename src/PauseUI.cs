using UnityEngine;

// The race's pause screen, opened by the HUD's pause button (PauseButton) with the race frozen: Resume, or the back
// key, closes it and the HUD counts the race back in; Quit leaves the race for the garage.
public class PauseUI : MonoBehaviour
{
    void OnResumeClicked()
    {
        ScreenManager.Instance.CloseScreen("PauseUI");
        RaceManager.Instance.HUDManager.OnGameplayResume();
    }

    void OnQuitClicked()
    {
        AudioControl.Mute(false);
        RaceManager.Instance.ResetRace();
        Setup.Instance.LoadMainScene();
    }

    void OnBackClicked()
    {
        OnResumeClicked();
    }
}
