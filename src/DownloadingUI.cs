/*
 * Drives a loading screen that cycles a row of colour tweens while it is enabled. It fades them
 * back to transparent when disabled, and can hide itself once a minimum display time has passed.
 * Start looks up the label, animated bar, logo and background by name. ToggleLoadingScreenGameObjs
 * switches between a small corner bar with the logo and a centred bar with the text label.
 */
using UnityEngine;
using System.Collections;

public class DownloadingUI : MonoBehaviour
{

    private float startTime;
    private bool doClose;

    private UILabel _loadingLabel;
    private GameObject _loadingBar;
    private GameObject _privetorLogo;

    private GameObject _bg;
    
    private Vector3 _loadingBarMiddleLocation = new Vector3(0, 0, -1);

    /// <summary>
    /// When true, OnDisable leaves the tweened sprites at their current colour instead of resetting
    /// their alpha to 0.
    /// </summary>
    public bool DisableSetAlphaBackOnDisable
    {
        get;
        set;
    }
    
    void Awake() {
        DisableSetAlphaBackOnDisable = false;    
    }
    
    void Start()
    {
        _loadingLabel = gameObject.GetComponentInChildren<UILabel>();
        _loadingBar = EB.Util.GetObjectExactMatch(gameObject, "LoadingAnimated");
        _privetorLogo = EB.Util.GetObjectExactMatch(gameObject, "Texture_Privetor");
        _bg = EB.Util.GetObjectExactMatch(gameObject, "wheel_bg");

        startTime = Time.time;
        doClose = false;
    }

    void OnEnable()
    {
        StartCoroutine("GlowAnimation");
        
    }

    void OnDisable()
    {
        StopCoroutine("GlowAnimation");
        
        if(!DisableSetAlphaBackOnDisable) {
            SetAlphaBack();
        }
    }
    
    /// <summary>
    /// Disables each tween and sets its sprite's alpha to 0, so the next enable starts the glow
    /// from invisible.
    /// </summary>
    void SetAlphaBack()
    {
        foreach (TweenColor tweenColor in tweenColorItems)
        {   
            tweenColor.enabled = false;
            if (tweenColor.gameObject != null)
            {
                UISprite wSprite = EB.Util.FindComponent<UISprite>(tweenColor.gameObject);
                if(wSprite != null)
                {
                    Color c = wSprite.color;
                    c.a = 0;
                    wSprite.color = c;
                }
            }
        }
    }

    /// <summary>
    /// Plays every tween forward one after another, then every tween backward, and repeats. With 8
    /// items and 0.3 seconds between steps one full cycle takes 16 × 0.3 = 4.8 seconds.
    /// </summary>
    private IEnumerator GlowAnimation()
    {
        while (true)
        {
            foreach (TweenColor tweenColor in tweenColorItems)
            {
                if (!tweenColor.enabled)
                {
                    tweenColor.enabled = true;
                }
                tweenColor.Play(true);
                yield return new WaitForSeconds(TimeBetweenAnimation);
            }
            foreach (TweenColor tweenColor in tweenColorItems)
            {
               tweenColor.Play(false);
                yield return new WaitForSeconds(TimeBetweenAnimation);
            }
        }
    }
    
    void ToggleLoadingScreenGameObjs()
    {
        //move bar
        if (!Setup.Instance.FirstLoadingScreenDisplayed)
        {
            (_loadingBar.GetComponent<UIAnchor>()).enabled = true;
            _loadingBar.GetComponent<UIAnchor>().relativeOffset = new Vector2(-75f, 75f);
            _loadingBar.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f); 
            //toggle label vs privetor logo
            NGUITools.SetActive(_loadingLabel.gameObject, false);
            NGUITools.SetActive(_privetorLogo, true);
        }
        else
        {
            _loadingBar.transform.localScale = Vector3.one;
            (_loadingBar.GetComponent<UIAnchor>()).enabled = false;
            _loadingBar.transform.localPosition = _loadingBarMiddleLocation;
            NGUITools.SetActive(_loadingLabel.gameObject, true);
            NGUITools.SetActive(_privetorLogo, false);
        }

    }

    void Update()
    {
        // Closes only after at least the tuned minimum time since Start, then fires the
        // OnLoadScreenClosed sequence event.
        if (doClose && Time.time - startTime > Tuning.Instance.MinLoadingScreenTime)
        {
            doClose = false;
            NGUITools.SetActive(this.gameObject, false);
            EB.Sequence.Component.Activate(gameObject, "OnLoadScreenClosed", typeof(SequenceEvent_GameEvent));
        }
    }

    public TweenColor[] tweenColorItems = new TweenColor[8];
    public float TimeBetweenAnimation = 0.3f;
}
