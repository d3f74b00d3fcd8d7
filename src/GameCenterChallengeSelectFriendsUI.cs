/*
 * Runs a friend-picker dialog for sending a Game Center challenge. Init fills a grid with one item
 * per challengeable friend and seeds the message box with a localized default. Each item is handed
 * UpdateSelectedCount, which dims or brightens the challenge button as selections change. The
 * Cancel and Challenge buttons, wired in Start, pass the stored callback either nulls or the
 * selected profiles plus the message text. A shared flag lets only the first such response
 * through.
 */
using UnityEngine;
using System.Collections.Generic;
using EB;
using UnityEngine.SocialPlatforms;

public class GameCenterChallengeSelectFriendsUI : MonoBehaviour
{
    public GameObject friendPrefab;
    private UIGrid _grid;
    private List<GameCenterChallengeFriendItem> _friends;
    private UIWidget _challengeButtonBg;
    private UILabel _challengeButtonLbl;

    private bool _processingInput;
    private bool _challengeAllowed;
    /// <summary>
    /// The setter stores the flag and mirrors it visually: alpha 1 when allowed and 0.1 otherwise,
    /// on whichever of the button background and label were found.
    /// </summary>
    private bool ChallengeAllowed
    {
        get { return _challengeAllowed; }
        set
        {
            _challengeAllowed = value;

            float color = _challengeAllowed ? 1f : 0.1f;
            if(_challengeButtonBg != null)
            {
                _challengeButtonBg.alpha = color;
            }

            if(_challengeButtonLbl != null)
            {
                _challengeButtonLbl.alpha = color;
            }
        }
    }

    void Awake()
    {
        _grid = Util.GetObjectExactMatch(gameObject, "Grid").GetComponent<UIGrid>();
        _friends = new List<GameCenterChallengeFriendItem>();

        _processingInput = false;
        // Set through the field, not the property, so the button's alpha is untouched until the
        // first selection change.
        _challengeAllowed = false;

        GameObject cha = Util.GetObjectExactMatch(gameObject, "ButtonChallenge");
        if(cha != null)
        {
            _challengeButtonBg = Util.GetObjectExactMatch(cha, "Background").GetComponent<UIWidget>();
            _challengeButtonLbl = Util.GetObjectExactMatch(cha, "Label").GetComponent<UILabel>();
        }
    }

	// Use this for initialization
	void Start ()
    {
        GameObject cancelObj = Util.GetObjectExactMatch(gameObject, "ButtonCancel");
        if(cancelObj != null)
        {
            ButtonScript bs = Util.FindComponent<ButtonScript>(cancelObj);
            bs.onButtonClick += this.OnDeclineToChallenge;
        }

        GameObject okObj = Util.GetObjectExactMatch(gameObject, "ButtonChallenge");
        if(okObj != null)
        {
            ButtonScript bs = Util.FindComponent<ButtonScript>(okObj);
            bs.onButtonClick += this.OnChallenge;
        }
    }

    /// <summary>
    /// Gets (null, null) on cancel, or the chosen profiles and message text on challenge.
    /// </summary>
    private Action<List<IUserProfile>, string> _callback;
    private UIInput message;
    public void Init(bool isAchievement, List<IUserProfile> challengeableFriends, Action<List<IUserProfile>, string> callback)
    {
        _callback = callback;

        var inputObject = Util.GetObjectExactMatch(gameObject, "Input");
        message = inputObject.GetComponent<UIInput>();
        var defaulttext = isAchievement ? EB.Localizer.Format("ID_UI_GAMECENTERCHALLENGE_DEFAULT_MSG_ACHIEVEMENT") : EB.Localizer.Format("ID_UI_GAMECENTERCHALLENGE_DEFAULT_MSG_SCORE");
        message.text = defaulttext;
        message.defaultText = defaulttext;

        foreach(IUserProfile friend in challengeableFriends)
        {
            // Every friend item reports changes through UpdateSelectedCount, so toggling any one
            // re-evaluates the whole list.
            GameObject friendObj = NGUITools.AddChild(_grid.gameObject, friendPrefab);
            GameCenterChallengeFriendItem gccfi = friendObj.GetComponent<GameCenterChallengeFriendItem>();
            gccfi.Initialize(friend, UpdateSelectedCount);
            _friends.Add(gccfi);
        }

        _grid.repositionNow = true;
    }

    private void OnDeclineToChallenge(GameObject caller)
    {
        // _processingInput is never cleared here, so after one response later clicks do nothing;
        // with no callback the flag stays false.
        if(!_processingInput)
        {
            if(_callback != null)
            {
                _processingInput = true;
                _callback(null, null);
            }
        }
    }

    /// <summary>
    /// Allows a challenge as soon as one selected item is found; an empty list or no selections
    /// leaves it disallowed.
    /// </summary>
    private void UpdateSelectedCount()
    {
        foreach(GameCenterChallengeFriendItem friend in _friends)
        {
            if(friend.Selected)
            {
                ChallengeAllowed = true;
                return;
            }
        }
        ChallengeAllowed = false;
    }

    private void OnChallenge(GameObject caller)
    {
        if(ChallengeAllowed && !_processingInput)
        {
            if(_callback != null)
            {
                _processingInput = true;
                List<IUserProfile> selectedFriends = new List<IUserProfile>();
                foreach(GameCenterChallengeFriendItem friend in _friends)
                {
                    if(friend.Selected)
                    {
                        selectedFriends.Add(friend.UserProfile);
                    }
                }
                // The text is whatever the user left in the box, or the localized default if
                // unedited.
                _callback(selectedFriends, message.text);
            }
        }
    }
}
