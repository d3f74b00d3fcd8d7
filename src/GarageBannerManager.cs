/*
 * Decides which garage banners (sale, premium account, Facebook) are shown. When tabs are enabled
 * it rotates them: each banner slides in from a hidden position, holds, and slides out. Awake
 * finds the banners and records positions, and InitializeBanner recomputes availability, then
 * either starts the AnimateBanner coroutine or parks every banner at the shown position. Offer
 * updates from the wallet and OnBannerStateChange re-run InitializeBanner, which first stops any
 * running rotation. _banners is the rotation list shared between InitializeBanner and the
 * coroutine.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GarageBannerManager : MonoBehaviour, FastWalletListener
{
    /// <summary>
    /// Distance above the shown position where rotating banners wait; the default is 100.
    /// </summary>
    public float _hideOffset = 100f;
    /// <summary>
    /// Seconds a rotating banner stays shown and clickable; the default is 5.
    /// </summary>
    public float _holdTime = 5f;
    public float _animationDuration = 1f;

    GarageSaleBanner _saleBanner;
    GaragePremiumAccountBanner _vipBanner;
    GarageFacebookBanner _fbBanner;

    /// <summary>
    /// Banners taking part in the rotation, visited in list order by AnimateBanner.
    /// </summary>
    List<IGarageBanner> _banners = new List<IGarageBanner>();

    /// <summary>
    /// Shown position used for every banner.
    /// </summary>
    Vector3 _origPos = Vector3.zero;
    Vector3 _hidePos = Vector3.zero;

    /// <summary>
    /// Set before each slide and cleared by the animation's completion callback; AnimateBanner
    /// polls it.
    /// </summary>
    bool _isAnimating;

    void Awake()
    {
        // Registered so that OnOffersFetched re-runs InitializeBanner; OnDestroy unregisters.
        Setup.Instance.WalletListener.RegisterListener(this);

        GameObject vipBanner = EB.Util.GetObjectExactMatch(gameObject, "BannerPremiumAccount");
        if (vipBanner != null)
        {
            _vipBanner = vipBanner.GetComponent<GaragePremiumAccountBanner>();
            if (_vipBanner != null)
            {
                _banners.Add(_vipBanner);
            }

            _origPos = vipBanner.transform.localPosition;
        }

        vipBanner = EB.Util.GetObjectExactMatch(gameObject, "BannerSale");
        if (vipBanner != null)
        {
            _saleBanner = vipBanner.GetComponent<GarageSaleBanner>();
            if (_saleBanner != null)
            {
                _banners.Add(_saleBanner);
            }

            // This overwrites the position taken from the premium banner, so when the sale banner
            // exists its position wins.
            _origPos = vipBanner.transform.localPosition;
            // The hidden position is the sale banner's position raised by _hideOffset, e.g. (0,
            // 50, 0) becomes (0, 150, 0) with the default of 100.
            _hidePos = _origPos + (Vector3.up * _hideOffset);
        }

        vipBanner = EB.Util.GetObjectExactMatch(gameObject, "BannerFacebook");
        if (vipBanner != null)
        {
            _fbBanner = vipBanner.GetComponent<GarageFacebookBanner>();
            if (_fbBanner != null)
            {
                _banners.Add (_fbBanner);
            }
        }
    }

    void Start()
    {
        InitializeBanner();
    }

    void Update()
    {
    }

    void OnDestroy() { Setup.Instance.WalletListener.UnregisterListener(this); }

    void InitializeBanner()
    {  
        // Stops a rotation already in progress, so a re-run never leaves two coroutines moving
        // banners.
        StopAllCoroutines();
        bool saleAvailable      = SaleManager.Instance.IsSaleAvailable;

        // VIP is disabled until end of tutorial
        bool vipAvailable       = ((Profile.Instance.LastCompletedTutorialId == 17)
                                    && Tuning.Instance.PremiumAccountOn);

        // fb feature is unavalible as of Feb2015
        bool fbAvailable        = false;

        // With a sale, tabs and rotation need one other banner; without a sale, both others are
        // needed. E.g. sale on, premium on, Facebook off gives true; sale off, premium on,
        // Facebook off gives false.
        bool showTabsOnBanners  = saleAvailable ? (vipAvailable || fbAvailable) : (vipAvailable && fbAvailable);

        if (_saleBanner != null)
        {
            _saleBanner.Enable(saleAvailable);
            _saleBanner.EnableTabs(showTabsOnBanners);

            if (saleAvailable == false)
            {
                // Removing leaves only available banners in the rotation list; a banner removed
                // here is added back below once the sale becomes available.
                _banners.Remove(_saleBanner);
            }
            else if (!_banners.Contains(_saleBanner))
            {
                // The Contains check keeps the sale banner from being listed twice after repeated
                // re-runs.
                _banners.Add(_saleBanner);
            }
        }
        if (_vipBanner != null)
        {
            _vipBanner.Enable(vipAvailable);
            _vipBanner.EnableTabs(showTabsOnBanners);

            if (vipAvailable == false)
            {
                _banners.Remove(_vipBanner);
            }
        }

        if (_fbBanner != null)
        {
            _fbBanner.EnableBanner(fbAvailable);
            _fbBanner.EnableTabs(showTabsOnBanners);

            if (fbAvailable == false)
            {
                _banners.Remove(_fbBanner);
            }
        }

        // In rotation all banners start hidden and unclickable, and AnimateBanner enables the
        // collider of the banner on screen.
        if (showTabsOnBanners)
        {
            _saleBanner.transform.localPosition = _hidePos;
            _vipBanner.transform.localPosition = _hidePos;
            _fbBanner.transform.localPosition = _hidePos;

            _saleBanner.EnableCollider(false);
            _vipBanner.EnableCollider(false);
            _fbBanner.EnableCollider(false);
            
            // Started by name; the StopAllCoroutines call at the top of the next InitializeBanner
            // ends it.
            StartCoroutine("AnimateBanner");
        }
        else
        {
            // With no rotation, every banner sits at the shown position and takes clicks.
            _saleBanner.transform.localPosition = _origPos;
            _vipBanner.transform.localPosition = _origPos;
            _fbBanner.transform.localPosition = _origPos;

            _saleBanner.EnableCollider(true);
            _vipBanner.EnableCollider(true);
            _fbBanner.EnableCollider(true);
        }
    }

    /// <summary>
    /// Endless loop over _banners: slide in over _animationDuration, enable the collider, wait
    /// _holdTime, disable it, slide out, then advance counter and wrap to 0 at the end of the list.
    /// With the defaults, each banner takes 1 + 5 + 1 seconds per cycle.
    /// </summary>
    IEnumerator AnimateBanner()
    {
        int counter = 0;
        while (true)
        {
            _isAnimating = true;
            AnimatePosition.Do(
                _banners[counter].GetGameObject(),
                EZAnimation.ANIM_MODE.FromTo,
                _hidePos, _origPos,
                new EZAnimation.Interpolator(EZAnimation.sinusInOut),
                _animationDuration,
                0f,
                null,
                EB.SafeAction.Wrap<EZAnimation>(this, (EZAnimation animation) =>
                    {
                        _isAnimating = false;
                    }
                )
            );

            // Waits frame by frame until the completion callback clears the flag.
            while (_isAnimating)
            {
                yield return new WaitForEndOfFrame();
            }

            _banners[counter].EnableCollider(true);

            yield return new WaitForSeconds(_holdTime);

            _banners[counter].EnableCollider(false);

            _isAnimating = true;
            AnimatePosition.Do(
                _banners[counter].GetGameObject(),
                EZAnimation.ANIM_MODE.FromTo,
                _origPos, _hidePos,
                new EZAnimation.Interpolator(EZAnimation.sinusInOut),
                _animationDuration,
                0f,
                null,
                EB.SafeAction.Wrap<EZAnimation>(this, (EZAnimation animation) =>
                    {
                        _isAnimating = false;
                    }
                )
            );

            while (_isAnimating)
            {
                yield return new WaitForEndOfFrame();
            }

            counter++;
            // Wraps back to the first banner after the last.
            if (counter >= _banners.Count)
            {
                counter = 0;
            }
        }
    }

    void OnBannerStateChange()
    {
        InitializeBanner();
    }

    /// <summary>
    /// Wallet listener callback: fresh offers can change sale availability, so availability and
    /// rotation are recomputed.
    /// </summary>
    public void OnOffersFetched()
    {
        InitializeBanner();
    }

    public void OnOfferPurchaseFailed(string error) { }
    public void OnOfferPurchaseSucceeded(EB.IAP.Item item) { }
    public void OnOfferPurchaseCanceled() { }
    
    /// <summary>
    /// Contract the manager uses to show, hide, make clickable and tab each banner, and to get its
    /// GameObject for animation.
    /// </summary>
    public interface IGarageBanner
    {
        GameObject GetGameObject();
        void EnableBanner(bool enabled);
        void EnableCollider(bool enabled);
        void EnableTabs(bool enabled);
    }
}
