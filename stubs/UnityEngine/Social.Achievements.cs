// Stand-in for Unity's engine (UnityEngine): Social's achievements, held for the local player as the game reports them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SocialPlatforms
{
    public partial interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }

    internal sealed class Achievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed => percentCompleted >= 100.0;
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static partial class Social
    {
        static readonly Dictionary<string, Achievement> _achievements = new Dictionary<string, Achievement>();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Achievement achievement;
            if (!_achievements.TryGetValue(achievementID, out achievement))
            {
                _achievements[achievementID] = achievement = new Achievement { id = achievementID };
            }
            achievement.percentCompleted = Math.Max(achievement.percentCompleted, progress);
            callback(localUser.authenticated);
        }

        internal static void Reset()
        {
            _achievements.Clear();
            _localUser = new LocalUser();
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(_achievements.Values.ToArray<IAchievement>());
        }
    }
}
