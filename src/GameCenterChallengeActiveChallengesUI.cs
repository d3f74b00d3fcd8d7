/*
 * Lists the player's active challenges in a grid, one row per challenge from
 * GameCenterChallengeManager, and shows a placeholder label when there are none. Rows report a
 * decline back through UpdateList, which removes the row and lays out the grid again.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameCenterChallengeActiveChallengesUI : MonoBehaviour {

    public GameObject challengerPrefab;

    private UIGrid _grid;

    void Awake()
    {
        _grid = EB.Util.GetObjectExactMatch(this.gameObject, "Grid").GetComponent<UIGrid>();
    }

	// Use this for initialization
	void Start () {

        GameObject okBtn = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonOK");
        if (okBtn != null)
        {
            ButtonScript btnScript = EB.Util.FindComponent<ButtonScript>(okBtn);
            btnScript.onButtonClick += OnOk;
        }

        Init(GameCenterChallengeManager.Instance.ActiveChallengeData);
	}

    /// <summary>
    /// Each row gets UpdateList as its callback, and the grid is repositioned after all rows are
    /// added.
    /// </summary>
    public void Init(List<GameCenterChallengeManager.Challenge> challenges)
    {
        foreach(GameCenterChallengeManager.Challenge challenge in challenges)
        {
            GameObject challenger = NGUITools.AddChild(_grid.gameObject, challengerPrefab);
            GameCenterChallengeChallengerItem challengerScript = challenger.GetComponent<GameCenterChallengeChallengerItem>();
            challengerScript.Initialize(challenge, UpdateList);
        }

        GameObject noFriendsLabel = EB.Util.GetObjectExactMatch(this.gameObject, "LabelNoChallenges");
        NGUITools.SetActive(noFriendsLabel, challenges.Count == 0);

        _grid.repositionNow = true;
    }

    void UpdateList(GameObject caller)
    {
        GameObject noFriendsLabel = EB.Util.GetObjectExactMatch(this.gameObject, "LabelNoChallenges");
        // The declined row still counts as a child at this point, so one remaining child means the
        // list is about to be empty.
        NGUITools.SetActive(noFriendsLabel, _grid.transform.childCount <= 1); // we delete it after this frame

        Destroy(caller);
        // Repositioning is delayed so that the destroyed row is gone first.
        _grid.Invoke("Reposition", 0.1f);
        return;
    }

    void OnOk(GameObject caller)
    {
        ScreenManager.Instance.ClosePopup();
    }
}
