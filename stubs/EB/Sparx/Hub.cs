// Stand-in for the EB.Sparx client/game server: the Hub, its configuration and subsystems.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public enum HubState { Idle, Connecting, Connected, READY, IN_GAME }

    public enum SubSystemState { Idle, Initialising, Connecting, Connected, Tasking, Completed }

    public partial class Hub
    {
        public static Hub Instance { get; private set; }
        public Config Config { get; private set; }
        public HubState State { get; set; }
        public EndPoint ApiEndPoint { get; private set; }
        public LoginManager LoginManager { get; private set; }
        public UserManager UserManager { get; private set; }
        public TosManager TosManager { get; private set; }
        public WalletManager WalletManager { get; private set; }
        public InventoryManager InventoryManager { get; private set; }
        public GachaManager GachaManager { get; private set; }
        public RedeemerManager RedeemerManager { get; private set; }
        public MOTDManager MOTDManager { get; private set; }
        public ObjectivesManager ObjectivesManager { get; private set; }
        public PrizesManager PrizesManager { get; private set; }
        public EventsManager EventsManager { get; private set; }
        public LoginRewardsManager LoginRewardsManager { get; private set; }
        public LeaderboardManager LeaderboardManager { get; private set; }
        public GameCenterManager GameCenterManager { get; private set; }
        public FacebookManager FacebookManager { get; private set; }
        public TuningManager TuningManager { get; private set; }
        public SaveLoadManager SaveLoadManager { get; private set; }

        private readonly List<object> _components = new List<object>();

        public static Hub Create(Config config)
        {
            Instance = new Hub();
            Instance.Config = config;
            Instance.ApiEndPoint = new EndPoint(config.ApiEndpoint);
            Instance.Build();
            return Instance;
        }

        private void Build()
        {
            LoginManager = Add(new LoginManager());
            UserManager = Add(new UserManager());
            TosManager = Add(new TosManager());
            TuningManager = Add(new TuningManager());
            WalletManager = Add(new WalletManager());
            InventoryManager = Add(new InventoryManager());
            SaveLoadManager = Add(new SaveLoadManager());
            GachaManager = Add(new GachaManager());
            RedeemerManager = Add(new RedeemerManager());
            MOTDManager = Add(new MOTDManager());
            ObjectivesManager = Add(new ObjectivesManager());
            PrizesManager = Add(new PrizesManager());
            EventsManager = Add(new EventsManager());
            LoginRewardsManager = Add(new LoginRewardsManager());
            LeaderboardManager = Add(new LeaderboardManager());
            GameCenterManager = Add(new GameCenterManager());
            FacebookManager = Add(new FacebookManager());
            foreach (Type type in Config.GameComponents)
            {
                Make(type);
            }
            foreach (object component in _components.ToArray())
            {
                SubSystem subSystem = component as SubSystem;
                if (subSystem != null)
                {
                    subSystem.State = SubSystemState.Initialising;
                    subSystem.Initialize(Config);
                    subSystem.State = SubSystemState.Idle;
                }
            }
        }

        private T Add<T>(T manager)
        {
            _components.Add(manager);
            return manager;
        }

        // The game's own components may be plain classes, subsystems or behaviours.
        private object Make(Type type)
        {
            object component;
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(type.Name);
                UnityEngine.Object.DontDestroyOnLoad(go);
                component = go.AddComponent(type);
            }
            else
            {
                component = Activator.CreateInstance(type);
            }
            return Add(component);
        }

        public T GetManager<T>() where T : class
        {
            foreach (object component in _components)
            {
                if (component is T)
                {
                    return (T)component;
                }
            }
            T made = (T)Make(typeof(T));
            if (made is SubSystem)
            {
                (made as SubSystem).Initialize(Config);
            }
            return made;
        }

        // After the account is signed in: connects every subsystem, then waits for the stand-in's own.
        internal IEnumerator ConnectAll()
        {
            State = HubState.Connected;
            foreach (object component in _components.ToArray())
            {
                SubSystem subSystem = component as SubSystem;
                if (subSystem != null)
                {
                    subSystem.State = SubSystemState.Connecting;
                    subSystem.Connect();
                }
            }
            while (_components.Exists(c => c is SubSystem && c.GetType().Assembly == typeof(Hub).Assembly && ((SubSystem)c).State == SubSystemState.Connecting))
            {
                yield return null;
            }
            State = HubState.READY;
        }

        internal void DisconnectAll(bool isLogout)
        {
            foreach (object component in _components.ToArray())
            {
                SubSystem subSystem = component as SubSystem;
                if (subSystem != null)
                {
                    subSystem.Disconnect(isLogout);
                    subSystem.State = SubSystemState.Idle;
                }
            }
            State = HubState.Idle;
        }
    }

    public partial class SubSystem
    {
        protected Hub Hub { get { return Hub.Instance; } }
        public SubSystemState State { get; set; }

        public virtual void Initialize(Config config)
        {
        }

        public virtual void Connect()
        {
            State = SubSystemState.Connected;
        }

        public virtual void Disconnect(bool isLogout)
        {
        }

        public virtual void Async(string message, object payload)
        {
        }

        // Answers of the stand-in's server that this subsystem asks for.
        protected void Call(string path, Hashtable data, EB.Action<Response> done)
        {
            Request request = Hub.ApiEndPoint.Post(path);
            if (data != null)
            {
                foreach (DictionaryEntry entry in data)
                {
                    request.AddData((string)entry.Key, entry.Value);
                }
            }
            Hub.ApiEndPoint.Service(request, done);
        }

        protected static class SecurePrefs
        {
            public static int GetInt(string key, int value)
            {
                return PlayerPrefs.GetInt("sparx-secure-" + key, value);
            }

            public static void SetInt(string key, int value)
            {
                PlayerPrefs.SetInt("sparx-secure-" + key, value);
            }
        }
    }

    public partial class Config
    {
        public string ApiEndpoint { get; set; }
        public Key ApiKey { get; set; }
        public EB.Language Locale { get; set; }
        public bool LoadLocalizer { get; set; }
        public object AppPauseListener { get; set; }
        public List<Type> GameComponents { get; } = new List<Type>();
        public LoginConfig LoginConfig { get; } = new LoginConfig();
        public WalletConfig WalletConfig { get; } = new WalletConfig();
        public InventoryConfig InventoryConfig { get; } = new InventoryConfig();
        public GameCenterConfig GameCenterConfig { get; } = new GameCenterConfig();
        public FacebookConfig FacebookConfig { get; } = new FacebookConfig();
        public GachaConfig GachaConfig { get; } = new GachaConfig();
        public AppiraterConfig AppiraterConfig { get; } = new AppiraterConfig();
        public SaveLoadConfig SaveLoadConfig { get; } = new SaveLoadConfig();
        public GameManagerConfig GameManagerConfig { get; } = new GameManagerConfig();
    }

    public partial class LoginConfig
    {
        public LoginListener Listener;
        public bool RequireName;
    }

    public partial class WalletConfig
    {
        public WalletListener Listener;
        public string IAPPublicKey;
        public object ReceiptPersistance;
    }

    public partial class InventoryConfig
    {
        public InventoryListener Listener;
    }

    public partial class GameCenterConfig
    {
        public string LeaderboardPrefix;
        public string AchievementPrefix;
        public EB.Action<System.Action<bool>> PlayGamesSilentAuthenticate;
    }

    public partial class FacebookConfig
    {
        public string[] Scope;
    }

    public partial class GachaConfig
    {
        public string[] Groups;
    }

    public partial class SaveLoadConfig
    {
        public int SaveDelay;
    }

    public partial class GameManagerConfig
    {
        public bool Enabled;
    }

    public partial class AppiraterConfig
    {
        public string AppId, Title, Message, RateButton, CancelButton, RemindButton;
        public int UsesUntilPrompt, DaysUntilPrompt, SignificantEventsUntilPrompt, TimeBeforeReminding;
        public bool CanPromptOnUse, CanPromptOnLaunched, CanPromptOnEvent;
        public AppiraterListener Listener;
    }

    public interface AppiraterListener
    {
    }

    public partial class Key
    {
        public readonly string Value;

        public Key(string value)
        {
            Value = value;
        }
    }

    public partial class Id
    {
        public readonly long Value;

        public Id(long value)
        {
            Value = value;
        }
    }

    public static partial class Device
    {
        public static string MobilePlatform { get { return "desktop"; } }

        public static string NewUniqueIdentifier()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public static partial class Nonce
    {
        private static int _count;

        public static string Generate()
        {
            return EB.Time.Now.ToString("x") + "-" + (++_count).ToString("x");
        }
    }
}
