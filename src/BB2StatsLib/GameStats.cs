/*
 * Builds the uploaded stats of one game from a parsed replay's finished-game row. It splits that
 * row's UTC timestamp into date and time strings and copies the team names and scores.
 */
using System;
using System.Globalization;
using BB2StatsLib.BB2Replay;

namespace BB2StatsLib
{
    /// <summary>
    /// The stats file of one game, as the client uploads it.
    /// </summary>
    public class GameStats
    {
        public string GameId { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string HomeTeamName { get; set; }
        public string AwayTeamName { get; set; }
        public int HomeTeamScore { get; set; }
        public int AwayTeamScore { get; set; }

        public static GameStats CreateFromReplay(string gameId, Replay replay)
        {
            if (replay.GameFinished == null)
            {
                throw new InvalidOperationException("The replay of " + gameId + " holds no finished game");
            }
            var row = replay.GameFinished;
            // Uses the finish time when present and the start time otherwise.
            string d = string.IsNullOrEmpty(row.Finished) ? row.Started : row.Finished;
            // The format needs exactly six fractional digits. Both flags keep the value in UTC, so
            // a value ending "21:14:07.123456" gives Time "21:14:07" on any machine, with the
            // fraction dropped.
            DateTime date = DateTime.ParseExact(d, "yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return new GameStats
            {
                GameId = gameId,
                Date = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Time = date.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                HomeTeamName = row.TeamHomeName,
                AwayTeamName = row.TeamAwayName,
                HomeTeamScore = row.HomeScore,
                AwayTeamScore = row.AwayScore
            };
        }
    }
}
