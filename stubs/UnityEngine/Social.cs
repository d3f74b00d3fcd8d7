// Stand-in for Unity's engine (UnityEngine): Social and the SocialPlatforms interfaces, with the local player signed in and no other players or achievements known.
using System;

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

    internal sealed class LocalUser : ILocalUser
    {
        public string userName => "Player";
        public string id => "local";
        public Texture2D image => null;
        public bool authenticated => true;
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static partial class Social
    {
        static readonly LocalUser _localUser = new LocalUser();

        public static ILocalUser localUser => _localUser;

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback(Array.FindAll(new IUserProfile[] { _localUser }, u => Array.IndexOf(userIDs, u.id) >= 0));
        }

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            callback(new IAchievementDescription[0]);
        }
    }
}
