namespace BB2StatsGrabber
{
    /// <summary>
    /// The league of a game, told when the game's state on the server changes.
    /// </summary>
    public interface ILeagueFeedback
    {
        void LeagueItemUpdated(ReplayFileItem item);
    }
}
