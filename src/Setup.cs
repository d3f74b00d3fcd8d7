using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

public class Setup : MonoBehaviour
{
    private const string ProdEndPoint = "https://api.racing.example"; // prod  
    
    public bool _isReady = false;
    public List<string> _nextScreenStack = null;
    public string _raceDB = null;
    public string[] _levels = new string[] {};
    public static EB.Language Locale = EB.Language.Unknown;
    public static bool ForceSelectLanguage = false;
    public string bootToThisScene = "garage_clean";
    public LoginListener loginListener;
    public FastGachaManager fastGachaManager;
    public bool introDone = false;

    private const string MASTER_SEQUENCE = "sequence_master";
    public static string ApiEndPoint = ProdEndPoint;
    public static bool NoStats = false;
    public static Setup Instance { get; set; }
    bool _firstLoadingScreenDisplayed = false;
    InventoryListener _inventoryListener;
    
    public InventoryListener InventoryListener
    {
        get
        {
            return _inventoryListener;
        }
    }
    public WalletListener WalletListener { get; private set; }
    IntroVideoUI.INTRO_VIDEO_STATUS _introVideoStatus = IntroVideoUI.INTRO_VIDEO_STATUS.NONE;
    public bool RestartRace
    {
        get
        {
            return _restartRace;
        }
    }
    public IntroVideoUI.INTRO_VIDEO_STATUS IntroVideoStatus
    {
        get
        {
            return this._introVideoStatus;
        }
        set
        {
            this._introVideoStatus = value;
        }
    }

    public bool FirstLoadingScreenDisplayed
    {
        get
        {
            return _firstLoadingScreenDisplayed;
        }
        set
        {
            _firstLoadingScreenDisplayed = value;
        }
    }

    public bool LoadMainSceneOnLogin { get; set; }
    public Resolution ScreenSize { get; set; }
    
    void Awake()
    {
        Instance = this;
        
        gameObject.AddComponent<EBGamepad>();
        
        EB.Debug.Log("**********************************");
        EB.Debug.Log("Model " + SystemInfo.deviceModel);
        EB.Debug.Log("CPU " + SystemInfo.processorType);
        EB.Debug.Log("GPU " + SystemInfo.graphicsDeviceName);
        EB.Debug.Log("**********************************");
        
        didShowCrash = false;
        
        string code = EB.Version.GetCountryCode().ToLower();
        EB.Options.defaultUnit = (code.Equals("us") || code.Equals("uk")) ? EB.UnitSystem.Imperial : EB.UnitSystem.Metric;
        
        
        _nextScreenStack = new List<string>();
        _nextScreenStack.Add("HomeUI");
        _nextScreenStack.Add("GarageUI");
        _loading = false;
        LoadMainSceneOnLogin = true;
    }
    
    void LoadTracking()
    {
    }

    public void OnLoggedIn()
    {
        Profile.Instance.Language = Setup.Locale;
        if (_inventoryListener != null)
        {
            _inventoryListener.CheckInventory();
        }
        if (fastGachaManager != null)
        {
            fastGachaManager.Initialize();
        }
        RaceWarsManager.Instance.Initialize();
        CarTokenManager.Instance.Initialize();
        
        ObjectivesManager.Instance.Initialize();
        
        MOTDManager.Initialize();        

        RaceReportingManager.Instance.AddReportingClient(FlashSaleManager.Instance);
        RaceReportingManager.Instance.AddReportingClient(TournamentManager.Instance);
        RaceReportingManager.Instance.AddReportingClient(Profile.Instance);
        
        // Redeemers must be added here to guarantee redeemers are loaded before any
        // redeemers can be used.
        EB.Sparx.Hub.Instance.RedeemerManager.AddRedeemerTranslator(new GachaRedeemerTranslator());
        EB.Sparx.Hub.Instance.RedeemerManager.AddRedeemerTranslator(new InventoryRedeemerTranslator());
        EB.Sparx.Hub.Instance.RedeemerManager.AddRedeemerTranslator(new CurrencyRedeemerTranslator());
        EB.Sparx.Hub.Instance.RedeemerManager.AddRedeemerTranslator(new CarRedeemerTranslator());

        if(LoadMainSceneOnLogin)
            LoadMainScene();

        RenderQualitySettings.Instance.ReloadEnvironmentSettings();
    }
    
    public void LoadTuningData()
    {
        Tuning tuning = Tuning.Instance;
        tuning.LoadTuningData();
        
        CarDB.LoadTuningData();
        RaceDB.LoadTuningData();
        Profile.Instance.UpdateTuningData();
        CarManager.Instance.UpdateTuningData();
        
        OtherLevelsPlugin.Instance.InitSettings("YOUR_OTHERLEVELS_APP_ID", Tuning.Instance.OtherLevelsChannel,
            Tuning.Instance.OtherLevelsAuth);
        if (Tuning.Instance.OtherLevelsEnabled)
        {
            OtherLevelsPlugin.enabledInTuning = true;
        }
    }

    public static void LoadCertificates()
    {
        UnityEngine.Object[] certAssets = EB.Assets.LoadAll("Crypto/Certs", typeof(TextAsset));
        foreach(UnityEngine.Object obj in certAssets)
        {
            TextAsset asset = obj as TextAsset;
            string[] lines = asset.text.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
            
            List<byte> list = new List<byte>();
            
            foreach (string line in lines)
            {
                if (!line.StartsWith("-----"))
                {                    
                    byte[] block = EB.Encoding.FromBase64String(line.Trim());        
                    
                    foreach (byte b in block)
                    {
                        list.Add(b);
                    }        
                }
            }
            
            EB.Net.TcpClientBouncy.AddCertificate(list.ToArray());
            
            EB.Assets.Unload(asset);
        }
    }

	void ShowGameCenterError(string error)
	{
		ScreenManager.Instance.ShowError(error, (callbackButton) => { Application.Quit(); });
    }

    void SetupSparx()
    {
        LoadCertificates();
        // Init Sparx pre-login
        Config config = new Config();
        config.ApiEndpoint = ApiEndPoint;
        config.ApiKey = new Key("YOUR_API_KEY");
        config.Locale = (Locale == EB.Language.Unknown) ? EB.Version.GetDefaultLanguageFromLanguageCode() : Locale;
        config.LoadLocalizer = false;
        
        loginListener = gameObject.AddComponent<LoginListener>();
        config.SaveLoadConfig.SaveDelay = 1;
        config.LoginConfig.Listener = loginListener;
        
        WalletListener = gameObject.AddComponent<WalletListener>();
        config.WalletConfig.Listener = WalletListener;

    #if UNITY_ANDROID
        config.LoginConfig.LoginManagerType = typeof(LoginManagerPrivetor);
    #endif
        config.LoginConfig.RequireName = false;

        config.GameManagerConfig.Enabled = false;
        
        _inventoryListener = gameObject.AddComponent<InventoryListener>();
        config.InventoryConfig.Listener = _inventoryListener;

        config.GameCenterConfig.LeaderboardPrefix = "FF_LEADERBOARD_";
        config.GameCenterConfig.AchievementPrefix = "ACH_";
        config.GameCenterConfig.PlayGamesSilentAuthenticate = (EB.Action<System.Action<bool>>) (PlayGamesSilentAuthenticate);

        config.FacebookConfig.Scope = new string[]{ "email" };
        
        config.GameComponents.Add(typeof(CarManager));
        config.GameComponents.Add(typeof(RaceReportingManager));
        config.GameComponents.Add(typeof(FlashSaleManager));
        
        config.WalletConfig.IAPPublicKey = "YOUR_IAP_PUBLIC_KEY";
        config.WalletConfig.ReceiptPersistance = Profile.Instance;
        
        config.AppiraterConfig.AppId = "YOUR_APP_STORE_APP_ID";
        config.AppiraterConfig.UsesUntilPrompt = 10;
        config.AppiraterConfig.DaysUntilPrompt = 3;
        config.AppiraterConfig.SignificantEventsUntilPrompt = -1;
        config.AppiraterConfig.TimeBeforeReminding = 3;
        config.AppiraterConfig.Listener = new AppiraterListener();
        config.AppiraterConfig.CanPromptOnUse = true;
        config.AppiraterConfig.CanPromptOnLaunched = false;
        config.AppiraterConfig.CanPromptOnEvent = false;
        config.AppiraterConfig.Title = "ID_UI_APPIRATER_TITLE";
        config.AppiraterConfig.Message = "ID_UI_APPIRATER_MESSAGE";
        config.AppiraterConfig.RateButton = "ID_UI_APPIRATER_RATE";
        config.AppiraterConfig.CancelButton = "ID_UI_APPIRATER_CANCEL";
        config.AppiraterConfig.RemindButton = "ID_UI_APPIRATER_REMIND"; 
        
        config.GameComponents.Add(typeof(TournamentManager));
        config.GameComponents.Add(typeof(MessengerManager));
        
        config.GachaConfig.Groups = FastGachaManager.Groups;

        config.AppPauseListener = ScreenManager.Instance;
        
        Hub.Create(config);
        fastGachaManager = gameObject.AddComponent<FastGachaManager>();
        
        if (NoStats)
        {
            EB.Debug.Log("excluding stats");
            Hub.Instance.ApiEndPoint.AddData("nostats", "1");
        }        
    }

    private IEnumerator Start()
    {
        GameObject.DontDestroyOnLoad(gameObject);
        
        gameObject.AddComponent<OtherLevelsPlugin>();
        gameObject.AddComponent<CurrencyManager>();
        gameObject.AddComponent<Profile>();
        gameObject.AddComponent<OpenXManager>();
        
        #region Dalvik Check
        EB.Language lang = EB.Version.GetDefaultLanguageFromLanguageCode();
#if UNITY_ANDROID
        // On android, stop here when the activity's IsDalvik check does not pass.
        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        if (unityPlayerClass != null)
        {
            AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            if (currentActivity != null)
            {
                bool isDalvik = currentActivity.Call<bool> ("IsDalvik");

                if (!isDalvik)
                {
                    EB.Localizer.Clear();
                    EB.Localizer.LoadAllFromResources (lang);
                    ShowGameCenterError ("ID_UI_ERROR_DALVIK");
                    yield break;
                }
            }
        }
#endif
        #endregion
        SetupSparx();
        lang = EB.Version.GetDefaultLanguageFromLanguageCode();

        #region Download Check
        GooglePlayGames.PlayGamesPlatform.Activate();

        bool required = false;
        
        required = (EB.Version.GetChangeList() > 0);

        // ensure that we don't use whatever language was cached prior - eg android app updated to ios content
        EB.Localizer.Clear();
        EB.Localizer.LoadAllFromResources(lang);

        yield return new WaitForFixedUpdate ();

        int prev = Screen.sleepTimeout;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        GameObject loading = ScreenManager.Instance.OpenPopup ("DownloadingUI", false);
        
        bool retry;
        while(true)
        { 
            ObbManager contentManager = new ObbManager(500000000m);
            contentManager.ProgessCallback = s => EB.UIUtils.SetLabelContents(loading, "Label", s);

            yield return contentManager.Check();
            
            if(contentManager.IsMounted || !required)
            {
                break;
            }
            
            string error = "ID_SPARX_CONTENT_FAILED";
            if(!String.IsNullOrEmpty(contentManager.Error))
            {
                error = contentManager.Error;
            }
            
            retry = false;
            
            ScreenManager.Instance.ShowConfirmation ("ID_UI_ERROR_TITLE", error, true, 
                callbackButton => { retry = true; });
            
            while(!retry)
            {
                yield return 1;
            }
        }
        
        EB.UIUtils.SetLabelContents(loading, "Label", "ID_UI_LOADING");
        
        #endregion
        
        EB.Debug.LogWarning("Load Times *** 1: " + Time.timeSinceLevelLoad);
        
        bool success = false;
        yield return EB.Assets.LoadPacks(true, s => success = s);
        
        if (!success)
        {
            EB.UIUtils.SetLabelContents(loading, "Label", "ID_SPARX_CONTENT_FAILED_EXTRACT");
            while(!success)
            {
                yield return 1;
            }
        }

        EB.Debug.LogWarning("Load Times *** 2: " + Time.timeSinceLevelLoad);
        
        LoadTracking();
        
        EB.Sequence.Utils.Initialize(new System.Reflection.Assembly[]{
            typeof(EB.Sequence.Component).Assembly,
            typeof(Sequence).Assembly,
        });
        
        EB.Debug.Log("Scenes {0}", _levels, null);
        
        _isReady = true;

        CarDB.Initialize();
        EngineUpgradeDB.Initialize();
        TrackDB.Initialize();
        RaceDB.Initialize(_raceDB);

        yield return EB.Assets.LoadAsync("Tuning", typeof(GameObject), asset => { 
            UnityEngine.Object inst = UnityEngine.Object.Instantiate(asset); 
            UnityEngine.Object.DontDestroyOnLoad(inst);
        });
        
        // create all of our manager classes
        gameObject.AddComponent<StatManager>();
        gameObject.AddComponent<UnlocksManager>();
        gameObject.AddComponent<CarStatsDisplayHelper>();
        gameObject.AddComponent<SequenceVariableManager>();
        gameObject.AddComponent<PhotoManager>();
        gameObject.AddComponent<TexturePoolManager>();
        gameObject.AddComponent<MoviePlayer>().enabled = false;
        gameObject.AddComponent<TutorialManager>();
        gameObject.AddComponent<RaceManager>();
        gameObject.AddComponent<DailyRaceManager>();
        gameObject.AddComponent<AchievementManager>();
        gameObject.AddComponent<LocalNotificationManager>();
        gameObject.AddComponent<UserGuideManager>();
        gameObject.AddComponent<OnlineRaceManager>();
        gameObject.AddComponent<GameCenterChallengeManager>();
        gameObject.AddComponent<TournamentCarUseTracker>();
        gameObject.AddComponent<PremiumAccountManager>();
        gameObject.AddComponent<RaceWarsManager>();
        gameObject.AddComponent<TournamentCarUseTracker>();
        gameObject.AddComponent<CarTokenManager>();
        gameObject.AddComponent<ObjectivesManager>();
        gameObject.AddComponent<UndergroundSeriesManager>();
        gameObject.AddComponent<LeaderboardManager>();
        gameObject.AddComponent<DailyRewardManager>();
        gameObject.AddComponent<SaleManager>();
        gameObject.AddComponent<PopupSequenceManager>();
        gameObject.AddComponent<CarSwapper>();

        // Create the web view callback gameobject
        new GameObject("WebViewCallbacks", new System.Type[] { typeof(WebViewCallbacks) });

        // Wait until rendering mgr has ran render quality setting tests or restored render settings from cache
        RenderQualitySettings rqs = RenderQualitySettings.Instance;
        
        while (!rqs.IsInitialized())
        {
            yield return null;
        }


        // ensure that crest/armor overlays get initialised - after version is set (to see if restricted sponsors will work)
        TextureCompositeManager.Create();
        
        // needs to be before any cars loaded
        SnowManager.Instance.Init();
        
        List<string> startingUnlocks = CarDB.GetStartingCars();
        TextAsset asset = EB.Assets.Load<TextAsset>("DefaultUnlocks");
        if(asset != null)
        {
            string unlocksText = asset.text;
            var jsonObj = EB.JSON.Parse(unlocksText);
            foreach(var unlock in EB.Dot.Array("default_unlocks", jsonObj, null)) 
            {
                startingUnlocks.Add(unlock.ToString());
            }
        }
        
        foreach(string carId in startingUnlocks)
        {
            UnlocksManager.Instance.UnlockDefault(carId);
        }

        if (Setup.ForceSelectLanguage)
        {
            lang = Locale != EB.Language.Unknown? Locale : EB.Version.GetDefaultLanguageFromLanguageCode();
            EB.Localizer.Clear();
        }
        Setup.Locale = lang;
        EB.Localizer.LoadAllFromResources (lang);
        
        NameDB.Initialize();
        LoadingTipDB.Initialize();
        
        ScreenManager.Instance.ClosePopup ("DownloadingUI");
        
        EB.Debug.LogWarning("Load Times *** 3: " + Time.timeSinceLevelLoad);
        
        Setup.Instance.Login(false);
        
        if (EBGamepad.TheGamepadType() == EBGamepad.GAMEPAD_TYPE.NONE)
            Screen.sleepTimeout = prev;
    }

    void OnFacebookAuthorize(string err)
    {
        if (!string.IsNullOrEmpty(err))
        {
            EB.Debug.LogWarning("OnFacebookAuthorize: " + err);
            return;
        }

        Hub.Instance.FacebookManager.State = EB.Sparx.SubSystemState.Connecting;
        Hub.Instance.FacebookManager.Connect();
    }

    bool _loading = false;

    public void LoadMainScene() {
        if(!_loading)
            StartCoroutine("LoadAsync");
    }

    IEnumerator LoadAsync()
    {
        _loading = true;
        Time.timeScale = 1f;
        DestroyAllSequences();
            
        if (introDone || TutorialManager.Instance.IsTutorialInGarage())
        {
            ScreenManager.Instance.DisplayLoadingScreen(true, "LoadingMainScene");
        }
            
        ScreenManager.Instance.CloseAllScreens();
        yield return new WaitForEndOfFrame();
            
        EB.Assets.FlushAllAndUnload();

        AudioControl.IsSlowDevice = RenderQualitySettings.IsSlowDevice();

        yield return new WaitForEndOfFrame();
            
        yield return EB.Assets.ForceLoadLevel(bootToThisScene);
            
        yield return new WaitForEndOfFrame();
            
        yield return InstantiateMasterSequence();
    }

    public void CarLoadComplete()
    {
        ScreenManager.Instance.DisplayLoadingScreen(false, "LoadingMainScene");
        _loading = false;
    }

    public void DestroyAllSequences()
    {
        GameObject sequences = GameObject.Find("Sequences");
        if (sequences != null)
        {
            GameObject.Destroy(sequences);
        }
    }

    Coroutine InstantiateMasterSequence()
    {
        GameObject masterContainer = new GameObject("Sequences");
        UnityEngine.Object.DontDestroyOnLoad(masterContainer);
        string masterSequencePath = "Prefab_Sequences/" + MASTER_SEQUENCE;

        GameObject sequence = (GameObject) GameObject.Instantiate(EB.Assets.Load(masterSequencePath));
        sequence.transform.parent = masterContainer.transform;

        return null;
    }

    public void ReturnToFrontendScreen()
    {
        ScreenManager screenManager = ScreenManager.Instance;
        screenManager.CloseAllScreens();
        foreach (string screen in _nextScreenStack)
        {
            EB.Debug.Log("Opening Screen " + screen);
            screenManager.OpenScreen(screen, false);
        }
    }

    public void Login(bool silent)
    {
        loginListener.Login(silent);
    }

    public void Logout()
    {
        loginListener.Logout();
    }
    
    private bool _restartRace = false;
    public void Restart()
    {
        _restartRace = true;
        LoadMainScene();
    }

    public void Restarted()
    {
        _restartRace = false;
    }

    public void CancelRestartAndLoadMainScene()
    {
        if (_restartRace) 
        {
            _restartRace = false;
            _loading = false;
            LoadMainScene();
        }
    }

    bool didShowCrash;
    
    void Update()
    {
        if (EB.BugReport.DidCrash && !didShowCrash)
        {
            didShowCrash = true;
            ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", callbackButton => { Application.Quit(); });
        }
        
        if(EB.Sparx.Device.MobilePlatform == "amazonapp" && !IsRecognizedAmazonDevice())
        {
            if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
                Screen.orientation = ScreenOrientation.LandscapeRight;
            else if(Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
    }
    
    bool IsRecognizedAmazonDevice()
    {
        switch(SystemInfo.deviceModel)
        {
        case "Amazon KFAPWA": // Kindle Fire HD tablet, Jul 2013 release, Wi-Fi + 4G
        case "Amazon KFAPWI": // Kindle Fire HD tablet, Jul 2013 release, Wi-Fi
        case "Amazon KFTHWA": // Kindle Fire HDX 7" tablet, 2nd Gen, Oct 2013 release, Wi-Fi + 4G
        case "Amazon KFTHWI": // Kindle Fire HDX 7" tablet, 2nd Gen, Oct 2013 release, Wi-Fi
        case "Amazon KFSOWI": // Kindle Fire HDX 8.9" tablet, 2nd Gen, Oct 2013 release, Wi-Fi
        case "Amazon KFJWA": // Kindle Fire HD 8.9" tablet, Jul 2012 release, Wi-Fi + 4G
        case "Amazon KFJWI": // Kindle Fire HD 8.9" tablet, Jul 2012 release, Wi-Fi
        case "Amazon KFTT": // Kindle Fire HD 7" tablet, Sep 2012 release (KFTT)
        case "Amazon KFOT": // Kindle Fire tablet, 1st Gen 2011 release
            return true;
        default:
            if(SystemInfo.deviceModel.Contains("Kindle Fire"))
                return true;
            return false;
        }
    }
    
    public void OnSupport()
    {
        EB.Sparx.Hub.Instance.GetManager<LoginManagerPrivetor>().GetSupportUrl((err, url) => {
            UICamera.ForceFullScreen (false);         
            
            string safeUrl = (url ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            Application.ExternalEval("window.open('" + safeUrl + "');");
        });
    }

    void PlayGamesSilentAuthenticate (Action<bool> cb)
    {
        var play = GooglePlayGames.PlayGamesPlatform.Instance;
        if (!play.IsAuthenticated ())
        {
            play.Authenticate (cb, true);
        }
    }
}
