/*
 * Base for banners that advertise the current wallet sale. Awake caches the wallet manager,
 * registers for offer updates and calls OnAwake, which has the subclass fill the widget slots and
 * then runs RefreshSaleInfo to show or hide the banner. While active, OnUpdate rewrites the title
 * and description with the time left each frame and hides the banner once the sale or its banner
 * data is gone. Every texture requested through LoadTexture is recorded and released in OnDestroy.
 */
using UnityEngine;

using System.Collections.Generic;

public abstract class SaleBannerBase : MonoBehaviour, FastWalletListener
{
    /// <summary>
    /// Widget slots filled by InitializeWidgets; any of them may stay null when its child is
    /// missing.
    /// </summary>
    protected class BannerWidgets
    {
        public GameObject BeforeLoading;
        public UITexture Texture;
        public UILabel LabelDescription;
        public UILabel LabelTimer;
        public UISprite Backing;
    }

    protected BannerWidgets _widgets;
    protected BannerWidgets Widgets { get { return _widgets; } }
    protected EB.Sparx.WalletManager _wm;
    string _bannerTimerText = string.Empty;
    protected List<string> _texturesLoaded = new List<string>();

    protected abstract void InitializeWidgets();

    void Awake()
    {
        _wm = EB.Sparx.Hub.Instance.WalletManager;
        Setup.Instance.WalletListener.RegisterListener(this);

        OnAwake();
    }

    void Start()
    {
        OnStart();
    }

    void Update()
    {
        OnUpdate();
    }

    void OnDestroy()
    {
        foreach (string textureName in _texturesLoaded)
        {
            TexturePoolManager.Instance.ReleaseTexture(textureName);
        }

        Setup.Instance.WalletListener.UnregisterListener(this);
    }

    /// <summary>
    /// The name is recorded on each request, so OnDestroy releases once per load.
    /// </summary>
    protected void LoadTexture(string textureName, EB.Action<Texture2D> cb)
    {
        TexturePoolManager.Instance.LoadTexture(textureName, this, cb);
        _texturesLoaded.Add(textureName);
    }

    /// <summary>
    /// Overrides must call this base version, because it creates the widgets and runs the first
    /// refresh.
    /// </summary>
    protected virtual void OnAwake()
    {
        _texturesLoaded = new List<string>();

        _widgets = new BannerWidgets();

        InitializeWidgets();
        
        // The banner starts hidden and RefreshSaleInfo reactivates it only when a sale banner
        // exists; an inactive object gets no Start or Update calls.
        Enable(false);
        RefreshSaleInfo();
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnUpdate()
    {
        // Only banners with a timer label are refreshed or hidden here.
        if (Widgets.LabelTimer != null)
        {
            if (_wm.Sale != null)
            {
                EB.Sparx.PayoutSale.PayoutBanner banner = _wm.Sale.Banner;
                if (banner != null)
                {
                    string timeLeft = EB.Localizer.FormatTime(_wm.Sale.SecondsRemaining, true);
                    if (Widgets.LabelDescription != null)
                    {
                        // Title and SubTitle are format strings whose {0} receives the formatted
                        // time left.
                        Widgets.LabelDescription.text = (string.Format(banner.SubTitle, timeLeft));
                    }

                    if (Widgets.LabelTimer != null)
                    {
                        Widgets.LabelTimer.text = (string.Format(banner.Title, timeLeft));
                    }

                    return;
                }
            }

            // Reached when the sale or its banner data is gone; hiding the object also stops
            // further updates.
            Enable(false);
        }
    }

    /// <summary>
    /// Visibility ends true only when a sale with banner data exists; otherwise the banner is
    /// hidden.
    /// </summary>
    protected virtual void RefreshSaleInfo()
    {
        bool visibilityChanged = false;

        if (_wm.Sale != null)
        {
            EB.Sparx.PayoutSale.PayoutBanner banner = _wm.Sale.Banner;

            if (banner != null)
            {
                Enable(true);

                string timeLeft = EB.Localizer.FormatTime(_wm.Sale.SecondsRemaining, true);

                if (Widgets.LabelDescription != null)
                {
                    Widgets.LabelDescription.text = (string.Format(banner.SubTitle, timeLeft));
                }

                if (Widgets.LabelTimer != null)
                {
                    Widgets.LabelTimer.text = (string.Format(banner.Title, timeLeft));
                }

                if (!string.IsNullOrEmpty(banner.Image))
                {
                    // Each refresh with an image requests the texture again and records it again.
                    LoadTexture(banner.Image, OnTextureLoaded);
                }

                Widgets.Backing.color = _wm.Sale.Colour;
                // Clicks open the sale popup; the handler is hooked only when banner data was
                // found.
                UIEventListener.Get(gameObject).onClick = OnClickBanner;

                visibilityChanged = true;
            }
        }

        Enable(visibilityChanged);
    }

    void OnTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            if (Widgets.Texture != null)
            {
                Widgets.Texture.mainTexture = texture;
                Widgets.Texture.MakePixelPerfect();
            }

            if (Widgets.BeforeLoading != null)
            {
                NGUITools.SetActive(Widgets.BeforeLoading, false);
            }
        }
    }

    public void Enable(bool enabled)
    {
        // Logs every visibility change as a warning.
        EB.Debug.LogWarning("BannerEnable: " + enabled);
        NGUITools.SetActive(gameObject, enabled);
    }

    void OnClickBanner(GameObject button)
    {
        ScreenManager.Instance.OpenPopup("SaleUI");
    }

    /// <summary>
    /// New offers may start or end a sale, so the banner is rebuilt.
    /// </summary>
    public void OnOffersFetched()
    {
        RefreshSaleInfo();
    }

    public void OnOfferPurchaseSucceeded(EB.IAP.Item item) { }
    public void OnOfferPurchaseFailed(string error) { }
    public void OnOfferPurchaseCanceled() { }
}
