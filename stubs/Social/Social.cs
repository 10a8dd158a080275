// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): a local user; achievements and scores kept in memory and logged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
    }

    /// <summary>The platform in use until another is activated. Callbacks come on the next frame.</summary>
    public class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();

        /// <summary>Kept for tests: achievement id to percent completed, leaderboard id to best score.</summary>
        public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

        public ILocalUser localUser => user;

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            IAchievement[] list = Achievements.Select(a => (IAchievement)new Achievement { id = a.Key, percentCompleted = a.Value }).ToArray();
            EngineHost.Post(() => callback(list));
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok)
                Achievements[achievementID] = Math.Max(progress, Achievements.TryGetValue(achievementID, out var old) ? old : 0);
            Debug.Log("Social: achievement " + achievementID + " progress " + progress + (ok ? "" : " refused (not signed in)"));
            EngineHost.Post(() => callback?.Invoke(ok));
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok)
                Scores[board] = Math.Max(score, Scores.TryGetValue(board, out var old) ? old : long.MinValue);
            Debug.Log("Social: score " + score + " on " + board + (ok ? "" : " refused (not signed in)"));
            EngineHost.Post(() => callback?.Invoke(ok));
        }

        public void ShowLeaderboardUI() => Debug.Log("Social: leaderboards " + string.Join(", ", Scores.Select(s => s.Key + "=" + s.Value)));

        /// <summary>A new run of the app: the player is signed out until it authenticates again; what was reported stays.</summary>
        internal void SignOut() => user.authenticated = false;

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; internal set; }
            public string userName => "Local Player";

            public void Authenticate(Action<bool> callback)
            {
                EngineHost.Post(() =>
                {
                    authenticated = true;
                    Debug.Log("Social: the local player signed in");
                    callback(true);
                });
            }
        }

        sealed class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed => percentCompleted >= 100;
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get { return active ?? (active = new Local()); }
            set { active = value; }
        }

        public static ILocalUser localUser => Active.localUser;

        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}
