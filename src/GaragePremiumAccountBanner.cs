/*
 * Premium account banner in the garage rotation. Initialize fills the title, description and timer
 * for one of three states: an active membership with time left, a renewal offer with its
 * countdown, or a purchase prompt priced in real money or hard currency. It also starts loading
 * the icon texture and hooks the click that opens the premium popup. Update keeps the countdown
 * label current every frame, and OnDestroy releases every texture name that Initialize recorded.
 */
using UnityEngine;
using System.Collections.Generic;

public class GaragePremiumAccountBanner : MonoBehaviour, GarageBannerManager.IGarageBanner
{
    /// <summary>
    /// 86400; used to split remaining seconds into whole days and a remainder within the day.
    /// </summary>
    const int secondsInDay = 24 * 3600;

    /// <summary>
    /// One entry per LoadTexture request, duplicates included, so each request gets a matching
    /// release in OnDestroy.
    /// </summary>
    List<string> _texturesLoaded = new List<string>();

    UITexture _texture;
    GameObject _beforeLoading;
    GameObject _tabContainer;

    void Awake()
    {
        GameObject tempGO = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder");
        if (tempGO != null)
        {
            _texture = tempGO.GetComponent<UITexture>();
        }

        _beforeLoading = EB.Util.GetObjectExactMatch(gameObject, "BeforeLoading");
        _tabContainer = EB.Util.GetObjectExactMatch(gameObject, "Tabs");

        // Fills the labels at once; Enable(true) repeats this each time the manager shows the
        // banner.
        Initialize();
    }

    void OnDestroy()
    {
        foreach (string textureName in _texturesLoaded)
        {
            TexturePoolManager.Instance.ReleaseTexture(textureName);
        }
    }

    /// <summary>
    /// Called by the manager through EnableBanner. Showing the banner re-runs Initialize so the
    /// state and price are current; hiding only deactivates it.
    /// </summary>
    public void Enable(bool enabled)
    {
        NGUITools.SetActive(gameObject, enabled);

        if (enabled)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        string textureName = string.Empty;

        textureName = "ui_misc/VIP_SmIcon";

        // Both containers start hidden, and each state branch below turns on only what it needs.
        GameObject clockIconContainer = EB.Util.GetObjectExactMatch(gameObject, "ClockIconContainer");
        NGUITools.SetActive(clockIconContainer, false);
        GameObject hardCurrencyContainer = EB.Util.GetObjectExactMatch(gameObject, "HCContainer");
        NGUITools.SetActive(hardCurrencyContainer, false);

        GameObject labelDescription = EB.Util.GetObjectExactMatch(gameObject, "LabelDescription");
        GameObject labelTimerValue = EB.Util.GetObjectExactMatch(gameObject, "LabelTimerValue");

        // Active sub
        if (PremiumAccountManager.Instance.IsMember())
        {
            NGUITools.SetActive(hardCurrencyContainer, false);
            NGUITools.SetActive(clockIconContainer, true);

            EB.UIUtils.SetLabelContents(gameObject, "LabelTitle", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_TITLE"));
            string shortDescription = string.Empty;
            EB.UIUtils.SetLabelContents(gameObject, "LabelDescription", shortDescription);

            // E.g. 200000 seconds gives 2 days (172800 s) and a remainder of 27200 s, which is
            // passed to FormatTime.
            int remainingSeconds = PremiumAccountManager.Instance.GetTimeRemaining();
            int days = remainingSeconds / secondsInDay;
            string timeLeft = EB.Localizer.FormatTime(remainingSeconds % secondsInDay, true);
            EB.UIUtils.SetLabelContents(gameObject, "LabelTimerValue", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_EXPIRE", days, timeLeft));
        }
        else if (PremiumAccountManager.Instance.IsOffer())
        {
            NGUITools.SetActive(hardCurrencyContainer, false);
            NGUITools.SetActive(clockIconContainer, false);
            
            EB.UIUtils.SetLabelContents(gameObject, "LabelTitle", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_TITLE"));
            string subDescription = EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_BANNER_RENEW");
            EB.UIUtils.SetLabelContents(gameObject, "LabelDescription", subDescription);
            
            // Only the remainder within the day is shown; e.g. 90000 seconds passes 3600 to
            // FormatTime and the whole day is dropped.
            int remainingSeconds = PremiumAccountManager.Instance.GetOfferTimeRemaining();
            string timeLeft = EB.Localizer.FormatTime(remainingSeconds % secondsInDay, true);
            EB.UIUtils.SetLabelContents(gameObject, "LabelTimerValue", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_RENEW_TIME", timeLeft));
        }
        else
        {
            // Purchase prompt: with real money the localized store price is shown and the currency
            // icon is hidden; otherwise the tuned hard-currency cost is shown next to its icon.
            if (PremiumAccountManager.Instance.UseRealMoney())
            {
                NGUITools.SetActive(hardCurrencyContainer, false);
                EB.UIUtils.SetLabelContents(gameObject, "LabelTimerValue", PremiumAccountManager.Instance.GetLocalizedCost());
            }
            else
            {
                NGUITools.SetActive(hardCurrencyContainer, true);
                EB.UIUtils.SetLabelContents(gameObject, "LabelTimerValue", Tuning.Instance.PremiumAccountCost.ToString());
            }

            NGUITools.SetActive(clockIconContainer, false);
            EB.UIUtils.SetLabelContents(gameObject, "LabelTitle", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_TITLE"));
            string subDescription = EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_BANNER_JOIN");
            EB.UIUtils.SetLabelContents(gameObject, "LabelDescription", subDescription);
        }

        // The labels may have changed size, so the aligner repositions the row; a missing object
        // or component is skipped.
        GameObject horizAlign = EB.Util.GetObjectExactMatch(gameObject, "align");

        if (horizAlign != null)
        {
            AlignUIElements horizAligner = horizAlign.GetComponent<AlignUIElements>();

            if (horizAligner != null)
            {
                horizAligner.Reposition();
            }
        }

        // textureName is always set above, so this branch runs on every Initialize, adding another
        // pool request and another list entry each time.
        if (!string.IsNullOrEmpty(textureName))
        {
            _texturesLoaded.Add(textureName);
            TexturePoolManager.Instance.LoadTexture(textureName, this, OnTextureLoaded);
            // The click handler is assigned here, during the first Initialize called from Awake.
            UIEventListener.Get(gameObject).onClick = OnClickBanner;
        }
    }

    /// <summary>
    /// Shows the icon and hides the placeholder only for a non-null texture; a failed load leaves
    /// the placeholder visible.
    /// </summary>
    void OnTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            if (_texture != null)
            {
                _texture.mainTexture = texture;
                _texture.MakePixelPerfect();
            }

            if (_beforeLoading != null)
            {
                NGUITools.SetActive(_beforeLoading, false);
            }
        }
    }

    void OnClickBanner(GameObject button)
    {
        ScreenManager.Instance.OpenPopup("PremiumAccountUI");
    }

    /// <summary>
    /// Per-frame refresh of the countdown for the member and offer states, using the same
    /// arithmetic as Initialize; the purchase state has no timer and is left alone.
    /// </summary>
    void Update()
    {
        if (PremiumAccountManager.Instance.IsMember())
        {
            int remainingSeconds = PremiumAccountManager.Instance.GetTimeRemaining();
            int days = remainingSeconds / secondsInDay;
            string timeLeft = EB.Localizer.FormatTime(remainingSeconds % secondsInDay, true);
            EB.UIUtils.SetLabelContents(gameObject, "LabelTimerValue", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_EXPIRE", days, timeLeft));
            EB.UIUtils.SetLabelContents(gameObject, "LabelDescription", string.Empty);
        }
        else if (PremiumAccountManager.Instance.IsOffer())
        {
            int remainingSeconds = PremiumAccountManager.Instance.GetOfferTimeRemaining();
            string timeLeft = EB.Localizer.FormatTime(remainingSeconds % secondsInDay, true);
            EB.UIUtils.SetLabelContents(gameObject, "LabelTimerValue", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_RENEW_TIME", timeLeft));
        }
    }

    /// <summary>
    /// IGarageBanner entry point; delegates to Enable.
    /// </summary>
    public void EnableBanner(bool enabled)
    {
        Enable(enabled);
    }

    public void EnableCollider(bool enabled)
    {
        // GarageBannerManager turns this on only while the banner is fully shown.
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
}
