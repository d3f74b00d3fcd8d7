using UnityEngine;

// Warns once that the race wars opponent is tough (difficulty at or over Tuning's RWDifficultyWarning). OK goes on
// to the race through the challenge popup's closing; back returns to the map instead.
public class RaceWarsWarningUI : PopupScript
{
    void OnOk()
    {
        _pressedButton = CALLBACK_BUTTON.OK;
        ClosePopup();
    }

    protected override void OnBackClicked()
    {
        _pressedButton = CALLBACK_BUTTON.CANCEL;
        ClosePopup();
    }

    protected override void OnTransitionOutComplete()
    {
        base.OnTransitionOutComplete();
        parentScreen.GetComponent<RaceWarsChallengePopupUI>().StartCoroutine("DoCloseAnimations", _pressedButton == CALLBACK_BUTTON.OK);
    }
}
