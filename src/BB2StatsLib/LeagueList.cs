/*
 * The shape that leagues.json deserializes into: a list of leagues, each with an id, a league name
 * and a competition name.
 */
using System.Collections.Generic;

namespace BB2StatsLib
{
    /// <summary>
    /// The server's leagues.json.
    /// </summary>
    public class LeagueList
    {
        public List<LeagueOverview> Leagues { get; set; }
    }

    public class LeagueOverview
    {
        public string LeagueId { get; set; }
        public string LeagueName { get; set; }
        public string CompetitionName { get; set; }
    }
}
