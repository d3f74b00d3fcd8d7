using UnityEngine;

// The legal notices screen opened from the options; the back button closes it.
public class LegalTextUI : MonoBehaviour
{
    void OnBackClicked()
    {
        ScreenManager.Instance.CloseScreen();
    }
}
