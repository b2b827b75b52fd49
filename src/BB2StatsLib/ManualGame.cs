namespace BB2StatsLib
{
    /// <summary>
    /// The stats file that the client crafts for a game that has no replay.
    /// </summary>
    public class ManualGame : GameStats
    {
    }
}
