// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): a local user; achievements and scores kept in Social.json in Application.persistentDataPath and logged.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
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

        public ILocalUser localUser => user;

        static string FilePath => Path.Combine(Application.persistentDataPath, "Social.json");

        /// <summary>
        /// The platform's side, read on every call: "achievements", those its console defines, id to percent completed
        /// (an operator writes them in, at 0); "scores", leaderboard id to best score.
        /// </summary>
        static JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        static void Save(JObject root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, root.ToString());
        }

        static JObject Table(JObject root, string name) => (JObject)(root[name] ?? (root[name] = new JObject()));

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            IAchievement[] list = Table(Load(), "achievements").Properties().Select(a => (IAchievement)new Achievement { id = a.Name, percentCompleted = (double)a.Value }).ToArray();
            EngineHost.Post(() => callback(list));
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            var root = Load();
            var achievements = Table(root, "achievements");
            bool ok = user.authenticated && achievements[achievementID] != null;
            if (ok)
            {
                achievements[achievementID] = Math.Max(progress, (double)achievements[achievementID]);
                Save(root);
            }
            Debug.Log("Social: achievement " + achievementID + " progress " + progress + (ok ? "" : user.authenticated ? " refused (not defined)" : " refused (not signed in)"));
            EngineHost.Post(() => callback?.Invoke(ok));
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok)
            {
                var root = Load();
                var scores = Table(root, "scores");
                scores[board] = Math.Max(score, (long?)scores[board] ?? long.MinValue);
                Save(root);
            }
            Debug.Log("Social: score " + score + " on " + board + (ok ? "" : " refused (not signed in)"));
            EngineHost.Post(() => callback?.Invoke(ok));
        }

        public void ShowLeaderboardUI() => Debug.Log("Social: leaderboards " + string.Join(", ", Table(Load(), "scores").Properties().Select(s => s.Name + "=" + s.Value)));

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
            // Unless another platform is set, every device uses the local platform here, whereas
            // Unity picks Game Center as the default on iOS.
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
