/*
 * Shows the outcome of one gacha pull in a popup. Awake wires the Done button, hides the VIP stamp
 * and caches the popup Animation. SetResult then writes the description, plays the intro animation
 * and sets a flag that Update polls until the animation stops. For "sc" rewards, when the player
 * is a premium member and tuning enables it, Update shows the stamp, and the stamp's finish
 * callback counts the description up to the bonus amount. Done runs closeCallback once, then
 * AnimateOut plays the exit animation, notifies GachaUI, fires a sequence event and closes the
 * popup.
 */
using System;
using UnityEngine;

public class GachaResultsUI : MonoBehaviour
{
    public EB.Action closeCallback;

    Animation popupAnim;
    /// <summary>
    /// Stays false until SetResult, so Done is ignored before a result is shown. It is cleared on
    /// the first press, so a second press does nothing.
    /// </summary>
    bool canClose = false;
    /// <summary>
    /// Set by SetResult and cleared by Update the first frame the popup animation is no longer
    /// playing.
    /// </summary>
    bool checkingForPopupAnimEnd = false;
    FastGachaManager.GachaResult gachaResult = null;
    GameObject vipStampContainer;

    UILabel descriptionLabel;

    public void SetResult(FastGachaManager.GachaResult result)
    {
        canClose = true;
        gachaResult = result;
        string rewardName = result.rewardName;
        // Currency rewards play the spinner animation found on this object's grandparent.
        if (result.rewardType == "hc" || result.rewardType == "lc")
        {
            var spinner = EB.Util.GetObjectExactMatch(transform.parent.parent.gameObject, "GachaSpinnerHolder");
            var spinnerAnim = EB.Util.FindComponent<Animation>(spinner);
            spinnerAnim.Play();
        }
        else if (result.rewardType.StartsWith("all_"))
        {
            // Drops the four-character "all_" prefix, e.g. "all_3" gives "3" and category id 3. If
            // parsing fails TryParse yields 0, and a null metadata leaves the reward name
            // unchanged.
            string visUpgradeCategory = result.rewardType.Substring(4);
            int visUpgradeCategoryId = 0;
            int.TryParse(visUpgradeCategory, out visUpgradeCategoryId);
            var visUpgradeMetadata = CarDB.GetVisualUpgradeMetaData(visUpgradeCategoryId);
            if (null != visUpgradeMetadata)
            {
                rewardName = "ID_VISUAL_UPGRADE_" + visUpgradeMetadata.VisualUpgradeCategory;
            }
        }
        else if (result.rewardType.Contains("ecl_"))
        {
            rewardName = "ID_UI_RACEWARS_PROMO_LICENSE";
        }

        GameObject description = EB.Util.GetObjectExactMatch(gameObject, "Description");
        descriptionLabel = EB.Util.FindComponent<UILabel>(description);
        string descriptionString;
        // A count above one uses the multiple-item text that includes the count. One or less uses
        // the single text.
        if (result.rewardCount > 1)
        {
            descriptionString = EB.Localizer.Format("ID_UI_GACHA_RESULTS_DESC_MULTIPLE", result.rewardCount, rewardName);
        }
        else
        {
            descriptionString = EB.Localizer.Format("ID_UI_GACHA_RESULTS_DESC_SINGLE", rewardName);
        }

        descriptionLabel.text = descriptionString;

        popupAnim.Play();

        // Update watches this flag to detect the end of the intro animation.
        checkingForPopupAnimEnd = true;
    }
    
    void Awake()
    {
        GameObject button = EB.Util.GetObjectExactMatch(gameObject, "DoneButton");
        UIEventListener.Get(button).onClick = OnDoneClicked;

        vipStampContainer = EB.Util.GetObjectExactMatch(gameObject, "VipStampContainer");
        vipStampContainer.SetActive(false);

        popupAnim = EB.Util.FindComponent<Animation>(gameObject);
    }

    void Start()
    {
        // The flare plays one second after Start, regardless of whether SetResult has been called.
        StartCoroutine(DoFlareAnimation());
    }

    System.Collections.IEnumerator DoFlareAnimation()
    {
        yield return new WaitForSeconds(1f);

        GameObject flare        = EB.Util.GetObjectExactMatch(gameObject, "Flare");
        Animation  flareAnim    = EB.Util.FindComponent<Animation>(flare);
        flareAnim.Play();
    }
    
    void Update()
    {
        if (checkingForPopupAnimEnd && !popupAnim.isPlaying)
        {
            // Cleared first so the VIP check runs only once per SetResult.
            checkingForPopupAnimEnd = false;
            if ((gachaResult.rewardType == "sc") && PremiumAccountManager.Instance.IsMember() && Tuning.Instance.ShowGachaVIPBonus)
            {
                vipStampContainer.SetActive(true);
                // The bonus fraction is shown as a percentage, e.g. 0.25 becomes 25.
                string bonus = EB.Localizer.Format("ID_UI_CURRENCY_STORE_SALE_BONUS", Tuning.Instance.PremiumAccountCoinsBonus * 100);
                EB.UIUtils.SetLabelContents(vipStampContainer, "Label", bonus);

                StampAnimation stampAnim = EB.Util.FindComponent<StampAnimation>(vipStampContainer);
                stampAnim.OnAnimationFinishedDelegate = StampAnimComplete;
                stampAnim.Begin(1f, false);
            }
        }
    }

    void OnDoneClicked(GameObject caller)
    {
        if (canClose)
        {
            canClose = false;
            if (closeCallback != null)
            {
                // The callback fires immediately, before the exit animation begins.
                closeCallback();
            }
            EB.Coroutines.Run(AnimateOut());
        }
    }

    System.Collections.IEnumerator AnimateOut()
    {
        popupAnim.Play("GachaResultsAnimOut");
        vipStampContainer.SetActive(false);

        // Waits for the exit animation to finish before notifying the parent screen and closing
        // the popup.
        while (popupAnim.isPlaying)
        {
            yield return null;
        }

        GameObject parentScreen = ScreenManager.Instance.GetScreen("GachaUI");
        GachaUI gachaUi = EB.Util.FindComponent<GachaUI>(parentScreen);
        if (gachaUi != null)
        {
            gachaUi.OnClosingResultsUi();
        }

        EB.Sequence.Component.Activate(gameObject, "GachaResultsClosed", typeof(SequenceEvent_GameEvent));

        ScreenManager.Instance.ClosePopup();
    }

    void StampAnimComplete(EZAnimation eza)
    {
        // Only "sc" results reach here, and SetResult rewrites no name for "sc", so rewardName
        // matches the text shown earlier. Example: a count of 100 with a 0.25 bonus gives end =
        // RoundToInt(125) = 125.
        float start = gachaResult.rewardCount;
        float end   = Mathf.RoundToInt(gachaResult.rewardCount * (1f + Tuning.Instance.PremiumAccountCoinsBonus));
        // "{0:F0}" is passed in place of the count, leaving a numeric placeholder for
        // AnimateText's CustomFormat to fill as the value moves from start to end.
        string descriptionString = EB.Localizer.Format("ID_UI_GACHA_RESULTS_DESC_MULTIPLE", "{0:F0}", gachaResult.rewardName);
        AnimateText.Do(descriptionLabel, start, end, descriptionString, null, AnimateText.Formatting.CustomFormat, 0.4f, 0f, null, null);
    }

}
