// Stand-in for the EB.Sparx client/game server: Game Center / Play Games and Facebook, signing in a local player.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public partial class GameCenterManager : SubSystem
    {
        private GameCenterConfig Config { get { return Hub.Config.GameCenterConfig; } }

        public override void Connect()
        {
            if (Config.PlayGamesSilentAuthenticate != null)
            {
                Config.PlayGamesSilentAuthenticate(ok => EB.Debug.Log("Sparx: local game services player signed in: " + ok));
            }
            State = SubSystemState.Connected;
        }

        // The local player has no friends here, so there are no challenges to receive or send.
        public void GetActiveChallenges(EB.Action<object> callback)
        {
            EB.Coroutines.NextFrame(() => callback(new Hashtable { { "challenges", new ArrayList() } }));
        }

        public void StartScoreChallengeFlow(int leaderboard, int score, string message, EB.Action<object> callback)
        {
            EB.Coroutines.NextFrame(() => callback(null));
        }

        public void StartAchievementChallengeFlow(string achievement, string message, EB.Action<object> callback)
        {
            EB.Coroutines.NextFrame(() => callback(null));
        }

        public void DeclineChallenge(string challenger, string id)
        {
        }

        public void IssueChallengeAchievement(string achievement, string players, string message)
        {
        }

        public void IssueChallengeScore(string category, string players, string message)
        {
        }

        public void GetLeaderboardTitle(int leaderboard, EB.Action<string, string> callback)
        {
            string id = Config.LeaderboardPrefix + leaderboard;
            EB.Coroutines.NextFrame(() => callback(id, id));
        }

        public void ShowAchievementsUI()
        {
            EB.Debug.Log("Sparx: achievements of the local player");
            UnityEngine.Social.LoadAchievements(achievements => Array.ForEach(achievements, a =>
                EB.Debug.Log("Sparx: " + a.id + (a.completed ? " achieved" : " " + a.percentCompleted + "%"))));
        }

        public void DisplayGcChallengeUI()
        {
            EB.Debug.Log("Sparx: no challenges for the local player");
        }

        public void ShowLeaderboardUI()
        {
            EB.Debug.Log("Sparx: leaderboards of the local player");
        }
    }

    public partial class FacebookManager : SubSystem
    {
        public partial class FacebookUser
        {
            public string Id, FirstName;
        }

        // Nothing is posted or sent: the calls answer as a Facebook without network would.
        public partial class FacebookSDK
        {
            internal FacebookManager Manager;

            public void CheckPermissions(string[] permissions, EB.Action<bool> callback)
            {
                EB.Coroutines.NextFrame(() => callback(Manager.IsLoggedIn));
            }

            public void Invite(string message)
            {
                EB.Debug.Log("Sparx: Facebook invite not sent: " + message);
            }

            public void StreamPost(string title, string subtitle, string description, string image, string link)
            {
                EB.Debug.Log("Sparx: Facebook post not sent: " + title);
            }

            public void API<TMethod, TResult>(string path, TMethod method, WWWForm form, EB.Action<TResult> callback)
            {
                EB.Coroutines.NextFrame(() => callback(default(TResult)));
            }
        }

        public bool IsLoggedIn { get; private set; }
        public FacebookUser LocalUser { get; private set; }
        public FacebookSDK SDK { get; private set; }

        public FacebookManager()
        {
            SDK = new FacebookSDK { Manager = this };
        }

        // An account linked to Facebook signs the local Facebook player in again.
        public override void Connect()
        {
            User user = Hub.LoginManager.LocalUser;
            if (user != null && user.FacebookId.Length > 0)
            {
                SignIn();
            }
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            IsLoggedIn = false;
        }

        internal FacebookUser SignIn()
        {
            string id = PlayerPrefs.GetString("sparx-fb", string.Empty);
            if (id.Length == 0)
            {
                id = "fb-" + Device.NewUniqueIdentifier();
                PlayerPrefs.SetString("sparx-fb", id);
            }
            User user = Hub.LoginManager.LocalUser;
            LocalUser = new FacebookUser { Id = id, FirstName = user != null && user.HasName ? user.Name : "Player" };
            IsLoggedIn = true;
            return LocalUser;
        }
    }
}
