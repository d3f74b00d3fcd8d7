// Stand-in for Unity's engine (UnityEngine): Social and the SocialPlatforms interfaces. The game service's stand-in signs the
// local player in and tells the other players it knows (the local player's friends) and the game's achievements.
using System;
using System.Linq;

namespace UnityEngine.SocialPlatforms
{
    public partial interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        Texture2D image { get; }
    }

    public partial interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }

    public partial interface IAchievementDescription
    {
        string id { get; }
        string title { get; }
        Texture2D image { get; }
        string achievedDescription { get; }
    }

    // A player of the game service; no picture.
    public sealed class UserProfile : IUserProfile
    {
        public UserProfile(string id, string userName)
        {
            this.id = id;
            this.userName = userName;
        }

        public string userName { get; }
        public string id { get; }
        public Texture2D image => null;
    }

    // The player on this device: signed in once the game service signs a player in.
    internal sealed class LocalUser : ILocalUser
    {
        internal IUserProfile Player = new UserProfile("local", "Player");
        internal bool SignedIn;

        public string userName => Player.userName;
        public string id => Player.id;
        public Texture2D image => null;
        public bool authenticated => SignedIn;
    }

    // One of the game's achievements as the game service describes it; no picture.
    public sealed class AchievementDescription : IAchievementDescription
    {
        public AchievementDescription(string id, string title, string achievedDescription)
        {
            this.id = id;
            this.title = title;
            this.achievedDescription = achievedDescription;
        }

        public string id { get; }
        public string title { get; }
        public Texture2D image => null;
        public string achievedDescription { get; }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static partial class Social
    {
        static LocalUser _localUser = new LocalUser();
        static IUserProfile[] _friends = new IUserProfile[0];
        static IAchievementDescription[] _descriptions = new IAchievementDescription[0];

        public static ILocalUser localUser => _localUser;

        // The game service's sign-in: the local player, the other players it knows and the game's achievements.
        public static void SignIn(IUserProfile player, IUserProfile[] friends, IAchievementDescription[] achievements)
        {
            _localUser = new LocalUser { Player = player, SignedIn = true };
            _friends = friends;
            _descriptions = achievements;
        }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback(_friends.Prepend(_localUser).Where(u => Array.IndexOf(userIDs, u.id) >= 0).ToArray());
        }

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            callback(_descriptions);
        }
    }
}
