/*
 * Runs the gacha prize display through a child GachaIcon. Outside a purchase it loops attract
 * icons or holds a single lockbox icon. StartCenterSpinning starts the purchase chain.
 * AnimateGachaIconToCenter plays the selected box's move and shake clips, then calls
 * OnAnimateToCenterComplete. That starts PrepareToSpin, which reveals a question mark and keeps
 * adding random ticks until SetSpinResult supplies a result. SpinToResult then lands on the
 * winner. Later the coroutine opens the results popup, and closing it sets ReadyToSpin, which also
 * ends the AnimateBG fade loop. Awake must run first, since nearly every member reads the child
 * references it finds.
 */
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;
using UnityEngine;

public class GachaSpinner : MonoBehaviour
{
    /// <summary>
    /// AnimateBG keeps its fader up while the state is Spinning. PrepareToSpin sets Spinning again
    /// after the reveal. Only OnResultsPopupClosed moves the state to ReadyToSpin after a purchase.
    /// </summary>
    public enum State
    {
        AttractMode,
        DisplayingLockbox,
        ReadyToSpin,
        Spinning
    }

    private State _state = State.AttractMode;
    /// <summary>
    /// A 95/255 grey on each channel with alpha 1, applied by ShowIdleIcon so the locked
    /// placeholder looks dimmed. PrepareToSpin and UpdateAttractImages set the tint back to white.
    /// </summary>
    public Color idleTint = new Color (95.0f / 255.0f, 95.0f / 255.0f, 95.0f / 255.0f);

    public Color carNameColor;
    public Color otherNameColor;

    /// <summary>
    /// Used by AnimateFlare instead of white only when _isHeroReward is true.
    /// </summary>
    public Color _heroCarFlashColor;

    /// <summary>
    /// Stays null until SetSpinResult is called. PrepareToSpin keeps adding random ticks while it
    /// is null. SpinToResult reads it without a null check, so it must be set before that call.
    /// </summary>
    private FastGachaManager.GachaResult spinResult;
    private GachaIcon gachaIcon;
    /// <summary>
    /// Holds up to the three most recent picks of GetRandomGachaIcon, so a random tick never
    /// repeats any of the previous three.
    /// </summary>
    private List<string> lastRandomGachaIcons = new List<string> ();
    private string lockboxPath;
    /// <summary>
    /// Pool for random ticks. Awake fills it from the "base" group, and UpdateSpinnerImages clears
    /// and refills the same list with the selected box's prizes.
    /// </summary>
    private List<string> allIconPaths;
    /// <summary>
    /// Set by SetAttractImages or UpdateAttractImages. EnterAttractMode replays it on every
    /// completed run.
    /// </summary>
    private List<GachaIcon.Icon> attractIcons;

    public GachaIcon.Type type = GachaIcon.Type.Scroller;

    private UIPanel[] gachaIconPanels;

    private GachaTableItem selectedTable;

    /// <summary>
    /// Holds OnAnimateToCenterComplete rather than the caller's callback. AnimateGachaIconToCenter
    /// calls it once the box animations finish.
    /// </summary>
    private Action animationCompleteCb;
    private Action animationToCenterBeginsCb;
    /// <summary>
    /// The caller's callback, reached through OnCenterSpinComplete once the spin lands on the
    /// winner.
    /// </summary>
    private Action centerSpinCompleteCb;

    private UITexture _questionTexture;
    private string _questionTexturePath = string.Empty;
    /// <summary>
    /// PrepareToSpin moves the question mark back here on every spin before its LerpAnimation
    /// starts, so each reveal begins from the same place.
    /// </summary>
    private Vector3 _questionTextureOriginalPosition = new Vector3 (0.0f, -128.0f, 0.0f);

    private GameObject _boxHolder;

    private UITexture _boxTopTexture;
    private string _boxTopTexturePath = string.Empty;

    private UITexture _boxBottomTexture;
    private string _boxBottomTexturePath = string.Empty;

    /// <summary>
    /// Written by AnimateGachaIconToCenter from the result car's metadata and read by each
    /// AnimateFlare started afterwards.
    /// </summary>
    private bool _isHeroReward;

    /// <summary>
    /// First-seen scale of each flare texture, so hero flares always double that base and never a
    /// scale that was already doubled. Example: base 1 gives hero 2, a normal flare back to 1, then
    /// the next hero flare 2, not 4.
    /// </summary>
    private Dictionary<UITexture, Vector3> _flareTextureBaseScales = new Dictionary<UITexture, Vector3> ();

    /// <summary>
    /// Null until StartCenterSpinning stores a group. Every DisplayIcons call in this class passes
    /// it.
    /// </summary>
    private string _group = null;

    /// <summary>
    /// Chooses the box in UpdateSpinnerImages, the textures in SetBoxTextures and the move clip
    /// name in AnimateGachaIconToCenter.
    /// </summary>
    private int _selectedTableId;

    public State state
    {
        get { return _state; }
        private set { _state = value; }
    }

    public bool paused
    {
        get { return gachaIcon.paused; }
        set { gachaIcon.paused = value; }
    }

    /// <summary>
    /// Builds a weighted pool in which the generic icons repeat floor(cars / 4) + 1 times and each
    /// reward car appears once. Example: 9 reward cars give 3 rounds, so 12 generic paths (15 while
    /// race wars are on) plus 9 car paths. With no cars, one round of 4 or 5 paths remains.
    /// </summary>
    public static List<string> GenerateAllIconPaths (string group)
    {
        List<string> result = new List<string> ();

        bool isRaceWarsActive = RaceWarsManager.Instance.RaceWarsOn;
        List<string> rewardCars = FastGachaManager.Instance.GetRewardCars (group);

        int arrSize = (rewardCars.Count / 4) + 1;

        for (int i = 0; i < arrSize; i++)
        {
            result.Add ("ui_gacha/Gacha_Icons_Silver");
            result.Add ("ui_gacha/Gacha_Icons_Perf");
            result.Add ("ui_gacha/Gacha_Icons_Visual");
            result.Add ("ui_gacha/Gacha_Icons_Token");
            if (isRaceWarsActive)
            {
                result.Add ("ui_gacha/Gacha_Icons_Promote_license");
            }
        }

        for (int i = 0; i < rewardCars.Count; ++i)
        {
            result.Add ("ui_thumbnails/car_attribute_" + rewardCars[i]);
        }
        return result;
    }

    /// <summary>
    /// Draws num paths with replacement. A draw equal to the previous path, compared as strings, is
    /// redrawn, so no path appears twice in a row. When num exceeds one, the pool must hold at
    /// least two distinct paths.
    /// </summary>
    public static List<string> RandomizeIcons (List<string> allIconPaths, int num)
    {
        List<string> result = new List<string> ();
        string prevA = string.Empty;
        for (int i = 0; i < num; ++i)
        {
            int index = 0;
            do
            {
                index = UnityEngine.Random.Range (0, allIconPaths.Count);
            } while (prevA == allIconPaths [index]);
            result.Add (allIconPaths [index]);
            prevA = allIconPaths [index];
        }
        return result;
    }

    /// <summary>
    /// Strips the thumbnail prefix chosen by elite and an optional "_large" suffix, then looks up
    /// the car's friendly name. A path with the other prefix, or a car with no metadata, yields an
    /// empty string, which callers use to mark an icon as not a car.
    /// </summary>
    public static string GetCarName (string path, bool elite = false)
    {
        string prefix = !elite ? "ui_thumbnails/" : "ui_elite_thumbnails/";
        if (!path.StartsWith (prefix))
        {
            return string.Empty;
        }
        string carName = path.Substring (prefix.Length);
        string largeSuffix = "_large";
        if (carName.EndsWith (largeSuffix))
        {
            carName = carName.Substring (0, carName.Length - largeSuffix.Length);
        }
        CarDB.CarMetaData carMeta = CarDB.GetCarMetaData (carName);
        if (carMeta != null)
        {
            return carMeta.friendlyName;
        }
        return string.Empty;
    }

    /// <summary>
    /// The group and table id are stored before UpdateSpinnerImages because that call reads
    /// _selectedTableId. The blocking UI shown here is hidden in PrepareToSpin once ticking starts
    /// or the result is shown.
    /// </summary>
    public void StartCenterSpinning (string group, int tableId, Action animationCompleteCallback, Action animationToCenterBeginsCallback)
    {
        state = State.Spinning;
        ScreenManager.Instance.ShowBlockingOperationUI (string.Empty, string.Empty, false, false);

        _group = group;
        _selectedTableId = tableId;

        UpdateSpinnerImages (group);
        animationCompleteCb = OnAnimateToCenterComplete;
        animationToCenterBeginsCb = animationToCenterBeginsCallback;
        centerSpinCompleteCb = animationCompleteCallback;
        Coroutines.Run (AnimateGachaIconToCenter ());
        SetBoxTextures (_selectedTableId);
    }

    private void OnAnimateToCenterComplete ()
    {
        StartCoroutine (PrepareToSpin ());
    }

    /// <summary>
    /// Table ids 0 to 2 get their own box art and lid offset. Id 3 and any unknown id fall through
    /// to box 3 art at (0, 70). Loads finish through the pool callbacks, so the textures may appear
    /// a few frames after this returns.
    /// </summary>
    private void SetBoxTextures (int tableId)
    {
        string loc = "ui_gacha/";
        NGUITools.SetActive (_boxHolder, true);
        float x = 0.0f;
        float y = 0.0f;

        switch (tableId)
        {
            case 0:
                x = 22.0f;
                y = 26.0f;
                _boxTopTexturePath = loc + "Gacha_Box_0_Top";
                _boxBottomTexturePath = loc + "Gacha_Box_0_Bottom";
                break;
            case 1:
                x = 0.0f;
                y = 32.0f;
                _boxTopTexturePath = loc + "Gacha_Box_1_Top";
                _boxBottomTexturePath = loc + "Gacha_Box_1_Bottom";
                break;
            case 2:
                x = 20.0f;
                y = 15.0f;
                _boxTopTexturePath = loc + "Gacha_Box_2_Top";
                _boxBottomTexturePath = loc + "Gacha_Box_2_Bottom";
                break;
            case 3:
            default:
                x = 0.0f;
                y = 70.0f;
                _boxTopTexturePath = loc + "Gacha_Box_3_Top";
                _boxBottomTexturePath = loc + "Gacha_Box_3_Bottom";
                break;
        }

        _boxTopTexture.alpha = 1.0f;
        _boxBottomTexture.alpha = 1.0f;
        _boxTopTexture.transform.localPosition = new Vector3 (x, y, 0.0f);

        // _questionTexture is found only for the Spinner type, so other types skip this load.
        if (_questionTexture != null)
        {
            TexturePoolManager.Instance.LoadTexture (_questionTexturePath, this, OnQuestionTextureLoaded);
        }

        TexturePoolManager.Instance.LoadTexture (_boxTopTexturePath, this, OnBoxTopTextureLoaded);
        TexturePoolManager.Instance.LoadTexture (_boxBottomTexturePath, this, OnBottomTextureLoaded);
    }

    /// <summary>
    /// A null texture keeps whatever texture was shown before.
    /// </summary>
    private void OnBoxTopTextureLoaded (Texture2D texture)
    {
        if (texture != null)
        {
            _boxTopTexture.mainTexture = texture;
        }
    }

    private void OnBottomTextureLoaded (Texture2D texture)
    {
        if (texture != null)
        {
            _boxBottomTexture.mainTexture = texture;
        }
    }

    /// <summary>
    /// Runs after the box reaches the center. It hides the icon art, shows the question mark and
    /// pulls the spinner forward to z -20. After the question mark's move finishes, it plays a
    /// flare, hides the question mark and waits half a second before spinning.
    /// </summary>
    private IEnumerator PrepareToSpin ()
    {
        GameObject iconTextureHolder = Util.GetObjectExactMatch (gameObject, "TextureAnim");
        _boxHolder.transform.localPosition = Vector3.zero;
        NGUITools.SetActive (iconTextureHolder, false);
        NGUITools.SetActive (_questionTexture.gameObject, true);
        _questionTexture.transform.localPosition = _questionTextureOriginalPosition;

        if (transform.parent != null)
        {
            // OnResultsPopupClosed later pushes the same transform back to z 500.
            transform.parent.localPosition = new Vector3 (transform.parent.localPosition.x, transform.parent.localPosition.y, -20.0f);
        }
        else
        {
            transform.localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, -20.0f);
        }

        LerpAnimation questionAnim = Util.FindComponent<LerpAnimation> (_questionTexture.gameObject);
        LerpScaleAnimation questionScaleAnim = Util.FindComponent<LerpScaleAnimation> (_questionTexture.gameObject);
        questionAnim.BeginAnimation ();
        questionScaleAnim.BeginAnimation ();
        // Only the position animation is awaited. The scale animation runs alongside it and is not
        // waited on.
        while (questionAnim.IsAnimating ())
        {
            yield return null;
        }

        // This is the second flare of a purchase. AnimateGachaIconToCenter starts the first one
        // after the shake.
        Coroutines.Run (AnimateFlare ("Gacha_FlareAnimation_Big"));
        _boxHolder.transform.localPosition = new Vector3 (0.0f, 0.0f, 2.0f);
        _questionTexture.transform.localScale = new Vector3 (64.0f, 64.0f, 1.0f); // All box types share the same size.
        NGUITools.SetActive (_questionTexture.gameObject, false);

        yield return new WaitForSeconds (0.5f);

        gachaIcon.SetIconTint(Color.white);
        state = State.Spinning;

        float delay = 0.025f;
        float delayAnimRatio = 0.5f;

        // With spin animations skipped, this goes straight to the winner, so spinResult must
        // already be set here.
        if (Tuning.Instance.GachaSkipSpinAnimations)
        {
            ScreenManager.Instance.HideBlockingOperationUI ();
            SpinToResult (0, OnCenterSpinComplete);
        }
        else
        {
            // Each tick shows for 0.025 s with a 0.0125 s fade. Each completed run appends one
            // more random tick and passes the grown list back to DisplayIcons until spinResult is
            // set.
            List<GachaIcon.Icon> icons = new List<GachaIcon.Icon> ();
            icons.Add (GetRandomGachaIcon (delay, delay * delayAnimRatio));
            gachaIcon.DisplayIcons (_group, icons, type);
            gachaIcon.fadeOutLast = true;
            gachaIcon.playTickSounds = true;

            int spinCount = 0;
            gachaIcon.animationCompleteCb = SafeAction.Wrap (this, () => 
            {
                NGUITools.SetActive (iconTextureHolder, true);
                ++spinCount;
                ScreenManager.Instance.HideBlockingOperationUI ();
                if (spinResult == null)
                {
                    icons.Add (GetRandomGachaIcon (delay, delay * delayAnimRatio));
                    gachaIcon.DisplayIcons (_group, icons, type);
                }
                else
                {
                    SpinToResult (0, OnCenterSpinComplete);
                }
            });
        }
    }

    private void OnCenterSpinComplete ()
    {
        centerSpinCompleteCb ();
    }

    /// <summary>
    /// Drops the completion callback as well as forcing exit, so no chained tick, attract loop or
    /// result callback fires afterwards.
    /// </summary>
    public void Exit ()
    {
        gachaIcon.forceExit = true;
        gachaIcon.animationCompleteCb = null;
    }

    public void SkipAnimation ()
    {
    }

    /// <summary>
    /// One path gives SetAttractImages a float.MaxValue duration, so the locked image stays. If the
    /// state is already AttractMode, SetAttractImages has re-entered it, which is why this call is
    /// conditional.
    /// </summary>
    public void ShowIdleIcon ()
    {
        List<string> paths = new List<string> ();
        paths.Add ("ui_thumbnails/car_locked");
        SetAttractImages (paths);
        gachaIcon.SetIconTint (idleTint);

        if (state != State.AttractMode)
        {
            EnterAttractMode ();
        }
    }

    public void SetSpinResult (FastGachaManager.GachaResult spinResult)
    {
        this.spinResult = spinResult;
    }

    public FastGachaManager.GachaResult GetSpinResult ()
    {
        return this.spinResult;
    }

    public void DisplayLockboxIcon (string path)
    {
        // Repeat calls for the lockbox already shown return early, so the icon does not restart
        // its fade.
        if (state == State.DisplayingLockbox && lockboxPath == path)
        {
            // This is just noise
            return;
        }
        lockboxPath = path;
        List<GachaIcon.Icon> icons = new List<GachaIcon.Icon> ();
        // A single icon shown for 3 s with a 0.4 s fade and no name. With the callback cleared, it
        // stays once shown.
        icons.Add (new GachaIcon.Icon (path, 3.0f, 0.4f, string.Empty, false, false));
        gachaIcon.DisplayIcons (_group, icons, type);
        gachaIcon.fadeOutLast = false;
        gachaIcon.playTickSounds = false;
        gachaIcon.animationCompleteCb = null;
        state = State.DisplayingLockbox;
    }

    public void UpdateAttractImages (string group)
    {
        state = State.AttractMode;
        gachaIcon.SetIconTint (Color.white);

        List<string> prizeIds = FastGachaManager.Instance.GetSetPossiblePrizes (group);
        // Passing false leaves out cars already in the base attract images.
        attractIcons = GenerateIconsFromTable (prizeIds, false);
        EnterAttractMode ();
    }

    /// <summary>
    /// Replaces the tick pool with every prize icon of the selected box. Cars are kept because
    /// allowAttract is true. _selectedTableId must be set first.
    /// </summary>
    public void UpdateSpinnerImages (string group)
    {
        GachaBox box = FastGachaManager.Instance.GetBox (group, _selectedTableId);
        List<string> prizeIds = FastGachaManager.Instance.GetBoxPossiblePrizes (group, box.Name);
        List<GachaIcon.Icon> icons = GenerateIconsFromTable (prizeIds, true);
        allIconPaths.Clear ();
        foreach (GachaIcon.Icon icon in icons)
        {
            allIconPaths.Add (icon.iconPath);
        }
    }

    /// <summary>
    /// Maps prize codes to icons: "ct", "vu" and "sc" to generic art, "car_attribute_" and "elite_"
    /// codes to car thumbnails with friendly names, "all_" plus a number to a visual upgrade, and
    /// any code containing "ecl_" to the license icon. Unmatched codes add nothing.
    /// </summary>
    private List<GachaIcon.Icon> GenerateIconsFromTable (List<string> prizes, bool allowAttract)
    {
        float displayDuration = Tuning.Instance.GachaAttractImageDisplayTime;
        float fadeTime = Tuning.Instance.GachaIconFadeTime;

        List<GachaIcon.Icon> icons = new List<GachaIcon.Icon> ();

        foreach (string prize in prizes)
        {
            EB.Debug.LogWarning ("prize: " + prize);
            switch (prize)
            {
                // cartoken
                case "ct":
                    icons.Add (new GachaIcon.Icon ("ui_gacha/Gacha_Icons_Token", displayDuration, fadeTime, "ID_UI_GACHAINFO_CARTOKENS", false, false));
                    break;
                // visual upgrade
                case "vu":
                    icons.Add (new GachaIcon.Icon ("ui_gacha/Gacha_Icons_Visual",displayDuration, fadeTime, "ID_UI_GACHAINFO_VISUALUPGRADE", false, false));
                    break;
                // cash
                case "sc":
                    icons.Add (new GachaIcon.Icon ("ui_gacha/Gacha_Icons_Silver",displayDuration, fadeTime, "ID_UI_GACHAINFO_COINS", false, false));
                    break;
                default:
                    if (prize.StartsWith ("car_attribute_") || prize.StartsWith ("elite_"))
                    {
                        bool isElite = false;
                        string eliteCarId = string.Empty;
                        if (prize.StartsWith ("elite_"))
                        {
                            // Six is the length of "elite_". For example, "elite_xyz" becomes the
                            // path "ui_elite_thumbnails/xyz".
                            eliteCarId = prize.Substring (6);
                            isElite = true;
                        }
                        string path = isElite ? "ui_elite_thumbnails/" + eliteCarId : "ui_thumbnails/" + prize;
                        List<string> imagePaths = FastGachaManager.Instance.GetAttractImages ("base");
                        // In attract use, cars already present in the base attract images are
                        // skipped.
                        if (allowAttract || !imagePaths.Contains (path))
                        {
                            icons.Add (new GachaIcon.Icon (path, displayDuration, fadeTime, GetCarName (path, isElite), true, isElite));
                        }
                    }
                    else if (prize.StartsWith ("all_"))
                    {
                        string visualUpgradeMd5Hash = prize.Substring (4);
                        int visualUpgradeTableId = 0;
                        // The text after "all_" is parsed as an integer table id. On a parse
                        // failure TryParse leaves it 0, and id 0 is looked up.
                        int.TryParse (visualUpgradeMd5Hash, out visualUpgradeTableId);
                        CarDB.VisualUpgradeMetaData visualUpgradeMD = CarDB.GetVisualUpgradeMetaData (visualUpgradeTableId);
                        if (visualUpgradeMD != null)
                        {
                            EB.Debug.LogWarning ("Found metadata");
                            // The large icon name is used when set, otherwise the regular one.
                            string visualUpgradeName = string.IsNullOrEmpty (visualUpgradeMD.visualUpgradeUIIconNameLarge) ? visualUpgradeMD.visualUpgradeUIIconName : visualUpgradeMD.visualUpgradeUIIconNameLarge;
                            string visualUpgradePath = "ui_visualupgrade/" + visualUpgradeName;
                            string visualUpgradeDescriptionId = "ID_VISUAL_UPGRADE_" + visualUpgradeMD.VisualUpgradeCategory.ToString ();
                            EB.Debug.LogWarning ("visual upgrade - path: " + visualUpgradePath + ", desc = " + visualUpgradeDescriptionId);
                            icons.Add (new GachaIcon.Icon (visualUpgradePath, displayDuration, fadeTime, visualUpgradeDescriptionId, false, false));
                        }
                        else
                        {
                            EB.Debug.LogWarning ("no visual uprade matches this hash");
                        }
                    }
                    else if (prize.Contains ("ecl_"))
                    {
                        string eliteLicenseCarId = "Gacha_Icons_Promote_license";
                        string path = "ui_gacha/" + eliteLicenseCarId;
                        string eliteLicenseDescriptionId = "ID_UI_RACEWARS_PROMO_LICENSE";
                        icons.Add (new GachaIcon.Icon (path, displayDuration, fadeTime, eliteLicenseDescriptionId, false, false));
                    }
                    break;
            }
        }

        return icons;
    }

    public void SetAttractImages (List<string> attractImages)
    {
        List<GachaIcon.Icon> icons = new List<GachaIcon.Icon> ();
        // A single image never times out. Two or more cycle at the tuned display time.
        float displayDuration = float.MaxValue;
        float fadeTime = Tuning.Instance.GachaIconFadeTime;
        if (attractImages.Count > 1)
        {
            displayDuration = Tuning.Instance.GachaAttractImageDisplayTime;
        }
        foreach (string s in attractImages)
        {
            string carName = GetCarName (s);
            icons.Add (new GachaIcon.Icon (s, displayDuration, fadeTime, carName, !string.IsNullOrEmpty (carName), false));
        }
        attractIcons = icons;
        // Outside attract mode the list is only stored and is used by the next EnterAttractMode.
        if (state == State.AttractMode)
        {
            EnterAttractMode ();
        }
    }

    public void EnterAttractMode ()
    {
        state = State.AttractMode;
        gachaIcon.fadeOutLast = true;
        gachaIcon.playTickSounds = false;
        gachaIcon.DisplayIcons (_group, attractIcons, type);
        // Replays the same list each time a run completes, so attract icons loop until another
        // method replaces or clears the callback.
        gachaIcon.animationCompleteCb = SafeAction.Wrap (this, () => 
        {
            gachaIcon.DisplayIcons (_group, attractIcons, type);
        });
    }

    // Use this for initialization
    private void Awake ()
    {
        state = State.AttractMode;
        // Children are found by exact name. The tick pool starts from the "base" group so random
        // picks work before any UpdateSpinnerImages call.
        GameObject gachaIconObj = Util.GetObjectExactMatch (gameObject, "GachaIcon");
        gachaIcon = Util.FindComponent<GachaIcon> (gachaIconObj);
        gachaIcon.SetNameColors (carNameColor, otherNameColor);
        allIconPaths = GenerateAllIconPaths ("base");
        gachaIconPanels = Util.FindAllComponents<UIPanel> (gachaIcon.gameObject);

        // The question and box references stay null for other types. SetBoxTextures and
        // PrepareToSpin use them, so the purchase path needs the Spinner type.
        if (type == GachaIcon.Type.Spinner)
        {
            GameObject reelHolder = Util.GetObjectExactMatch (gameObject, "QuestionTexture");
            _questionTexture = Util.FindComponent<UITexture> (reelHolder);
            _questionTexturePath = "ui_misc/question_mark_glow";

            _boxHolder = Util.GetObjectExactMatch (gameObject, "BoxHolder");

            _boxTopTexture = Util.FindComponent<UITexture> (Util.GetObjectExactMatch (gameObject, "BoxTopTexture"));
            _boxBottomTexture = Util.FindComponent<UITexture> (Util.GetObjectExactMatch (gameObject, "BoxBottomTexture"));
        }
    }

    private GachaIcon.Icon GetRandomGachaIcon (float duration, float fadeTime)
    {
        string path = string.Empty;
        // Redraws until the path is not among the last three picks, so the pool must hold at least
        // four distinct paths.
        do
        {
            path = allIconPaths [UnityEngine.Random.Range (0, allIconPaths.Count)];
        } while (lastRandomGachaIcons.Contains (path));

        lastRandomGachaIcons.Add (path);
        // Keeps the newest three. For example, A, B, C plus D becomes B, C, D.
        while (lastRandomGachaIcons.Count > 3)
        {
            lastRandomGachaIcons.RemoveAt (0);
        }

        string description = string.Empty;
        string prefix = "ui_thumbnails/";
        // Only plain thumbnail paths get a car name here. Other paths get no description and are
        // not marked as cars.
        if (path.StartsWith (prefix))
        {
            string carName = path.Substring (prefix.Length);
            CarDB.CarMetaData carMD = CarDB.GetCarMetaData (carName);
            description = carMD != null ? carMD.friendlyName : string.Empty;
        }

        return new GachaIcon.Icon (path, duration, fadeTime, description, !string.IsNullOrEmpty (description), false);
    }

    /// <summary>
    /// Builds fast ticks at a constant time, then slowing ticks whose time is multiplied by the
    /// slowdown ratio after each tick, then the winner at the final time. Example: 0.05 s and ratio
    /// 1.2 with 3 slowing ticks give 0.05, 0.06, 0.072, and the winner shows for 0.0864 s. The
    /// spinCount argument skips that many fast ticks.
    /// </summary>
    private void SpinToResult (int spinCount, Action animationCompleteCb)
    {
        List<GachaIcon.Icon> icons = new List<GachaIcon.Icon> ();

        int numFastTicks = Tuning.Instance.GachaSpinAnimFastTickIcons;
        int slowingTicksCount = Tuning.Instance.GachaSpinAnimSlowingTickIcons;
        float fastTickTime = Tuning.Instance.GachaSpinFastTickTime;
        float tickFadeTimeRatio = Tuning.Instance.GachaSpinFadeTimeRatio;
        float spinAnimSlowdownRatio = Tuning.Instance.GachaSpinAnimSlowdownRatio;

        // Draws one path per tick plus one spare for when the last slowing tick skips the winner.
        // Each tick takes one from the front.
        List<string> randomIcons = RandomizeIcons (allIconPaths, numFastTicks + slowingTicksCount + 1);
        string winningPath = spinResult.GetGachaIconPath ();
        // Winner eliteness is decided by the path prefix, and only the winner's icon gets the
        // elite flag.
        bool isElite = winningPath.StartsWith ("ui_elite");
        bool tempIsElite = false;

        if (!Tuning.Instance.GachaSkipSpinAnimations)
        {
            // When spin animations are skipped, both loops are bypassed and the winner uses the
            // untouched fast tick time.
            for (int i = spinCount; i < numFastTicks; ++i)
            {
                string path = randomIcons[0];
                tempIsElite = path.StartsWith ("ui_elite");
                randomIcons.RemoveAt(0);
                string description = GetCarName (path, tempIsElite);
                icons.Add (new GachaIcon.Icon (path, fastTickTime, fastTickTime * tickFadeTimeRatio, description, !string.IsNullOrEmpty (description), false));
            }

            for (int i = 0; i < slowingTicksCount; ++i)
            {
                string path;
                // RandomizeIcons never yields the same path twice in a row, so after a skipped
                // winner the spare path differs from it. The loop therefore runs at most twice.
                do
                {
                    path = randomIcons[0];
                    tempIsElite = path.StartsWith ("ui_elite");
                    randomIcons.RemoveAt(0);
                }
                while (i == slowingTicksCount - 1 && path == winningPath);

                string description = GetCarName (path, tempIsElite);
                icons.Add (new GachaIcon.Icon (path, fastTickTime, fastTickTime * tickFadeTimeRatio, description, !string.IsNullOrEmpty (description), false));
                fastTickTime *= spinAnimSlowdownRatio;
            }
        }
        string winningDescription = GetCarName (winningPath, isElite);
        icons.Add (new GachaIcon.Icon (winningPath, fastTickTime, fastTickTime * tickFadeTimeRatio, winningDescription, !string.IsNullOrEmpty (winningDescription), isElite));
        gachaIcon.DisplayIcons (_group, icons, type);
        gachaIcon.fadeOutLast = false;
        gachaIcon.playTickSounds = true;
        // The winner's run completing triggers the callback, which for purchases is
        // OnCenterSpinComplete.
        gachaIcon.animationCompleteCb = SafeAction.Wrap (this, animationCompleteCb);
    }

    private void SetupBoxAnimations ()
    {

    }

    /// <summary>
    /// Finds the selected table through GachaUI two levels up. The move clip name embeds the table
    /// id; for example, id 2 gives "GachaBox02AnimCenter". Shake size comes from the result if one
    /// is already set: a hero car gives Big, a known non-hero car Medium, and no result, no car or
    /// unknown metadata Small.
    /// </summary>
    private IEnumerator AnimateGachaIconToCenter ()
    {
        //Get reference to the GameObjects
        GameObject selectedTableHolder = Util.GetObjectExactMatch (transform.parent.parent.gameObject, "GachaUI").GetComponent<GachaUI> ().selectedTable;

        GameObject textureBoxHolder = Util.GetObjectExactMatch (selectedTableHolder, "TextureHolder");
        GameObject textureBox = Util.GetObjectExactMatch(selectedTableHolder, "Texture");
        Vector3 originalPosition = textureBoxHolder.transform.position;
        Vector3 originalScale = textureBoxHolder.transform.localScale;

        //Get reference to animations
        Animation anim = Util.FindComponent<Animation> (textureBoxHolder);
        string moveToCenterAnim = "GachaBox0" + _selectedTableId.ToString () + "AnimCenter";
        Animation shakeAnim = Util.FindComponent<Animation> (textureBox);

        string shakeClipName = "GachaBoxShakeAnim_";
        if (spinResult != null && spinResult.carName != null && !string.IsNullOrEmpty (spinResult.carName))
        {
            CarDB.CarMetaData carMD = CarDB.GetCarMetaData (spinResult.carName);

            if (carMD != null)
            {
                if (carMD.isHero)
                {                    
                    _isHeroReward = true;
                    shakeClipName += "Big";
                }
                else
                {
                    _isHeroReward = false;
                    shakeClipName += "Medium";
                }
            }
            else
            {
                _isHeroReward = false;
                shakeClipName += "Small";
            }
        }
        else
        {
            _isHeroReward = false;
            shakeClipName += "Small";
        }

        FastGachaManager.GachaResult lastResult = null;

        if (animationToCenterBeginsCb != null)
        {
            animationToCenterBeginsCb ();
        }

        Coroutines.Run (AnimateBG ());

        if (anim == null)
        {
            EB.Debug.LogError ("GachaSpinner > AnimateGachaIconToCenter > Missing animation component!");
        }
        else
        {
            //Play animations and wait for them to end
            anim.Play (moveToCenterAnim);
            // Waits the clip's own length, then starts the shake. The flare follows 1.4 s later,
            // and the loop then waits until the move animation stops.
            yield return new WaitForSeconds (anim.GetClip (moveToCenterAnim).length);
            shakeAnim.Play (shakeClipName);

            yield return new WaitForSeconds (1.4f);
            StartCoroutine (AnimateFlare ("Gacha_FlareAnimation_Big"));

            while (anim.isPlaying)
            {
                yield return null;
            }
        }

        // Revert the box holder's position and scale before the results screen
        anim.gameObject.transform.position = originalPosition;
        anim.gameObject.transform.localScale = originalScale;

        if (animationCompleteCb != null)
        {
            // For StartCenterSpinning this starts PrepareToSpin, while this coroutine keeps
            // running toward the popup.
            animationCompleteCb ();
        }

        if (spinResult != null)
        {
            // The result is read only after the box animations, so a result set during them is
            // still shown in the popup.
            lastResult = spinResult;
        }

        // 2.25 s when spin animations are skipped, 6 s otherwise, counted from the moment
        // PrepareToSpin starts.
        float resultsPopUpDelay = Tuning.Instance.GachaSkipSpinAnimations ? 2.25f : 6.0f;

        yield return new WaitForSeconds (resultsPopUpDelay);

        GameObject screen = ScreenManager.Instance.OpenPopup ("GachaResultsUI", true);
        NGUITools.SetActive (_boxHolder, false);

        Vector3 pos = gachaIcon.transform.localPosition;

        // Puts the icon 30 units of z from the popup.
        pos.z = screen.transform.localPosition.z + 30.0f;
        gachaIcon.transform.localPosition = pos;

        // Without a captured result, the popup gets neither a result nor the close callback that
        // resets the spinner.
        if (lastResult != null)
        {
            GachaResultsUI gResultsUI = Util.FindComponent<GachaResultsUI> (screen);
            gResultsUI.SetResult (lastResult);
            gResultsUI.closeCallback = SafeAction.Wrap (this, OnResultsPopupClosed);
        }
    }

    private void OnResultsPopupClosed ()
    {
        // Leaving Spinning ends the AnimateBG loop, which clears the fader.
        state = State.ReadyToSpin;

        if (transform.parent != null)
        {
            // Pushes the spinner back to z 500, reversing the -20 set in PrepareToSpin.
            transform.parent.localPosition = new Vector3 (transform.parent.localPosition.x, transform.parent.localPosition.y, 500.0f);
        }
        else
        {
            transform.localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, 500.0f);
        }

        gachaIcon.transform.localPosition = Vector3.zero;
        transform.parent.localScale = Vector3.one;

        // Hands back the three pool textures requested in SetBoxTextures.
        TexturePoolManager.Instance.ReleaseTexture (_boxTopTexturePath);
        TexturePoolManager.Instance.ReleaseTexture (_boxBottomTexturePath);
        TexturePoolManager.Instance.ReleaseTexture (_questionTexturePath);
    }

    private void OnQuestionTextureLoaded (Texture2D texture)
    {
        if (texture != null)
        {
            _questionTexture.mainTexture = texture;
        }
    }

    /// <summary>
    /// Fades the fader from 0 to 1 and holds it while the state is Spinning. Afterwards it sets the
    /// sprite alpha to 0 directly.
    /// </summary>
    private IEnumerator AnimateBG ()
    {
        GameObject fader = Util.GetObjectExactMatch (transform.parent.parent.gameObject, "Fader");
        LerpAlphaAnimation faderAnim = Util.FindComponent<LerpAlphaAnimation> (fader);
        faderAnim.startPoint = 0.0f;
        faderAnim.endPoint = 1.0f;

        faderAnim.BeginAnimation ();

        while (state == State.Spinning)
        {
            yield return null;
        }

        UISlicedSprite faderSprite = Util.FindComponent<UISlicedSprite> (fader);
        faderSprite.alpha = 0.0f;
    }

    /// <summary>
    /// Plays a flare. Hero rewards tint it with _heroCarFlashColor and show each texture at twice
    /// its first-seen scale. Afterwards, the flare root is set to a fixed 0.1 scale.
    /// </summary>
    private IEnumerator AnimateFlare (string animation)
    {
        GameObject flare = Util.GetObjectExactMatch (transform.parent.parent.gameObject, "Flare");
        Vector3 flareOriginalScale = new Vector3 (0.1f, 0.1f, 1.0f);

        UITexture[] flareTextures = flare.GetComponentsInChildren<UITexture> ();

        Color flareColor = _isHeroReward ? _heroCarFlashColor : Color.white;

        foreach (UITexture texture in flareTextures)
        {
            texture.color = flareColor;

            Vector3 baseScale;
            if (!_flareTextureBaseScales.TryGetValue (texture, out baseScale))
            {
                baseScale = texture.transform.localScale;
                _flareTextureBaseScales[texture] = baseScale;
            }
            texture.transform.localScale = _isHeroReward ? baseScale * 2.0f : baseScale;
        }

        Animation flareAnim = Util.FindComponent<Animation> (flare);

        flareAnim.Play (animation);

        while (flareAnim.isPlaying)
        {
            yield return null;
        }

        flare.transform.localScale = flareOriginalScale;
    }
}
