// Stand-in for the EB.Sparx client/game server: Game Center / Play Games and Facebook, signing in a local player; the game
// service's friends, leaderboards and challenges are the server's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace EB.Sparx
{
    // The game service signs in the account's player, whose friends are the other accounts of the server.
    public partial class GameCenterManager : SubSystem
    {
        private GameCenterConfig Config { get { return Hub.Config.GameCenterConfig; } }
        private ArrayList _friends = new ArrayList();

        public override void Connect()
        {
            if (Config.PlayGamesSilentAuthenticate != null)
            {
                Config.PlayGamesSilentAuthenticate(ok => EB.Debug.Log("Sparx: local game services player signed in: " + ok));
            }
            Call("/gameservice/players", null, response =>
            {
                _friends = EB.Dot.Array("friends", response.hashtable, new ArrayList());
                List<IAchievementDescription> achievements = new List<IAchievementDescription>();
                foreach (Hashtable a in EB.Dot.Array("achievements", response.hashtable, new ArrayList()))
                {
                    achievements.Add(new AchievementDescription(Config.AchievementPrefix + EB.Dot.String("id", a, ""), EB.Dot.String("title", a, ""), EB.Dot.String("desc", a, "")));
                }
                UnityEngine.Social.SignIn(Profile(EB.Dot.Object("player", response.hashtable, null)),
                    Array.ConvertAll(_friends.ToArray(), f => Profile((Hashtable)f)), achievements.ToArray());
                State = SubSystemState.Connected;
            });
        }

        private static IUserProfile Profile(Hashtable player)
        {
            return new UserProfile(EB.Dot.String("id", player, ""), EB.Dot.String("name", player, ""));
        }

        public void GetActiveChallenges(EB.Action<object> callback)
        {
            Call("/gameservice/challenges", null, response => callback(response.hashtable));
        }

        // The friends who may be challenged: all of them; with none, there is no challenge to offer.
        private void Challengeable(string key, object id, EB.Action<object> callback)
        {
            ArrayList players = new ArrayList();
            foreach (Hashtable friend in _friends)
            {
                players.Add(EB.Dot.String("id", friend, ""));
            }
            EB.Coroutines.NextFrame(() => callback(players.Count > 0 ? new Hashtable { { key, id }, { "players", players } } : null));
        }

        public void StartScoreChallengeFlow(int leaderboard, int score, string message, EB.Action<object> callback)
        {
            Challengeable("lbCategory", Config.LeaderboardPrefix + leaderboard, callback);
        }

        public void StartAchievementChallengeFlow(string achievement, string message, EB.Action<object> callback)
        {
            Challengeable("achievementName", achievement, callback);
        }

        public void DeclineChallenge(string challenger, string id)
        {
            Call("/gameservice/decline", new Hashtable { { "issuer", challenger }, { "identifier", id } }, null);
        }

        public void IssueChallengeAchievement(string achievement, string players, string message)
        {
            Call("/gameservice/challenge", new Hashtable { { "type", "achievement" }, { "identifier", achievement }, { "players", players }, { "message", message } }, null);
        }

        public void IssueChallengeScore(string category, string players, string message)
        {
            Call("/gameservice/challenge", new Hashtable
            {
                { "type", "score" }, { "identifier", category }, { "leaderboard", category.Substring(Config.LeaderboardPrefix.Length) },
                { "players", players }, { "message", message },
            }, null);
        }

        public void GetLeaderboardTitle(int leaderboard, EB.Action<string, string> callback)
        {
            Call("/gameservice/leaderboard", new Hashtable { { "leaderboard", leaderboard } },
                response => callback(Config.LeaderboardPrefix + leaderboard, EB.Dot.String("title", response.hashtable, "")));
        }

        public void ShowAchievementsUI()
        {
            EB.Debug.Log("Sparx: achievements of the local player");
            UnityEngine.Social.LoadAchievements(achievements => Array.ForEach(achievements, a =>
                EB.Debug.Log("Sparx: " + a.id + (a.completed ? " achieved" : " " + a.percentCompleted + "%"))));
        }

        public void DisplayGcChallengeUI()
        {
            GetActiveChallenges(res => EB.Debug.Log("Sparx: challenges of the local player: " + EB.Dot.Array("challenges", res, new ArrayList()).Count));
        }

        // Each leaderboard with its players ranked by the scores the game reported.
        public void ShowLeaderboardUI()
        {
            Call("/leaderboards", null, response =>
            {
                foreach (DictionaryEntry board in EB.Dot.Object("boards", response.hashtable, new Hashtable()))
                {
                    EB.Debug.Log("Sparx: leaderboard " + board.Key);
                    foreach (Hashtable entry in (ArrayList)board.Value)
                    {
                        EB.Debug.Log("Sparx: " + EB.Dot.Integer("rank", entry, 0) + ". " + EB.Dot.String("name", entry, "") + " " + EB.Dot.Integer("score", entry, 0));
                    }
                }
            });
        }
    }

    public partial class FacebookManager : SubSystem
    {
        public partial class FacebookUser
        {
            public string Id, FirstName;
        }

        // Invites and stream posts are not sent; a signed-in player's Graph post is kept in the working folder.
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

            // The post is kept under Facebook/<path> (for /me/photos: N.png, the image, and N.txt, its message) and answered
            // with its id; one not signed in has no answer.
            public void API<TMethod, TResult>(string path, TMethod method, WWWForm form, EB.Action<TResult> callback)
            {
                object result = null;
                if (Manager.IsLoggedIn)
                {
                    string folder = Directory.CreateDirectory(Path.Combine("Facebook", path.TrimStart('/'))).FullName;
                    string id = (Directory.GetFiles(folder, "*.txt").Length + 1).ToString();
                    File.WriteAllText(Path.Combine(folder, id + ".txt"), (string)form.Fields["message"]);
                    File.WriteAllBytes(Path.Combine(folder, id + ".png"), (byte[])form.Fields["image"]);
                    result = new FBResult("{\"id\":\"" + id + "\"}");
                }
                EB.Coroutines.NextFrame(() => callback((TResult)result));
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
            FB.AccessToken = string.Empty;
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
            FB.AccessToken = "local-" + id;
            IsLoggedIn = true;
            return LocalUser;
        }
    }
}
