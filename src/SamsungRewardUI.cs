/*
 * Shows a one-time device reward screen. Start checks the device model against tuned key names,
 * picks the title, fills the amount labels, requests three textures and grants the reward. The
 * grant runs only while the profile flag is unset, then sets and saves that flag, so reopening the
 * screen only displays it. On a non-matching device it logs a warning and closes at once without
 * granting anything. The three texture paths are released on destroy.
 */
using UnityEngine;
using EB.Sparx;

public class SamsungRewardUI : MonoBehaviour {

    /// <summary>
    /// Visual-upgrade hash looked up in CarDB to get the vinyl item that Reward grants.
    /// </summary>
    private const int SAMSUNG_VINYL_VISUAL_UPGRADE_HASH = -613453778;
    private const int ANDROID_VINYL_VISUAL_UPGRADE_HASH = -172002896;

    private UITexture _coinCentTexture = null;
    private UITexture _goldBarTexture = null;
    private UITexture _samsungVinylTexture = null;

    private void Start()
    {
        UILabel title = EB.Util.GetObjectExactMatch(gameObject, "Description").GetComponent<UILabel>();

        // Both sides are upper-cased, so the match ignores case. The more specific check, which
        // also needs a listed model, comes first.
        if (SystemInfo.deviceModel.ToUpper().Contains(Tuning.Instance.SamsungDeviceKeyName.ToUpper()) && IsGalaxyDevice())
        {
            title.text = "ID_UI_GALAXY_REWARD";
        }
        else if (SystemInfo.deviceModel.ToUpper().Contains(Tuning.Instance.SamsungDeviceKeyName.ToUpper()))
        {
            title.text = "ID_UI_SAMSUNG_REWARD";
        }
        else
        {
            EB.Debug.LogWarning("SAMSUNG reward screen is displayed on a non-samsung device");
            OnOk();
            return;
        }

        UILabel goldLabel = EB.Util.GetObjectExactMatch(gameObject, "GoldLabel").GetComponent<UILabel>();
        UILabel samsungLabel = EB.Util.GetObjectExactMatch(gameObject, "SamsungLabel").GetComponent<UILabel>();
        UILabel softCurrencyLabel = EB.Util.GetObjectExactMatch(gameObject, "SoftCurrencyLabel").GetComponent<UILabel>();

        // These displayed amounts match the 10 credited through the wallet and the 10000 soft
        // currency added in Reward.
        goldLabel.text = EB.Localizer.FormatNumber(10, true);
        softCurrencyLabel.text = EB.Localizer.FormatNumber(10000, true);
        samsungLabel.text = "ID_UI_SAMSUNG_VINYL";

        _coinCentTexture = EB.Util.GetObjectExactMatch(gameObject, "CoinTexture").GetComponent<UITexture>();
        _goldBarTexture = EB.Util.GetObjectExactMatch(gameObject, "GoldTexture").GetComponent<UITexture>();
        _samsungVinylTexture = EB.Util.GetObjectExactMatch(gameObject, "VinylTexture").GetComponent<UITexture>();

        TexturePoolManager.Instance.LoadTexture("ui_samsungreward/coin_cent", this, OnCoinCent);
        TexturePoolManager.Instance.LoadTexture("ui_samsungreward/gold_bars", this, OnGoldsBar);
        TexturePoolManager.Instance.LoadTexture("ui_samsungreward/samsung_vinyl", this, OnSamsungVinyl);

        Reward();
    }

    private void Reward()
    {
        // Credit, soft currency and the vinyl item are all granted before the flag is set and the
        // profile saved.
        if(!Profile.Instance.SamsungRewarded)
        {
            EB.Sparx.Hub.Instance.WalletManager.Credit(10,"samsung_reward");
            Profile.Instance.AddSoftCurrency(10000);
            Profile.AddItemToInventory(Profile.Instance.Recipe.Name, CarDB.GetVisualUpgradeMetaData(SAMSUNG_VINYL_VISUAL_UPGRADE_HASH));

            Profile.Instance.SamsungRewarded = true;
            Profile.Instance.Save();
        }
    }

    private void OnOk()
    {
        // Fires the close event for sequence scripts before closing the screen.
        EB.Sequence.Runtime.Event.Activate(null, "OnCloseRewardUI", typeof(SequenceEvent_GameEvent));
        ScreenManager.Instance.CloseScreen();
    }

    private void OnBackClicked()
    {
        OnOk();
    }

    private void OnCoinCent(Texture2D texture)
    {
        if (texture != null)
        {
            _coinCentTexture.mainTexture = texture;
            _coinCentTexture.MakePixelPerfect();
        }
    }

    private void OnGoldsBar(Texture2D texture)
    {
        if (texture != null)
        {
            _goldBarTexture.mainTexture = texture;
            _goldBarTexture.MakePixelPerfect();
        }
    }

    private void OnSamsungVinyl(Texture2D texture)
    {
        if (texture != null)
        {
            _samsungVinylTexture.mainTexture = texture;
            _samsungVinylTexture.MakePixelPerfect();
        }
    }

    private void OnDestroy()
    {
        ReleaseTexture();
    }

    private void ReleaseTexture()
    {
        TexturePoolManager.Instance.ReleaseTexture("ui_samsungreward/coin_cent");
        TexturePoolManager.Instance.ReleaseTexture("ui_samsungreward/gold_bars");
        TexturePoolManager.Instance.ReleaseTexture("ui_samsungreward/samsung_vinyl");
    }

    /// <summary>
    /// The tuned list is separated by '&amp;'. Any entry found in the upper-cased model name counts
    /// as a match, so a list X&amp;Y matches a model containing Y.
    /// </summary>
    private bool IsGalaxyDevice()
    {
        string[] galaxySphoneList = Tuning.Instance.SamsungGalaxyDeviceKeyName.Split('&');

        foreach (string phoneType in galaxySphoneList)
        {
            if (SystemInfo.deviceModel.ToUpper().Contains(phoneType.ToUpper()))
                return true;
        }

        return false;
    }
}
