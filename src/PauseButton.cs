using UnityEngine;

// The race's pause button: freezes the race (time, camera directors, both engines, sound, pausable effects, the
// fps capture) and opens the pause screen; the HUD's resume countdown (GameHud.OnGameplayResume) undoes each step.
public class PauseButton : MonoBehaviour
{
    void OnClick()
    {
        ButtonHit();
    }

    public void ButtonHit()
    {
        if (!RaceManager.Instance.AllowPause || RaceManager.Instance.RaceEnded || ScreenManager.Instance.GetScreen("PauseUI") != null)
        {
            return;
        }

        Time.timeScale = 0;
        foreach (GameObject dir in GameObject.FindGameObjectsWithTag("Director"))
        {
            Director director = dir.GetComponent<Director>();
            if (director != null)
            {
                director.enabled = false;
            }
        }
        RaceManager.EnablePlayerEngine(false);
        RaceManager.EnableAIEngine(false);
        AudioControl.Mute(true);
        PauseManager.PauseAll();
        FPSHUD.Instance.ToggleCaptureAverageRaceFps(false);
        ScreenManager.Instance.OpenScreen("PauseUI", false);
    }
}
