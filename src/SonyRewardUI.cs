/*
 * Shows a one-time device reward screen on devices whose model contains the tuned key name,
 * ignoring case. Other devices get a warning, and the screen closes without a grant. Start fills
 * the title and amount labels, requests the coin, gold and vinyl textures, and then grants the
 * reward. The grant is guarded by a profile flag that is set and saved after crediting. Closing
 * fires a sequence event on this object before closing the screen, and destroy releases the three
 * texture paths.
 */
using UnityEngine;
using EB.Sparx;

public class SonyRewardUI : MonoBehaviour
{
    private const int SONY_VINYL_VISUAL_UPGRADE_HASH = -35668094;

    private UITexture _coinCentTexture = null;
    private UITexture _goldBarTexture = null;
    private UITexture _sonyVinylTexture = null;

    private void Start()
    {
        UILabel title = EB.Util.GetObjectExactMatch(gameObject, "Description").GetComponent<UILabel>();

        if (SystemInfo.deviceModel.ToUpper().Contains(Tuning.Instance.SonyDeviceKeyName.ToUpper()))
        {
            title.text = "ID_UI_SONY_REWARD";
        }
        else
        {
            EB.Debug.LogWarning("SONY reward screen is displayed on a non-sony device");
            OnOk();
            return;
        }

        UILabel goldLabel = EB.Util.GetObjectExactMatch(gameObject, "GoldLabel").GetComponent<UILabel>();
        UILabel sonyLabel = EB.Util.GetObjectExactMatch(gameObject, "SonyLabel").GetComponent<UILabel>();
        UILabel softCurrencyLabel = EB.Util.GetObjectExactMatch(gameObject, "SoftCurrencyLabel").GetComponent<UILabel>();

        // Displayed amounts match what Reward grants: 10 through the wallet and 10000 soft
        // currency.
        goldLabel.text = EB.Localizer.FormatNumber(10, true);
        softCurrencyLabel.text = EB.Localizer.FormatNumber(10000, true);
        sonyLabel.text = "ID_UI_SONY_VINYL";

        _coinCentTexture = EB.Util.GetObjectExactMatch(gameObject, "CoinTexture").GetComponent<UITexture>();
        _goldBarTexture = EB.Util.GetObjectExactMatch(gameObject, "GoldTexture").GetComponent<UITexture>();
        _sonyVinylTexture = EB.Util.GetObjectExactMatch(gameObject, "VinylTexture").GetComponent<UITexture>();

        // The coin and gold images come from the ui_samsungreward folder; only the vinyl has its
        // own folder.
        TexturePoolManager.Instance.LoadTexture("ui_samsungreward/coin_cent", this, OnCoinCent);
        TexturePoolManager.Instance.LoadTexture("ui_samsungreward/gold_bars", this, OnGoldsBar);
        TexturePoolManager.Instance.LoadTexture("ui_sonyreward/sony_vinyl", this, OnSonyVinyl);

        Reward();
    }

    private void Reward()
    {
        // Everything is granted before the flag is set and saved, and the flag makes any later
        // opening display only.
        if (!Profile.Instance.SonyRewarded)
        {
            EB.Sparx.Hub.Instance.WalletManager.Credit(10, "sony_reward");
            Profile.Instance.AddSoftCurrency(10000);
            Profile.AddItemToInventory(Profile.Instance.Recipe.Name, CarDB.GetVisualUpgradeMetaData(SONY_VINYL_VISUAL_UPGRADE_HASH));

            Profile.Instance.SonyRewarded = true;
            Profile.Instance.Save();
        }
    }

    private void OnOk()
    {
        EB.Debug.LogError("On OK!");
        // The close event is activated on this object for sequence scripts, and then the top
        // screen is closed.
        EB.Sequence.Component.Activate(this.gameObject, "OnCloseRewardUI", typeof(SequenceEvent_GameEvent));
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

    private void OnSonyVinyl(Texture2D texture)
    {
        if (texture != null)
        {
            _sonyVinylTexture.mainTexture = texture;
            _sonyVinylTexture.MakePixelPerfect();
        }
    }

    private void OnDestroy()
    {
        ReleaseTexture();
    }

    /// <summary>
    /// These paths must match those passed to LoadTexture in Start for the pool to release them.
    /// </summary>
    private void ReleaseTexture()
    {
        TexturePoolManager.Instance.ReleaseTexture("ui_samsungreward/coin_cent");
        TexturePoolManager.Instance.ReleaseTexture("ui_samsungreward/gold_bars");
        TexturePoolManager.Instance.ReleaseTexture("ui_sonyreward/sony_vinyl");
    }
}
