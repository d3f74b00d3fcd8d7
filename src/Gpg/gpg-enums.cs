namespace Gpg
{
    /// <summary>
    /// Top scores or players near your rank.
    /// </summary>
    public enum LeaderboardSeed
      {
        /// <summary>
        /// Scores from the top of the leaderboard.
        /// </summary>
        Top,

        /// <summary>
        /// Scores from players near your rank.
        /// </summary>
        PlayerCentered
      }

    /// <summary>
    /// The time span for which a leaderboard will contain results.
    /// </summary>
    public enum LeaderboardSpan
    {
        /// <summary>
        /// The scores achieved within the previous day.
        /// </summary>
        Daily,

        /// <summary>
        /// Scores from the last week.
        /// </summary>
        Weekly,

        /// <summary>
        /// All scores.
        /// </summary>
        AllTime,
    }
}
