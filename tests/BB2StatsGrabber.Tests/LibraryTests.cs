/*
 * These xUnit tests cover the library on its own. They parse a replay index holding both kinds of
 * record, and they take a zipped replay through unzip, parse and stats export to JSON. They check
 * where a game's time comes from when its finish is blank, and which characters the safe-path
 * helper keeps.
 */
using System;
using System.IO;
using BB2StatsLib;
using BB2StatsLib.BB2Replay;
using BB2StatsLib.BB2ReplayIndex;
using BB2StatsLib.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BB2StatsGrabber.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ReplayIndexReadsBothKindsOfRecord()
        {
            // The first record carries an Unknown element, so this also checks that an element the
            // index does not know does not stop the record from being read.
            ReplayIndex index = ReplayIndex.CreateFromString(
                "<ReplayIndex><Version>3</Version><Matches>" +
                "<MatchRecord><ReplayFileName>Replay_1</ReplayFileName><LeagueName>Cabal</LeagueName><CompetitionName>Cup</CompetitionName>" +
                "<TeamHomeName>Orcs</TeamHomeName><TeamAwayName>Elves</TeamAwayName><HomeScore>3</HomeScore><AwayScore>0</AwayScore>" +
                "<Started>2026-01-02 10:00:00.000000</Started><Finished>2026-01-02 11:00:00.000000</Finished><Unknown>x</Unknown></MatchRecord>" +
                "<RowMatchRecord><ReplayFileName>Replay_2</ReplayFileName><LeagueName>Cabal</LeagueName><HomeScore>1</HomeScore></RowMatchRecord>" +
                "</Matches></ReplayIndex>");

            MatchRecord record = Assert.Single(index.Matches.MatchRecord);
            Assert.Equal("Replay_1", record.ReplayFileName);
            Assert.Equal("Cup", record.CompetitionName);
            Assert.Equal("Elves", record.TeamAwayName);
            Assert.Equal(3, record.HomeScore);
            // Finished is kept as the raw text, microseconds included; only the export splits it
            // up.
            Assert.Equal("2026-01-02 11:00:00.000000", record.Finished);
            RowMatchRecord row = Assert.Single(index.Matches.RowMatchRecord);
            Assert.Equal("Replay_2", row.ReplayFileName);
            Assert.Equal(1, row.HomeScore);

            // Assert.Empty throws on a null collection, so this also checks that an empty Matches
            // gives an empty list rather than null.
            Assert.Empty(ReplayIndex.CreateFromString("<ReplayIndex><Matches /></ReplayIndex>").Matches.RowMatchRecord);
        }

        [Fact]
        public void ReplayIsExportedAsStatsJson()
        {
            // A fresh GUID folder for each run, so replay files from earlier runs or other tests
            // cannot clash.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string file = Replays.Write(folder, "Replay_3", Replays.FinishedRow);

            string xmlFile = Zipper.UnzipReplay(file);
            Replay replay = Replay.CreateFromString(File.ReadAllText(xmlFile));
            // The date and time come from FinishedRow's Finished value: the date part and
            // "21:40:05" with the fraction dropped. GameId is the name passed in, not anything
            // from the XML.
            JObject json = JObject.Parse(Exporter.Export(GameStats.CreateFromReplay("Replay_3.bbrz", replay), "json"));

            Assert.Equal("Replay_3.bbrz", (string)json["GameId"]);
            Assert.Equal("2026-11-30", (string)json["Date"]);
            Assert.Equal("21:40:05", (string)json["Time"]);
            Assert.Equal("Orcs", (string)json["HomeTeamName"]);
            Assert.Equal("Elves", (string)json["AwayTeamName"]);
            Assert.Equal(2, (int)json["HomeTeamScore"]);
            Assert.Equal(1, (int)json["AwayTeamScore"]);
        }

        [Fact]
        public void GameStatsFallBackToStartAndRefuseAnUnfinishedReplay()
        {
            // No step has RulesEventGameFinished, so Replay.GameFinished stays null, and building
            // stats from it must throw.
            Replay unfinished = Replay.CreateFromString("<Replay><ReplayStep><BoardState /></ReplayStep></Replay>");
            Assert.ThrowsAny<Exception>(() => GameStats.CreateFromReplay("Replay_4.bbrz", unfinished));

            // The Replace empties the Finished element rather than removing it. The time must then
            // come from Started, 20:15:00, which differs from the 21:40:05 of Finished.
            Replay noEnd = Replay.CreateFromString("<Replay><ReplayStep><RulesEventGameFinished><MatchResult>" +
                Replays.FinishedRow.Replace("2026-11-30 21:40:05.123456", "") + "</MatchResult></RulesEventGameFinished></ReplayStep></Replay>");
            Assert.Equal("20:15:00", GameStats.CreateFromReplay("Replay_4.bbrz", noEnd).Time);
        }

        [Fact]
        public void SafePathKeepsOnlyLettersDigitsDashAndUnderscore()
        {
            // Each space, '(' and ')' becomes '_' while '-' and the digits stay, so " (2026)"
            // turns into "__2026_" and the length is unchanged.
            Assert.Equal("Cabal_Vision_-_Season_1__2026_", SaneFilePath.CreateSafePath("Cabal Vision - Season 1 (2026)"));
            // Path separators and dots are replaced too, so the result stays a single file name.
            Assert.Equal("a_b_c_d", SaneFilePath.CreateSafePath("a/b.c\\d"));
        }
    }
}
