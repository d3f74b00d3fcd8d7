/*
 * Facebook invite banner for the garage rotation. Clicking it sends a Facebook invite with a
 * localized message, and the IGarageBanner methods toggle its object, collider and tab strip.
 */
using UnityEngine;

public class GarageFacebookBanner : MonoBehaviour, GarageBannerManager.IGarageBanner
{
    GameObject _tabContainer;

    void Awake()
    {
        _tabContainer = EB.Util.GetObjectExactMatch(gameObject, "Tabs");

        UIEventListener.Get(gameObject).onClick = OnClickBanner;
    }

    public void EnableBanner(bool enabled)
    {
        NGUITools.SetActive(gameObject, enabled);
    }

    public void EnableCollider(bool enabled)
    {
        // Uses the banner's own collider, so the object must have one.
        this.collider.enabled = enabled;
    }

    public void EnableTabs(bool enabled)
    { 
        if (_tabContainer != null)
        {
            NGUITools.SetActive(_tabContainer, enabled);
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    void OnClickBanner(GameObject button)
    {
        const string SEND_MSG = "ID_UI_FB_INVITE_SEND";
        string message = SEND_MSG;
        // GetString writes the localized text for the key into message, which is then sent as the
        // invite text.
        EB.Localizer.GetString(SEND_MSG, out message);

        EB.Sparx.Hub.Instance.FacebookManager.SDK.Invite(message);
    }
}
