/*
 * One row of the active challenge list. It shows the challenger's picture, a description and the
 * title. On decline it tells GameCenterChallengeManager and then passes its own object to the
 * callback so the list can remove it.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterChallengeChallengerItem : MonoBehaviour {

    private GameCenterChallengeManager.Challenge _challengeData;

    private EB.Action<GameObject> _updateCallback;

    void Awake()
    {

        GameObject declineBtn = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonDecline");
        if (declineBtn != null)
        {
            ButtonScript btnScript = EB.Util.FindComponent<ButtonScript>(declineBtn);
            btnScript.onButtonClick += OnDeclineChallenge;
        }
    }

    /// <summary>
    /// A null challenge leaves all labels untouched; without a challenger profile, only the title
    /// is set.
    /// </summary>
    public void Initialize(GameCenterChallengeManager.Challenge challenge, EB.Action<GameObject> callback)
    {
        _updateCallback = callback;
        _challengeData = challenge;

        if (_challengeData != null)
        {
            EB.Debug.Log("Initialize friend item");

            if (_challengeData.challengerProfile != null)
            {
                UITexture icon = EB.Util.GetObjectExactMatch(this.gameObject, "texture").GetComponent<UITexture>();
                icon.mainTexture = _challengeData.challengerProfile.image;

                if (icon.mainTexture == null)
                    EB.Debug.Log("texture is null for " + _challengeData.challengerProfile.userName);

                // With no message, the description is just the challenger's name; otherwise the
                // name and message go into the localized format.
                string desc = string.IsNullOrEmpty(_challengeData.message) ? _challengeData.challengerProfile.userName : EB.Localizer.Format("ID_UI_GAMECENTERCHALLENGE_SCORE_CHALLENGER_DESC", _challengeData.challengerProfile.userName, _challengeData.message);
                EB.UIUtils.SetLabelContents(this.gameObject, "LabelDesc", desc);
                
            }
            EB.UIUtils.SetLabelContents(this.gameObject, "LabelTitle", _challengeData.title);
        }
    }

    /// <summary>
    /// Declines first and then calls back, so the list removes this row only after the manager has
    /// been told.
    /// </summary>
    void OnDeclineChallenge(GameObject caller)
    {
        GameCenterChallengeManager.Instance.DeclineChallenge(_challengeData);
        if (_updateCallback != null)
            _updateCallback(this.gameObject);
    }

}
