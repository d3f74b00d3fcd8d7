// The game's leaderboards on the game services, by number: the player's level is reported to 1.
public static class Leaderboards
{
    public enum LeaderboardIndex
    {
        LEVEL = 1
    }
}
