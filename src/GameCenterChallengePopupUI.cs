/*
 * A popup offering to challenge others with either an achievement or a leaderboard score. The
 * caller sets the data with SetAchievementData or SetScoreData before Start runs. Start then fills
 * the thumbnail and texts from whichever is set, preferring the achievement. Each button records
 * which one was pressed and closes the popup.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterChallengePopupUI : PopupScript
{
    IAchievementDescription _achievementData;
    GameCenterChallengeManager.Leaderboard _leaderboard;
    int _score;

    public void SetAchievementData(IAchievementDescription achievementData)
    {
        _achievementData = achievementData;
    }

    /// <summary>
    /// The score is later shown as a time in hundredths of a second.
    /// </summary>
    public void SetScoreData(GameCenterChallengeManager.Leaderboard lb, int score)
    {
        _leaderboard = lb;
        _score = score;
    }

	void Start () {

        GameObject btnObj = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonNo");
        if (btnObj != null)
        {
            ButtonScript btnScript = EB.Util.FindComponent<ButtonScript>(btnObj);
            btnScript.onButtonClick += OnDeclineToChallenge;
        }

        btnObj = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonChallenge");
        if (btnObj != null)
        {
            ButtonScript btnScript = EB.Util.FindComponent<ButtonScript>(btnObj);
            btnScript.onButtonClick += OnChallenge;
        }

        UITexture icon = EB.Util.GetObjectExactMatch(this.gameObject, "ThumbnailTexture").GetComponent<UITexture>();

        UILabel popupTitle = EB.Util.GetObjectExactMatch(this.gameObject, "LabelPopupTitle").GetComponent<UILabel>();
        UILabel challengeTitle = EB.Util.GetObjectExactMatch(this.gameObject, "LabelSubtitle").GetComponent<UILabel>();
        UILabel challengeDesc = EB.Util.GetObjectExactMatch(this.gameObject, "LabelDesc").GetComponent<UILabel>();

        // Achievement data wins when both are set. The score branch instead loads a shared
        // leaderboard thumbnail from the texture pool.
        if (_achievementData != null)
        {
            icon.mainTexture = _achievementData.image;
            popupTitle.text = "ID_UI_GAMECENTERCHALLENGE_ACHIEVEMENT";
            challengeTitle.text = _achievementData.title;
            challengeDesc.text = _achievementData.achievedDescription;
        }
        else if (_leaderboard != null)
        {
            popupTitle.text = "ID_UI_GAMECENTERCHALLENGE_SCORE";
            challengeTitle.text = _leaderboard.title;
            challengeDesc.text = EB.Localizer.Format("ID_UI_GAMECENTERCHALLENGE_SCORE_DESC", EB.Localizer.FormatTimeHundredthsSeconds(_score));

            // ThumbnailTexture 
            TexturePoolManager.Instance.LoadTexture("ui_misc/leaderboard_challenge", this, OnTextureLoaded);
        }
        else {
            EB.Debug.LogError("Neither achievement nor score? What kind of challenge is this?");
        }
	}

    /// <summary>
    /// A null texture leaves the thumbnail unchanged; otherwise the icon is resized to the
    /// texture's pixel size.
    /// </summary>
    private void OnTextureLoaded(Texture2D texture) {
        if (texture != null) {
            UITexture icon = EB.Util.GetObjectExactMatch(this.gameObject, "ThumbnailTexture").GetComponent<UITexture>();
            icon.mainTexture = texture;
            icon.MakePixelPerfect();
        }
    }

    void OnDeclineToChallenge(GameObject caller)
    {
        // The pressed button is recorded before closing, so it is already set when the popup
        // shuts.
        _pressedButton = CALLBACK_BUTTON.CANCEL;
        ClosePopup();
    }

    void OnChallenge(GameObject caller)
    {
        _pressedButton = CALLBACK_BUTTON.OK;
        ClosePopup();

    }

    /// <summary>
    /// Releases the same texture path that Start loads in the score case.
    /// </summary>
    private void OnDestroy() {
        TexturePoolManager.Instance.ReleaseTexture("ui_misc/leaderboard_challenge");
    }

}
