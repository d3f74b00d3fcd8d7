// Stand-in for the EB.Sparx client/game server: login, the user and the terms of service.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    [Flags]
    public enum LoginScreenFlags
    {
        None = 0,
        TOS = 1,
        CreateUsername = 2,
        EmailMerge = 4,
        ChangeName = 8,
        InvalidCredentials = 16,
        SelectCreateOrExisting = 32,
        AllowBackOut = 64,
        AllowGuestLogin = 128,
    }

    public enum LoginState { None, OUT, LoggingIn, LoggedIn, Finished }

    public interface LoginListener
    {
        void ShowLoginScreen(LoginScreenFlags flags, Hashtable data, string error);
        void CloseLoginScreen();
        void EnableInput(bool enabled);
        void OnLoggedIn();
        void OnLoginFailed(string error, bool silent, bool fatal);
        void OnDisconnected(string error);
        void OnNewVersionRequired(string storeUrl);
    }

    public partial class User
    {
        public Id Id { get; private set; }
        public string Name { get; private set; }
        public string Email { get; private set; }
        public string FacebookId { get; private set; }
        public int CohortDate { get; private set; }
        public int Revenue { get; private set; }
        public bool IsGuest { get; private set; }
        public bool HasName { get { return !string.IsNullOrEmpty(Name); } }
        public bool HasEmail { get { return !string.IsNullOrEmpty(Email); } }

        public User(Hashtable data)
        {
            long id;
            long.TryParse(EB.Dot.String("id", data, "0"), out id);
            Id = new Id(id);
            Name = EB.Dot.String("name", data, string.Empty);
            Email = EB.Dot.String("email", data, string.Empty);
            FacebookId = EB.Dot.String("fb", data, string.Empty);
            CohortDate = EB.Dot.Integer("cohort", data, 0);
            Revenue = EB.Dot.Integer("revenue", data, 0);
            IsGuest = EB.Dot.Bool("guest", data, true);
        }
    }

    // The device remembers the account it signed in with (PlayerPrefs "sparx-user") and its guest account.
    public partial class LoginManager : SubSystem
    {
        public LoginState LoginState { get; private set; }
        public User LocalUser { get; private set; }
        public Id LocalUserId { get { return LocalUser != null ? LocalUser.Id : null; } }
        public Hashtable LoginData { get; private set; }
        public bool IsGuestAccount { get { return LocalUser == null || LocalUser.IsGuest; } }

        private LoginListener Listener { get { return Hub.Config.LoginConfig.Listener; } }

        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        // A returning player is signed in from the saved account; a new one first sees the terms, then chooses.
        public void Login(bool silent)
        {
            LoginState = LoginState.LoggingIn;
            Hub.State = HubState.Connecting;
            string saved = PlayerPrefs.GetString("sparx-user", string.Empty);
            if (saved.Length > 0)
            {
                SignIn("/login/device", new Hashtable { { "id", saved } }, e =>
                {
                    PlayerPrefs.SetString("sparx-user", string.Empty);
                    Login(silent);
                });
            }
            else if (PlayerPrefs.GetInt("sparx-tos", 0) == 0)
            {
                Hub.TosManager.GetToS((error, data) => Listener.ShowLoginScreen(LoginScreenFlags.TOS, data as Hashtable, error));
            }
            else
            {
                Listener.ShowLoginScreen(LoginScreenFlags.SelectCreateOrExisting, new Hashtable(), null);
            }
        }

        public void LoginGuest()
        {
            SignIn("/login/guest", new Hashtable { { "id", PlayerPrefs.GetString("sparx-guest", string.Empty) } }, Failed);
        }

        public void LoginEmail(string email, string password)
        {
            SignIn("/login/email", new Hashtable { { "email", email }, { "password", password } }, Invalid);
        }

        public void MergeAccount(string email, string password, Hashtable data)
        {
            LoginEmail(email, password);
        }

        public void LoginFacebook()
        {
            SignIn("/login/facebook", new Hashtable { { "fb", Hub.FacebookManager.SignIn().Id } }, Failed);
        }

        public void CreateAccount(string email, string password, string passwordRepeat, Hashtable data)
        {
            SignIn("/login/create", new Hashtable { { "email", email }, { "password", password }, { "repeat", passwordRepeat } }, error =>
            {
                if (error == "ID_SPARX_ERROR_EMAIL_EXISTS")
                {
                    Listener.ShowLoginScreen(LoginScreenFlags.EmailMerge, new Hashtable { { "email", email } }, null);
                }
                else
                {
                    Failed(error);
                }
            });
        }

        // No mail leaves this program: the request is only logged.
        public void ForgotPassword(string email)
        {
            EB.Debug.Log("Sparx: password reset requested for " + email);
        }

        public void Logout()
        {
            PlayerPrefs.SetString("sparx-user", string.Empty);
            Disconnect(true, null);
        }

        // Signed out by the player (a logout) or by the server, with its error.
        internal void Disconnect(bool isLogout, string error)
        {
            Hub.DisconnectAll(isLogout);
            Hub.ApiEndPoint.Session = null;
            LoginState = LoginState.OUT;
            Listener.OnDisconnected(error);
        }

        public void Upgrade()
        {
            Listener.ShowLoginScreen(LoginScreenFlags.None, null, null);
        }

        public void UpgradeWithBackout()
        {
            Listener.ShowLoginScreen(LoginScreenFlags.AllowBackOut, null, null);
        }

        public void UpgradeWithGuestBtn()
        {
            Listener.ShowLoginScreen(LoginScreenFlags.AllowGuestLogin, null, null);
        }

        public void ChangeName()
        {
            Listener.ShowLoginScreen(LoginScreenFlags.ChangeName, null, null);
        }

        public void SelectName(string name, EB.Action<string> callback)
        {
            Call("/user/name", new Hashtable { { "name", name } }, response =>
            {
                if (response.sucessful)
                {
                    LocalUser = new User(response.hashtable);
                }
                callback(response.error);
            });
        }

        private void Failed(string error)
        {
            if (LoginState != LoginState.Finished)
            {
                LoginState = LoginState.OUT;
            }
            Listener.OnLoginFailed(error, false, false);
        }

        private void Invalid(string error)
        {
            Listener.ShowLoginScreen(LoginScreenFlags.InvalidCredentials, null, error);
        }

        // The server refuses a client older than the version its content asks for, naming where to get the new one.
        private void SignIn(string path, Hashtable data, EB.Action<string> failed)
        {
            Listener.EnableInput(false);
            data["version"] = EB.Version.GetVersion();
            Call(path, data, response =>
            {
                Listener.EnableInput(true);
                if (response.sucessful)
                {
                    EB.Coroutines.Run(SignedIn(response.hashtable));
                }
                else if (response.error == Server.NewVersion)
                {
                    LoginState = LoginState.OUT;
                    Listener.OnNewVersionRequired(EB.Dot.String("url", response.hashtable, string.Empty));
                }
                else
                {
                    failed(response.error);
                }
            });
        }

        // Switching accounts disconnects the previous one. Signed in, the account is LoggedIn while every subsystem
        // connects; then the login has Finished and the listener hears of it.
        private IEnumerator SignedIn(Hashtable data)
        {
            if (Hub.State != HubState.Connecting)
            {
                Hub.DisconnectAll(false);
            }
            LoginData = data;
            LocalUser = new User(EB.Dot.Object("user", data, null));
            Hub.UserManager.Known[LocalUser.Id.Value] = LocalUser;
            Hub.ApiEndPoint.Session = LocalUser.Id.Value.ToString();
            PlayerPrefs.SetString("sparx-user", Hub.ApiEndPoint.Session);
            if (LocalUser.IsGuest)
            {
                PlayerPrefs.SetString("sparx-guest", Hub.ApiEndPoint.Session);
            }
            LoginState = LoginState.LoggedIn;
            IEnumerator connecting = Hub.ConnectAll();
            while (connecting.MoveNext())
            {
                yield return connecting.Current;
            }
            LoginState = LoginState.Finished;
            Listener.CloseLoginScreen();
            Listener.OnLoggedIn();
            if (Hub.Config.LoginConfig.RequireName && !LocalUser.HasName)
            {
                ChangeName();
            }
        }
    }

    public partial class UserManager : SubSystem
    {
        internal readonly Dictionary<long, User> Known = new Dictionary<long, User>();

        // A user the server has told of, else the one described by the given data (a racer's car names its owner as
        // "uid" and "user").
        public User GetUser(Hashtable data)
        {
            User user;
            long id;
            long.TryParse(EB.Dot.String("uid", data, "0"), out id);
            if (Known.TryGetValue(id, out user) || data == null)
            {
                return user;
            }
            return new User(data.ContainsKey("user") ? new Hashtable { { "id", id.ToString() }, { "name", data["user"] } } : data);
        }
    }

    public partial class TosManager : SubSystem
    {
        public void GetToS(EB.Action<string, object> callback)
        {
            Call("/tos", null, response => callback(response.error, response.result));
        }

        // Accepting the terms lets a pending login go on.
        public void Accept()
        {
            PlayerPrefs.SetInt("sparx-tos", 1);
            if (Hub.LoginManager.LoginState == LoginState.LoggingIn)
            {
                Hub.LoginManager.Login(false);
            }
        }
    }
}
