/*
 * Shows a count badge made of a pooled circle texture and a label, both found by child name. The
 * badge is hidden when the count is zero or less and shows the number otherwise. Setting
 * Notifications refreshes the badge at once, and the pooled texture is released on destroy.
 */
using UnityEngine;

public class NotificationBadge : MonoBehaviour {
	int _notifications=0;
	
	UILabel _badgeLabel;
	UITexture _badgeIcon;
    string _badgeIconTexture = "ui_misc/badge_circle";
	
	void Awake()
	{
		_badgeIcon = EB.Util.FindComponent<UITexture>(EB.Util.GetObjectExactMatch(gameObject, "Badge_Icon"));
		_badgeLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "Badge_Label"));

        TexturePoolManager.Instance.LoadTexture(_badgeIconTexture, this, OnBadgeTextureLoaded);

        SetNotificationsLabel();
	}
	
	public int Notifications
	{
		get
		{
			return _notifications;
		}
		set
		{
			_notifications = value;
			SetNotificationsLabel();
		}
	}
	
	public void SetNotificationsLabel()
	{
		// If either child is missing, the count is still stored but nothing is shown.
		if(_badgeIcon == null || _badgeLabel == null)
		{
			return;
		}
		
		if(_notifications <=0)
		{
			_badgeIcon.alpha = 0;
			_badgeLabel.text = string.Empty;
		}
		else
		{
			_badgeIcon.alpha = 1;
			_badgeLabel.text = _notifications.ToString();
		}
	}

    void OnBadgeTextureLoaded(Texture2D texture)
    {
        _badgeIcon.mainTexture = texture;
    }

    void OnDestroy()
    {
        TexturePoolManager.Instance.ReleaseTexture(_badgeIconTexture);
    }
}
