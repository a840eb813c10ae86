// Stand-in for Unity's Social API and the game service behind it (UnityEngine.SocialPlatforms):
// sign-in succeeds; the achievements are those the host registers, and they keep the progress
// reported on them; reported scores are kept per leaderboard. Registering achievements and
// reading scores are the stand-in's own.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        void ReportProgress(Action<bool> callback);
    }

    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();

        public static ILocalUser localUser { get; } = new LocalUser();

        /// <summary>
        /// The stand-in's own: the last score reported on each leaderboard.
        /// </summary>
        public static Dictionary<string, long> ReportedScores { get; } = new Dictionary<string, long>();

        /// <summary>
        /// The stand-in's own: the host names an achievement that the game service knows.
        /// </summary>
        public static void RegisterAchievement(string id) => Achievements[id] = 0d;

        public static void LoadAchievements(Action<IAchievement[]> callback) =>
            callback(Achievements.Select(a => (IAchievement)new Achievement { id = a.Key, percentCompleted = a.Value }).ToArray());

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            var known = localUser.authenticated && Achievements.ContainsKey(achievementID);
            if (known)
                Achievements[achievementID] = progress;
            callback?.Invoke(known);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (localUser.authenticated)
                ReportedScores[board] = score;
            callback?.Invoke(localUser.authenticated);
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback(true);
            }
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public void ReportProgress(Action<bool> callback) => Social.ReportProgress(id, percentCompleted, callback);
        }
    }
}
