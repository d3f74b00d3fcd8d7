/*
 * Drives one animated story dialogue popup in an NGUI screen. Init stores the popup data, requests
 * the portrait (and for large popups the thumbnail) texture, and finds the owning StoryPopupUI and
 * this object's UIAnchor. Init must run before SetAnchorType, SetYOffset or ToggleVisible, because
 * they use that cached state. ToggleVisible(true) registers the popup with its screen and starts
 * the small or large intro. The intro is a chain of EZAnimation callbacks: the background slides
 * in, then OnSlideBg plays the flare, OnFlare scales the background up, and OnScaleSmallBg or
 * OnScaleBigBg start the stamps and typewriter text. Textures are released when the object is
 * destroyed.
 */
using System.Collections;
using UnityEngine;

public class StoryPopupItem : MonoBehaviour
{
    /// <summary>
    /// Side of the screen a small popup hugs: it picks the TopLeft or TopRight anchor side, the
    /// sign of the horizontal inset, and which portrait anchor hosts the portrait and dialogue.
    /// </summary>
    public enum STORY_POPUP_ANCHOR_TYPE
    {
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Popup data. _size is compared case-insensitively with "large", and any other value means
    /// small. _spriteName and _thumbnailName build the texture paths. _callBackGameObj must carry a
    /// StoryPopupUI component.
    /// </summary>
    public struct StoryPopupInfo
    {
        public string _spriteName;
        public string _text;
        public string _size;
        public string _name;
        public string _thumbnailName;
        public GameObject _callBackGameObj;
    }

    private STORY_POPUP_ANCHOR_TYPE _currentAnchor;
    /// <summary>
    /// Refreshed from transform.localPosition on every ToggleVisible call, in either direction.
    /// </summary>
    public Vector3 CurrentPosition
    {
        get { return _currentPosition; }
        set { _currentPosition = value; }
    }

    /// <summary>
    /// SetAnchorType also writes this, even for large popups where it changes nothing else.
    /// </summary>
    public STORY_POPUP_ANCHOR_TYPE CurrentAnchorType
    {
        get { return _currentAnchor; }
        set { _currentAnchor = value; }
    }

    public UILabel _name;
    public UILabel _dialogue;

    public UILabel _CurrentRide;

    public UITexture _portrait;
    public UISprite _portraitOutline;

    public GameObject _portraitObject;
    public GameObject _dialogueObject;

    public UISprite _FrontBG;
    public UISprite _StripBG;
    public GameObject _fader;
    public UITexture _thumbnail;
    public GameObject _thumbnailObject;

    public GameObject _flareObject;

    public GameObject _portraitAnchorLeft;
    public GameObject _portraitAnchorRight;

    // Non-Inspector variables

    private StoryPopupUI _callbackScreen;
    /// <summary>
    /// Set only in Init. Being a struct, ScreenInfo hands out a copy, so callers cannot change the
    /// stored info through it.
    /// </summary>
    private StoryPopupInfo _storyPopupInfo;
    public StoryPopupItem.StoryPopupInfo ScreenInfo
    {
        get { return _storyPopupInfo; }
    }

    /// <summary>
    /// Fetched in Init. SetAnchorType returns early when it is null, but SetYOffset and
    /// AnimateInSmall use it without checking.
    /// </summary>
    private UIAnchor _uiAnchor;
    private Vector2 _originalAnchorOffset;
    private Vector3 _dialogueBGOrigScale;
    private Vector3 _portraitOrigPosition;

    private Vector3 _bgOrigPosition;

    private Vector3 _currentPosition;

    public bool HasMovedToPosition;
    public bool AfterBigItem;

    /// <summary>
    /// Captured when an intro starts. OnFlare scales the background from _startingBgScale back to
    /// this value.
    /// </summary>
    private Vector3 _origBgScale;
    private Vector3 _startingBgScale;

    // Flags
    private bool _animSmall;

    // Animation Delays
    public float _slideInDelay;
    public float _flareDelay;
    public float _scaleUpDelay;
    public float _nameStampDelay;

    // Animation Durations
    public float _slideInDuration = 0.3f;
    public float _flareDuration = 0.75f;
    public float _scaleUpDuraton = 0.3f;
    public float _thumbnailStampDelay = 1f;
    public float _dialogueTypingDelay = 1.5f;

    // Sounds
    public AudioEvent _in;
    public AudioEvent _whooshIn;
    public AudioEvent _out;
    public AudioEvent _portraitAudio;
    public AudioEvent _nameAudio;
    // AudioEmitter
    private AudioEmitter _audioEmitter;

    // Control flags for UI
    public bool _isAnimating;

    /// <summary>
    /// _storyPopupInfo is assigned before LoadPortraitTexture because the texture path property
    /// reads it. The portrait arrives later through OnTextureLoaded. A null _size or _name would
    /// throw here.
    /// </summary>
    public void Init(StoryPopupInfo info)
    {
        _isAnimating = false;

        // Cache audio component
        _audioEmitter = GetComponent<AudioEmitter>();

        // Store the info for future containers
        _storyPopupInfo = info;

        // Eagerly load everything so that we aren't waiting to update our widgets
        _dialogue.text = info._text;

        LoadPortraitTexture();

        // The screen component found here is needed later by SetAnchorType for its panel and by
        // ToggleVisible for ActivePopups.
        _callbackScreen = info._callBackGameObj.GetComponent<StoryPopupUI>();

        _uiAnchor = gameObject.GetComponent<UIAnchor>();
        // set to small stuff
        if (!_storyPopupInfo._size.ToLower().Equals("large"))
        {
            _portrait.transform.localScale = new Vector3(256, 256, 1);
        }
        else
        {
            _CurrentRide.text = EB.Localizer.GetString("ID_UI_STORY_INTRO_CURRENT_RIDE");

            LoadThumbnailTexture();
        }

        // name set?
        _name.text = info._name.ToUpper();
    }

    /// <summary>
    /// Positioning applies only to small popups, and large ones just record the anchor. The early
    /// null return happens before the anchor is cached. relativeYOffset sets the vertical anchor
    /// offset; the horizontal inset is 0.0225 from the left edge or -0.0225 from the right.
    /// </summary>
    public void SetAnchorType(STORY_POPUP_ANCHOR_TYPE anchor, float relativeYOffset)
    {
        if (_uiAnchor == null)
        {
            return;
        }
        // cache it!
        _currentAnchor = anchor;

        // set to small stuff
        if (!_storyPopupInfo._size.ToLower().Equals("large"))
        {
            if (anchor == STORY_POPUP_ANCHOR_TYPE.LEFT)
            {
                // set up uianchor on STORY_POPUP_ANCHOR_TYPE.LEFT part

                _uiAnchor.uiCamera = EB.Util.GetObjectExactMatch(GameObject.Find("UI Root (2D)"), "Camera").camera;
                _uiAnchor.panelContainer = _callbackScreen.GetComponent<UIPanel>();
                _uiAnchor.side = UIAnchor.Side.TopLeft;
                // Positive x pushes the popup in from the left edge. The RIGHT branch mirrors this
                // with -0.0225 from the right edge.
                _uiAnchor.relativeOffset = new Vector2(0.0225f, relativeYOffset);

                // set dialogue pivot to be anchor at TOP LEFT
                _dialogue.pivot = UIWidget.Pivot.TopLeft;

                // set name pivot to anchor TOP LEFT
                _name.pivot = UIWidget.Pivot.TopLeft;

                // set portrait to be pivoted on RIGHT always
                _portrait.pivot = UIWidget.Pivot.Right;
                _portraitOutline.depth = 10;


                SetNewScaleAndPosition(STORY_POPUP_ANCHOR_TYPE.LEFT);
            }
            else
            {
                _uiAnchor.uiCamera = EB.Util.GetObjectExactMatch(GameObject.Find("UI Root (2D)"), "Camera").camera;
                _uiAnchor.panelContainer = _callbackScreen.GetComponent<UIPanel>();
                _uiAnchor.side = UIAnchor.Side.TopRight;
                _uiAnchor.relativeOffset = new Vector2(-0.0225f, relativeYOffset);

                // set dialogue pivot to be anchor at TOP RIGHT
                _dialogue.pivot = UIWidget.Pivot.TopRight;

                // set name pivot to anchor TOP RIGHT
                _name.pivot = UIWidget.Pivot.TopRight;

                // set portrait to be pivoted on RIGHT always
                _portrait.pivot = UIWidget.Pivot.Right;
                _portraitOutline.depth = 10;


                SetNewScaleAndPosition(STORY_POPUP_ANCHOR_TYPE.RIGHT);
            }

            // Portrait and outline start fully transparent. AnimateInSmall restores alpha 1 once
            // the slide-in begins.
            _portrait.color = new Color(1f, 1f, 1f, 0f);
            _portraitOutline.color = new Color(1f,1f,1f,0f);
        }
    }

    /// <summary>
    /// Keeps the horizontal inset chosen by SetAnchorType and replaces only the vertical relative
    /// offset. It relies on Init having found a UIAnchor.
    /// </summary>
    public void SetYOffset(float offset)
    {
        _uiAnchor.relativeOffset = new Vector2(_uiAnchor.relativeOffset.x, offset);
    }

    /// <summary>
    /// Reparents the portrait under the chosen side's anchor and the dialogue under that anchor's
    /// "DialogueAnchor" child. Zeroing their local positions places each one exactly on its new
    /// parent. It then grows the front background to fit long dialogue. This runs before
    /// AnimateInSmall reads _FrontBG's scale, so the grown size becomes the intro's target scale.
    /// </summary>
    private void SetNewScaleAndPosition(STORY_POPUP_ANCHOR_TYPE anchor)
    {
        if (anchor == STORY_POPUP_ANCHOR_TYPE.LEFT)
        {
            _portraitObject.transform.parent = _portraitAnchorLeft.transform;
            _dialogueObject.transform.parent = EB.Util.GetObjectExactMatch(_portraitAnchorLeft, "DialogueAnchor").transform;
        }
        else
        {
            _portraitObject.transform.parent = _portraitAnchorRight.transform;
            _dialogueObject.transform.parent = EB.Util.GetObjectExactMatch(_portraitAnchorRight, "DialogueAnchor").transform;
        }

        _portraitObject.transform.localPosition = Vector3.zero;
        _dialogueObject.transform.localPosition = Vector3.zero;

        // The label's relative height is treated as a line count. Values up to 5.7 leave the
        // background untouched.
        float numLines = _dialogue.relativeSize.y;
        EB.Debug.Log(numLines);

        // max lines before the background has to grow
        float previewSizeNumber = 5.7f;
        // Example: numLines 7.7 gives lineDiff 2, so the size becomes 300 + 60 = 360 and the
        // position -60. The background becomes 1368 by 360 and shifts down 60 units so it extends
        // downward.
        if (numLines > previewSizeNumber)
        {
            float lineDiff = numLines - previewSizeNumber;

            // each line is around 30 pixels pretty consistently 
            float newSize = 300f + (lineDiff * 30f);
            float newPosition = -30 * lineDiff;

            // set scale
            _FrontBG.transform.localScale = new Vector3(1368f, newSize, 0f);

            // set position to move down
            _FrontBG.transform.localPosition = new Vector3(0f, newPosition, 1f);
        }

    }

    /// <summary>
    /// Showing activates all children and starts the intro that matches _size. Hiding only
    /// deactivates the children: it plays no out animation and leaves the entry in ActivePopups.
    /// Each visible call adds this popup to ActivePopups again.
    /// </summary>
    public void ToggleVisible(bool visible)
    {
        NGUITools.SetActiveChildren(gameObject, visible);
        _currentPosition = transform.localPosition;

        if (visible)
        {
            // add reference to parent screen for our init-time overlap, we can remove
            // when we're sure that we're done with this
            _callbackScreen.ActivePopups.Add(this);

            _isAnimating = true;
            // Stray calls can get anim out of whack in big vs small, so we'll check whatever our
            // preferred size is again before we try to animate it in
            if (_storyPopupInfo._size.ToLower().Equals("large"))
            {
                AnimateInBig();
            }
            else
            {
                // Starts the coroutine by name with a zero delay, so the small intro waits only
                // its built-in 0.2 seconds.
                StartCoroutine("AnimateInSmall", 0.0f);
            }
        }
    }

    /// <summary>
    /// Same as the one-argument overload, but delay is passed to the small intro. Large popups
    /// ignore it and start immediately.
    /// </summary>
    public void ToggleVisible(bool visible, float delay)
    {
        NGUITools.SetActiveChildren(gameObject, visible);
        _currentPosition = transform.localPosition;

        if (visible)
        {
            // add reference to parent screen for our init-time overlap, we can remove
            // when we're sure that we're done with this
            _isAnimating = true;

            _callbackScreen.ActivePopups.Add(this);

            // Stray calls can get anim out of whack in big vs small, so we'll check whatever our
            // preferred size is again before we try to animate it in
            if (_storyPopupInfo._size.ToLower().Equals("large"))
            {
                AnimateInBig();
            }
            else
            {
                StartCoroutine(AnimateInSmall(delay));
            }
        }
    }

    /**
       * OnSlideBg (ezAnimation)
       * Handles the flare behind the popup background
       */
    private void OnSlideBg(EZAnimation anim)
    {
        if (_flareObject == null)
        {
            EB.Debug.LogWarning("StoryPopupUI.OnSlideBg : aborting on null reference detection");
            return;
        }

        NGUITools.SetActive(_flareObject, true);
        AnimateScale.Do(_flareObject, EZAnimation.ANIM_MODE.To, new Vector3(_flareObject.transform.localScale.x * 100, 0, _flareObject.transform.localScale.z), EZAnimation.linear, _flareDuration, _flareDelay, null, OnFlare);

        LerpAlphaAnimation alphaAnim = _flareObject.GetComponent<LerpAlphaAnimation>();
        alphaAnim.animationDuration = _flareDuration;
        alphaAnim.BeginAnimation();
    }

    /**
     * OnFlare (ezAnimation)
     *
     * Scales the background in once the flare is done
     */
    private void OnFlare(EZAnimation anim)
    {
        // start scaling in background
        if (_animSmall)
        {
            // Small path: grows the background from the flattened starting scale back to its
            // captured size, then continues in OnScaleSmallBg.
            if (_FrontBG)
            {
                AnimateScale.Do(_FrontBG.gameObject, EZAnimation.ANIM_MODE.From, _startingBgScale, _origBgScale, EZAnimation.linear, _scaleUpDuraton, _scaleUpDelay, null, OnScaleSmallBg);
            }
        }
        else
        {
            _portrait.gameObject.SetActive(true);
            UIPanel panel = _portraitObject.GetComponent<UIPanel>();
            if (panel != null)
            {
                // Large path: widens the portrait panel's clip height from 20 to 520 with the same
                // duration and delay as the background scale, so the portrait reveal and the
                // background growth run together.
                StartCoroutine(AnimateMask(panel, new Vector4(0, 0, 0, 20), new Vector4(0, 0, 0, 520), _scaleUpDuraton, _scaleUpDelay));
            }
            AnimateScale.Do(_FrontBG.gameObject, EZAnimation.ANIM_MODE.From, _startingBgScale, _origBgScale, EZAnimation.linear, _scaleUpDuraton, _scaleUpDelay, null, OnScaleBigBg);
        }

    }

    /// <summary>
    /// Waits delay, then steps the clip once per fixed update, advancing time by fixedDeltaTime.
    /// For example, a duration of 0.3 with a fixedDeltaTime of 0.02 takes about 15 steps. The last
    /// lerp lands just short of endClip, and the final assignment snaps to it exactly. A duration
    /// of zero or less sets endClip directly.
    /// </summary>
    private IEnumerator AnimateMask(UIPanel panel, Vector4 startClip, Vector4 endClip, float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        float time = 0f;
        while (time < duration)
        {
            panel.clipRange = Vector4.Lerp(startClip, endClip, time / duration);
            time += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        panel.clipRange = endClip;
    }

    /**
     * OnScaleSmallBg (ezAnimation)
     * When the background  of the dialog box scales, this is called.
     */
    private void OnScaleSmallBg(EZAnimation anim)
    {
        // Strip Animation
        if (_StripBG != null)
        {
            // Moving the strip right by Screen.width before activating it keeps it out of view as
            // it appears. The From animation then slides it from 1368 units right back to the
            // stored position.
            Vector3 pos = _StripBG.transform.localPosition;
            _StripBG.transform.localPosition += Vector3.right * Screen.width;
            NGUITools.SetActive(_StripBG.gameObject, true);
            AnimatePosition.Do(_StripBG.gameObject, EZAnimation.ANIM_MODE.From, pos + new Vector3(1368, 0, 0), pos, EZAnimation.linear, _scaleUpDuraton, _scaleUpDelay, null, null);
        }

        // Stamp Animation
        if (_portraitObject != null)
        {
            StampAnimation portAnim = _portraitObject.GetComponent<StampAnimation>();
            if (portAnim != null)
            {
                portAnim.Begin(1f, false);
            }
        }
        // Cleared here, before typing starts, so the text is still appearing while _isAnimating
        // reads false.
        _isAnimating = false;
        if ((_name != null) && (_dialogue != null))
        {
            // Typewriter components are added at 125 characters per second. The dialogue object is
            // activated afterwards so its label appears and types.
            TypewriterEffect typewriter = _name.gameObject.AddComponent<TypewriterEffect>();
            typewriter.charsPerSecond = 125;

            typewriter = _dialogue.gameObject.AddComponent<TypewriterEffect>();
            typewriter.charsPerSecond = 125;

            if (_dialogueObject != null)
            {
                NGUITools.SetActive(_dialogueObject, true);
            }
        }
    }

    /**
     * OnScaleBigBg (ezAnimation)
     * When the background  of the dialog box scales, this is called.
     */
    private void OnScaleBigBg(EZAnimation anim)
    {
        // Stamp Animation
        if (_thumbnailObject != null)
        {
            // A thumbnail stamp runs only when a thumbnail name was supplied. Both stamps play
            // _portraitAudio and run in parallel with StartDialogTyping.
            if (!string.IsNullOrEmpty(_storyPopupInfo._thumbnailName))
            {
                StampAnimation thumbAnim = _thumbnailObject.GetComponent<StampAnimation>();
                if (thumbAnim != null)
                {
                    EB.Debug.LogWarning("Start car thumbnail stamping");
                    StartCoroutine(StartStamping(thumbAnim, _thumbnailStampDelay, _portraitAudio));
                }
            }
        }

        if (_name != null)
        {
            StampAnimation nameAnim = _name.gameObject.GetComponent<StampAnimation>();
            if (nameAnim != null)
            {
                EB.Debug.LogWarning("Start name stamping");
                StartCoroutine(StartStamping(nameAnim, _nameStampDelay, _portraitAudio));
            }
        }

        StartCoroutine(StartDialogTyping());
    }

    /// <summary>
    /// Waits delay, then plays the sound and starts the stamp in the same frame so they line up.
    /// </summary>
    private IEnumerator StartStamping(StampAnimation stampAnim, float delay, AudioEvent e)
    {
        yield return new WaitForSeconds(delay);
        _audioEmitter.Play(e);
        stampAnim.Begin(1f, false);
    }

    /// <summary>
    /// With the default 1.5 second delay, the current-ride caption starts typing 1.5 seconds after
    /// the background finishes scaling and the dialogue starts at about 1.6 seconds, both at 125
    /// characters per second.
    /// </summary>
    private IEnumerator StartDialogTyping()
    {
        _isAnimating = false;
        yield return new WaitForSeconds(_dialogueTypingDelay);
        if (_CurrentRide != null)
        {
            NGUITools.SetActive(_CurrentRide.gameObject, true);
            TypewriterEffect typewriter = _CurrentRide.gameObject.AddComponent<TypewriterEffect>();
            typewriter.charsPerSecond = 125;
            yield return new WaitForSeconds(0.1f);
        }

        if (_dialogue != null)
        {
            NGUITools.SetActive(_dialogue.gameObject, true);
            TypewriterEffect typewriter = _dialogue.gameObject.AddComponent<TypewriterEffect>();
            typewriter.charsPerSecond = 125;
            EB.Debug.LogWarning("Start typewriter effect");
        }
        yield break;
    }

    /// <summary>
    /// Hides every piece, waits 0.2 seconds plus delay, then disables the popup and portrait
    /// anchors so they stop repositioning objects that the tweens now move.
    /// </summary>
    private IEnumerator AnimateInSmall(float delay)
    {
        EB.Debug.LogWarning("Start AnimateInSmall");
        _audioEmitter.Play(_in);
        _animSmall = true;
        NGUITools.SetActive(_dialogueObject, false);
        NGUITools.SetActive(_portrait.gameObject, false);
        NGUITools.SetActive(_StripBG.gameObject, false);
        NGUITools.SetActive(_FrontBG.gameObject, false);
        NGUITools.SetActive(_portraitOutline.gameObject, false);
        NGUITools.SetActive(_flareObject, false);

        yield return new WaitForSeconds(0.2f + delay);
        if (_uiAnchor.enabled)
        {
            _uiAnchor.enabled = false;
        }

        _portraitAnchorLeft.GetComponent<UIAnchor>().enabled = false;
        _portraitAnchorRight.GetComponent<UIAnchor>().enabled = false;
        _origBgScale = _FrontBG.transform.localScale;
        // Starts the background at 20% height. For example, a grown height of 360 starts at 72 and
        // is scaled back to 360 in OnFlare.
        _startingBgScale = new Vector3(_origBgScale.x, _origBgScale.y * 0.2f, _origBgScale.z);
        _FrontBG.transform.localScale = _startingBgScale;
        NGUITools.SetActive(_FrontBG.gameObject, true);

        _bgOrigPosition = _FrontBG.transform.localPosition;
        EB.Debug.Log("_bgOriginalPosition is " + _bgOrigPosition);
        // Slides the background in from Screen.width to the right over _slideInDuration after
        // _slideInDelay. OnSlideBg then carries the chain onward.
        AnimatePosition.Do(_FrontBG.gameObject,
                    EZAnimation.ANIM_MODE.From,
                    _bgOrigPosition + new Vector3(Screen.width, 0, 0),
                    _bgOrigPosition,
                    EZAnimation.linear,
                    _slideInDuration,
                    _slideInDelay,
                    null,
                    OnSlideBg);
        _portraitOrigPosition = _portraitObject.transform.localPosition;

        _portrait.color = new Color(1f, 1f, 1f, 1f);
        _portraitOutline.color = new Color(1f, 1f, 1f, 1f);

        // The remaining waits only delay the closing log. The rest of the intro is driven by
        // animation callbacks.
        yield return new WaitForSeconds(0.5f);

        yield return new WaitForSeconds(0.2f);
        EB.Debug.LogWarning("End AnimateInSmall");
        yield break;
    }




    /// <summary>
    /// Same slide-in as the small intro, but it has no initial wait and does not disable anchors.
    /// It also hides the name, ride caption and thumbnail, which the stamps and typing reveal
    /// later.
    /// </summary>
    private void AnimateInBig()
    {
        _audioEmitter.Play(_in);
        EB.Debug.LogWarning("AnimateInBig");
        _animSmall = false;
        NGUITools.SetActive(_dialogue.gameObject, false);
        NGUITools.SetActive(_CurrentRide.gameObject, false);
        NGUITools.SetActive(_portrait.gameObject, false);
        NGUITools.SetActive(_flareObject, false);
        NGUITools.SetActive(_FrontBG.gameObject, false);
        NGUITools.SetActive(_name.gameObject, false);
        NGUITools.SetActive(_thumbnailObject, false);

        _origBgScale = _FrontBG.transform.localScale;
        // Starts the background at 10% height. For example, a height of 300 starts at 30.
        _startingBgScale = new Vector3(_origBgScale.x, _origBgScale.y * 0.1f, _origBgScale.z);
        _FrontBG.transform.localScale = _startingBgScale;
        NGUITools.SetActive(_FrontBG.gameObject, true);

        _bgOrigPosition = _FrontBG.transform.localPosition;
        EB.Debug.Log("_bgOriginalPosition is " + _bgOrigPosition);
        AnimatePosition.Do(_FrontBG.gameObject,
                    EZAnimation.ANIM_MODE.From,
                    _bgOrigPosition + new Vector3(Screen.width, 0, 0),
                    _bgOrigPosition,
                    EZAnimation.linear,
                    _slideInDuration,
                    _slideInDelay,
                    null,
                    OnSlideBg);
    }

    /// <summary>
    /// Squashes the whole popup to zero height over 0.2 seconds with a sinusIn ease and no delay.
    /// No completion callback is given, so the object stays active at zero height.
    /// </summary>
    public void AnimateOutBig()
    {
        _audioEmitter.Play(_out);

        AnimateScale.Do(gameObject,
                        EZAnimation.ANIM_MODE.To,
                        new Vector3(transform.localScale.x, 0f, 1f),
                        EZAnimation.sinusIn,
                        0.2f,
                        0f,
                        null,
                        null);
    }

    // Texture load by manager
    private void LoadPortraitTexture()
    {
        // Passes this component along with the path. The loaded texture comes back through
        // OnTextureLoaded.
        TexturePoolManager.Instance.LoadTexture(StoryPopupTexturePath, this, OnTextureLoaded);
    }

    private void LoadThumbnailTexture()
    {
        TexturePoolManager.Instance.LoadTexture(StoryPopupThumbnailTexturePath, this, OnThumbnailTextureLoaded);
    }

    private void ReleaseTextures()
    {
        // Releases use the same path strings as the loads. Both depend on _storyPopupInfo, which
        // only Init sets.
        TexturePoolManager.Instance.ReleaseTexture(StoryPopupTexturePath);
        TexturePoolManager.Instance.ReleaseTexture(StoryPopupThumbnailTexturePath);
    }

    private void OnThumbnailTextureLoaded(Texture2D texture)
    {
        // A null result leaves the thumbnail's current texture in place.
        if (texture != null)
        {
            _thumbnail.mainTexture = texture;
        }
    }

    private void OnTextureLoaded(Texture2D texture)
    {
        // A null result leaves the portrait's current texture in place.
        if (texture != null)
        {
            _portrait.mainTexture = texture;
        }
    }

    // Texture path
    private string StoryPopupTexturePath
    {
        get
        {
            // The portrait path is the "ui_portraits/" folder plus the sprite name from the popup
            // info.
            return "ui_portraits/" + _storyPopupInfo._spriteName;
        }
    }

    private string StoryPopupThumbnailTexturePath
    {
        get
        {
            // The thumbnail path is the "ui_thumbnails/" folder plus the thumbnail name. Init
            // loads it only for large popups.
            return "ui_thumbnails/" + _storyPopupInfo._thumbnailName;
        }
    }

    private void OnDestroy()
    {
        ReleaseTextures();
    }

}
