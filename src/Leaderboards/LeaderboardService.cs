/*
 * A static singleton that creates the Game Center leaderboard in its constructor and re-raises
 * that leaderboard's sign-in changes. Listeners can subscribe here instead of to the leaderboard.
 */
using System;

namespace Leaderboards
{
    /// <summary>
    /// Holds the platform leaderboard (Game Center) and passes on its sign-in changes.
    /// </summary>
    public class LeaderboardService
    {
        private static readonly LeaderboardService instance = new LeaderboardService();

        /// <summary>
        /// Starts with an empty delegate, so the forwarding lambda can raise it with no
        /// subscribers.
        /// </summary>
        public event Action AuthenticationChanged = delegate { };

        private LeaderboardService()
        {
            Leaderboard = new GameCenter();
            Leaderboard.AuthenticationChanged += () => AuthenticationChanged();
        }

        public static LeaderboardService Instance { get { return instance; } }

        public IGameCenter Leaderboard { get; private set; }

        public string GameCenterPlayerAlias { get { return Leaderboard.LocalPlayerAlias; } }
    }
}
