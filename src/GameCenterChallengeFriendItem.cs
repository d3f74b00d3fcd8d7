/*
 * A friend row that switches between its Selected and Default child visuals when clicked and
 * reports every change through a callback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterChallengeFriendItem : MonoBehaviour {

    private IUserProfile _friendProfile;
    private bool _isSelected;
    private GameObject selectedObj;
    private GameObject defaultObj;

    private EB.Action _updateCallback;

    public bool Selected { 
        get { 
            return _isSelected; 
        }
        // The callback fires on every assignment, even when the value is unchanged, including the
        // initial false set in Initialize.
        set{
            _isSelected = value;
            // Both children are only found when a profile was given; otherwise only the flag
            // changes.
            if (selectedObj != null && defaultObj != null)
            {
                NGUITools.SetActive(selectedObj, _isSelected);
                NGUITools.SetActive(defaultObj, !_isSelected);
            }
            if (_updateCallback != null)
                _updateCallback();
        }
    }

    public IUserProfile UserProfile { get { return _friendProfile; } }

    public void Initialize(IUserProfile profile, EB.Action callback)
    {
        _updateCallback = callback;
        _friendProfile = profile;
        if (_friendProfile != null)
        {
            EB.Debug.Log("Initialize friend item");
            UITexture icon = EB.Util.GetObjectExactMatch(this.gameObject, "texture").GetComponent<UITexture>();
            icon.mainTexture = _friendProfile.image;

            if (icon.mainTexture == null)
                EB.Debug.Log("texture is null for " + _friendProfile.userName);

            selectedObj = EB.Util.GetObjectExactMatch(this.gameObject, "Selected");
            defaultObj = EB.Util.GetObjectExactMatch(this.gameObject, "Default");
            
            EB.UIUtils.SetLabelContents(selectedObj, "LabelName", _friendProfile.userName);
            EB.UIUtils.SetLabelContents(defaultObj, "LabelName", _friendProfile.userName);

            Selected = false;
        }
    }

    /// <summary>
    /// Message sent to this object on click; it flips the selection through the property so the
    /// visuals and the callback follow.
    /// </summary>
    void OnClick()
    {
        Selected = !Selected;
    }
}
