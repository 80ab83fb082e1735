// Stand-in for AppAdvisory's leaderboard plug-in over the platform's sign-in service (Google Play
// Games): Init signs in, and the board keeps the best score reported to it while signed in.
using UnityEngine;
using UnityEngine.StandIn;

namespace AppAdvisory.social
{
    public static class LeaderboardManager
    {
        public static string LEADERBOARDID;
        public static bool LEADERBOARD_INIT_IS_INITIALIZED;
        /// <summary>The best score reported to LEADERBOARDID.</summary>
        public static int bestScore;

        static LeaderboardManager() { Engine.Hook(Engine.Phase.Reset, () => { LEADERBOARDID = null; LEADERBOARD_INIT_IS_INITIALIZED = false; bestScore = 0; }); }

        public static void Init() { Social.localUser.Authenticate(success => Debug.Log("Leaderboard " + LEADERBOARDID + " signed in: " + success)); }

        public static void ReportScore(int score)
        {
            Debug.Log("Leaderboard " + LEADERBOARDID + ": score " + score);
            if (Social.localUser.authenticated && score > bestScore) bestScore = score;
        }
    }
}
