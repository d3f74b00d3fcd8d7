/*
 * Plays a timed sequence of icons, for cars or other items, in one slot, styled as a scroller,
 * spinner or attractor. DisplayIcons stores the list and, over the next two frames, releases the
 * previous textures and loads every distinct path through the texture pool. When the last load
 * arrives, AnimateIcons walks the list, fading each icon in, holding it for its display time and
 * fading it out. The textures dictionary is shared by the loader, the animation and
 * ReleaseTextures. Raising resetAnimations or forceExit ends a running sequence early, and
 * animationCompleteCb fires only when a sequence runs to the end.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using EB;

public class GachaIcon : MonoBehaviour
{
    /// <summary>
    /// displayTime is the hold in seconds between fades. fadeTime sets the speed of the fade clips,
    /// isCar switches between the car and plain widgets, and isElite adds a badge.
    /// </summary>
    public class Icon
    {
        public string iconPath;
        public float displayTime;
        public float fadeTime;
        public string name;
        public bool isCar;
        public bool isElite;

        public Icon(string path, float duration, float fadeTime, string name, bool isCar, bool isElite = false )
        {
            this.iconPath = path;
            this.displayTime = duration;
            this.fadeTime = fadeTime;
            this.name = name;
            this.isCar = isCar;
            this.isElite = isElite;
        }
    } 
    
    /// <summary>
    /// Spinner and Attractor share the IconAnimIn/IconAnimOut clips, while Scroller uses the "2"
    /// variants. Attractor also pushes car icon paths to GachaUI.
    /// </summary>
    public enum Type
    {
        Scroller,
        Spinner,
        Attractor,
    };
    
    public bool playTickSounds = true;
    public AudioEvent tickAudioEvent;
    /// <summary>
    /// Once true, including after OnDestroy, a running sequence stops at its next check and no
    /// completion callback fires.
    /// </summary>
    public bool forceExit = false;
    /// <summary>
    /// The last icon stays on screen unless this is true.
    /// </summary>
    public bool fadeOutLast = false;
    /// <summary>
    /// Freezes only the hold timer; fade clips keep playing.
    /// </summary>
    public bool paused = false;

    public EB.Action animationCompleteCb = null;

    private UITexture icon = null;
    private UITexture carIcon = null;
    private Animation iconAnim = null;
    private Animation descriptionTextAnim = null;

    private List<Icon> displayIcons = null;
    /// <summary>
    /// Maps each path to its pooled texture, holding null while a path is still loading. A fresh
    /// dictionary is made on each DisplayIcons call, and badge textures are added to it as well.
    /// </summary>
    private Dictionary<string, Texture2D> textures = null;
    private AudioEmitter audioEmitter = null;

    /// <summary>
    /// Raised by DisplayIcons so an already running sequence exits, then cleared on the next frame
    /// before the new set loads.
    /// </summary>
    private bool resetAnimations = false;

    private List<GameObject> carOnlyElements;
    private UILabel carNameLabel;
    private UILabel otherLabel;
    private Color carNameColor;
    private Color otherNameColor;

    private GameObject textureAnimContainer = null;

    public void DisplayIcons(string group, List<Icon> icons, Type type)
    {
        displayIcons = icons;
        
        // Set at once so the old sequence sees it within a frame. The two NextFrame hops give it
        // that frame to exit before its textures are released.
        resetAnimations = true;

        Coroutines.NextFrame(SafeAction.Wrap(this, () =>
        {
            resetAnimations = false;

            // Counts every icon, repeats included. Repeated paths count down immediately and
            // unique ones as they load. For example, paths A, B, A start at 3, the second A drops
            // the count to 2, and the loads of A and B bring it to 0. An empty list starts no
            // animation.
            int stillLoading = icons.Count;

            // Release any old textures
            ReleaseTextures();
            
            Coroutines.NextFrame(SafeAction.Wrap(this, () =>
            {
                // Now load everything
                Dictionary<string, Texture2D> loading = new Dictionary<string, Texture2D>();
                textures = loading;
                for (int i = 0; i < icons.Count; ++i)
                {
                    string path = icons[i].iconPath;
                    if (textures.ContainsKey(path))
                    {
                        --stillLoading;
                        if (stillLoading < 1)
                        {
                            NGUITools.SetActive(textureAnimContainer, true);
                            StartCoroutine(AnimateIcons(type));
                        }
                    }
                    else
                    {
                        // A null placeholder marks the path as requested, so later repeats are not
                        // loaded twice and ReleaseTextures skips it until it arrives.
                        textures[path] = null;

                        TexturePoolManager.Instance.LoadTexture(path, this, 
                            SafeAction.Wrap<Texture2D>(this, (Texture2D t) =>
                            {
                                if (textures != loading)
                                {
                                    // A newer set replaced this one; hand the texture back.
                                    TexturePoolManager.Instance.ReleaseTexture(path);
                                    return;
                                }
                                --stillLoading;
                                textures[path] = t;
                                if (stillLoading < 1)
                                {
                                    NGUITools.SetActive(textureAnimContainer, true);
                                    StartCoroutine(AnimateIcons(type));
                                }
                            })
                        );
                    }
                }
            }));
        }));
    }

    public void SetIconTint(Color c)
    {
        icon.color = c;
    }

    public void SetNameColors(Color car, Color other)
    {
        carNameColor = car;
        otherNameColor = other;
    }

    void Awake()
    {
        // The name labels start empty and transparent, and the animation container stays inactive
        // until a whole set has loaded.
        GameObject textureObject = Util.GetObjectExactMatch(gameObject, "Texture");
        icon = Util.FindComponent<UITexture>(textureObject);

        GameObject carIconObject = Util.GetObjectExactMatch(gameObject, "TextureCar");
        carIcon = Util.FindComponent<UITexture>(carIconObject);

        carOnlyElements = new List<GameObject>();
        carOnlyElements.Add(Util.GetObjectExactMatch(gameObject, "0 - Underlay"));
        carOnlyElements.Add(Util.GetObjectExactMatch(gameObject, "2 - Overlay"));

        GameObject animObject = Util.GetObjectExactMatch(gameObject, "TextureAnim");
        textureAnimContainer = animObject;
        iconAnim = Util.FindComponent<Animation>(animObject);

        audioEmitter = Util.FindComponent<AudioEmitter>(gameObject);

        carNameLabel = Util.GetObjectExactMatch(gameObject, "GachaCarNameLabel").GetComponent<UILabel>();
        otherLabel = Util.GetObjectExactMatch(gameObject, "GachaOtherNameLabel").GetComponent<UILabel>();
        carNameLabel.text = string.Empty;
        carNameLabel.alpha = 0;
        otherLabel.text = string.Empty;
        otherLabel.alpha = 0;

        NGUITools.SetActive(textureAnimContainer, false);
    }
    
    void OnDestroy()
    {
        // Coroutines are stopped before textures are released, and forceExit ends any sequence
        // that a late callback might still start.
        StopAllCoroutines();

        ReleaseTextures();

        forceExit = true;
    }
   
    IEnumerator AnimateIcons(Type type)
    {
        int iconIdx = 0;
        while (iconIdx < displayIcons.Count && !forceExit && !resetAnimations)
        {
            // For Attractor car icons, the GachaUI screen is looked up and given the icon path so
            // it can update its labels.
            if (type == Type.Attractor && displayIcons[iconIdx].isCar)
            {
                GameObject ui = ScreenManager.Instance.FindScreen("GachaUI").gameObject;

                GachaUI gachaUI = EB.Util.FindComponent<GachaUI>(ui);

                gachaUI.UpdatePILabels(displayIcons[iconIdx].iconPath);
            }

            if (forceExit) yield break;
            
            // Set the icon
            bool isCar = displayIcons[iconIdx].isCar;
            NGUITools.SetActive(icon.gameObject, !isCar);
            NGUITools.SetActive(carIcon.gameObject, isCar);

            foreach (GameObject go in carOnlyElements)
            {
                NGUITools.SetActive(go, isCar);
            }

            // The badge is reloaded each time an elite or car icon shows. Both callbacks write to
            // the same CarKeys widget and store the texture in textures, so ReleaseTextures hands
            // it back with the icons.
            if (displayIcons[iconIdx].isElite)
            {
                TexturePoolManager.Instance.LoadTexture("ui_misc/Elite_badge", this, OnEliteIconLoaded);
            }
            else if (isCar)
            {
                TexturePoolManager.Instance.LoadTexture("ui_gacha/car_keys", this, OnCarKeysLoaded);
            }
            
            carNameLabel.color = carNameColor;
            otherLabel.color = otherNameColor;

            string path = displayIcons[iconIdx].iconPath;
            // A path missing from textures leaves the previous texture shown.
            if (textures.ContainsKey(path))
            {
                Texture2D tex = textures[path];
                icon.mainTexture = tex;
                carIcon.mainTexture = tex;
            }

            // Set the name label
            if (carNameLabel.text != null)
            {
                carNameLabel.text = string.Empty;
            }
            if (otherLabel.text != null)
            {
                otherLabel.text = string.Empty;
            }

            if (isCar && carNameLabel != null)
            {
                carNameLabel.text = displayIcons[iconIdx].name;
            }
            else if (otherLabel != null)
            {
                otherLabel.text = displayIcons[iconIdx].name;
            }

            // Resize
            if (isCar && path.EndsWith("_large"))
            {
                icon.transform.localScale = new Vector3(256f, 128f, 1f);
                carIcon.transform.localScale = icon.transform.localScale;
            }
            else
            {
                icon.MakePixelPerfect();
                carIcon.MakePixelPerfect();
            }

            // Play Tick sound
            if (playTickSounds)
            {
                audioEmitter.Play(tickAudioEvent);
            }

            // Play the appropriate animation
            if (iconAnim == null) yield break;
            
            // Worked example: a fadeTime of 0.5 gives a normalized speed of 2, so the clip
            // completes in 0.5 seconds.
            float fadeSpeed = (1.0f / displayIcons[iconIdx].fadeTime);
            
            if (type == Type.Spinner || type == Type.Attractor)
            { 
                iconAnim.Play("IconAnimIn");
                iconAnim["IconAnimIn"].normalizedSpeed = fadeSpeed;
            }
            else if (type == Type.Scroller)
            {
                iconAnim.Play("IconAnimIn2");
                iconAnim["IconAnimIn2"].normalizedSpeed = fadeSpeed;
            }
            
            // Wait for the animation to complete
            while (iconAnim.isPlaying && !forceExit && !resetAnimations)
            {
                if (carNameLabel != null)
                {
                    carNameLabel.alpha = icon.alpha;
                }
                if (otherLabel != null)
                {
                    otherLabel.alpha = icon.alpha;
                }
                yield return null;
            }

            // Forces full opacity in case the fade loop ended before the clip did.
            if (icon.alpha != 1f)
            {
                icon.alpha = 1f;
                carIcon.alpha = 1f;
            }
            
            // Wait for t - animation length
            float t = 0f;
            float maxT = 0f;
            
            if (displayIcons != null && displayIcons.Count > iconIdx)
            {
                maxT = displayIcons[iconIdx].displayTime;
            }
            
            // A displayTime of 0 or less skips the hold, and only unpaused frames count toward it.
            while (maxT > 0 && t < maxT && !forceExit && !resetAnimations)
            {
                if (!paused) t += UnityEngine.Time.deltaTime;
                
                yield return null;
            }
            
            // Play itemOut animation (if this is the last icon to play, only if we want it to)
            if (iconIdx < displayIcons.Count - 1 || fadeOutLast)
            {
                if (iconAnim == null) yield break;
            
                if (type == Type.Spinner || type == Type.Attractor)
                {
                    iconAnim.Play("IconAnimOut");
                    iconAnim["IconAnimOut"].normalizedSpeed = fadeSpeed;
                }
                else if (type == Type.Scroller)
                {
                    iconAnim.Play("IconAnimOut2");
                    iconAnim["IconAnimOut2"].normalizedSpeed = fadeSpeed;                    
                }
                
                // Wait for the animation to complete
                while (iconAnim.isPlaying && !forceExit && !resetAnimations)
                {
                    if (carNameLabel != null)
                    {
                        carNameLabel.alpha = icon.alpha;
                    }
                    if (otherLabel != null)
                    {
                        otherLabel.alpha = icon.alpha;
                    }
                    yield return null;
                }
            }
            
            ++iconIdx;
        }
        
        // If we aren't trying to leave and haven't been told to reset our animations, we've got some recalling to do (if defined)
        if (!forceExit && !resetAnimations && animationCompleteCb != null)
        {
            animationCompleteCb();
        }
    }

    private void OnEliteIconLoaded(Texture2D texture)
    {
        // Both badge callbacks share the CarKeys widget. The elite badge is sized 65×65, and car
        // keys are sized 40×80 in the next method.
        UITexture uiTexture = Util.GetObjectExactMatch(gameObject, "CarKeys").GetComponent<UITexture>();
        if (texture != null)
        {
            uiTexture.mainTexture = texture;
            textures["ui_misc/Elite_badge"] = texture;
            uiTexture.gameObject.transform.localScale = new Vector3(65f, 65f, 1f);
        }
    }

    private void OnCarKeysLoaded(Texture2D texture)
    {
        UITexture uiTexture = Util.GetObjectExactMatch(gameObject, "CarKeys").GetComponent<UITexture>();
        if ( texture != null )
        {
            uiTexture.mainTexture = texture;
            textures["ui_gacha/car_keys"] = texture;
            uiTexture.gameObject.transform.localScale = new Vector3(40f, 80f, 1f);
        }
    }

    /// <summary>
    /// Releases each loaded pooled path once and drops the dictionary, so calling it twice does nothing
    /// the second time. Paths still loading are released when their load returns.
    /// </summary>
    private void ReleaseTextures()
    {
        if (textures == null) return;

        foreach (KeyValuePair<string, Texture2D> t in textures)
        {
            if (t.Value != null)
            {
                TexturePoolManager.Instance.ReleaseTexture(t.Key);
            }
        }
        
        textures = null;
    }
    
    
}
