/*
 * Models one league's game list as the server sends it. Each LeagueGameOverview holds a game's id,
 * date, time, teams, scores and two flags as settable properties that a JSON deserializer fills.
 */
using System.Collections.Generic;

namespace BB2StatsLib
{
    /// <summary>
    /// The server's leaguefull.json of one league.
    /// </summary>
    public class LeagueStats
    {
        public List<LeagueGameOverview> Matches { get; set; }
    }

    public class LeagueGameOverview
    {
        public string GameId { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string HomeTeam { get; set; }
        public string AwayTeam { get; set; }
        public int HomeTeamScore { get; set; }
        public int AwayTeamScore { get; set; }
        public bool IsManual { get; set; }
        public bool IsDisabled { get; set; }
    }
}
