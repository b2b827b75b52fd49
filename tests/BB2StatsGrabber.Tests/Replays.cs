/*
 * Builds .bbrz test replays on disk with a chosen match-result row. FinishedRow is the row most
 * tests use.
 */
using System.IO;
using System.IO.Compression;

namespace BB2StatsGrabber.Tests
{
    /// <summary>
    /// Makes .bbrz replays as the game writes them: a zip whose one entry is the replay XML.
    /// </summary>
    static class Replays
    {
        /// <summary>
        /// Started and Finished differ (20:15:00 against 21:40:05.123456), so a test can tell which
        /// one the code read and whether the fraction was dropped.
        /// </summary>
        public const string FinishedRow =
            "<Row><LeagueName>Test League</LeagueName><CompetitionName>Season 1</CompetitionName>" +
            "<TeamHomeName>Orcs</TeamHomeName><TeamAwayName>Elves</TeamAwayName>" +
            "<HomeScore>2</HomeScore><AwayScore>1</AwayScore>" +
            "<Started>2026-11-30 20:15:00.000000</Started><Finished>2026-11-30 21:40:05.123456</Finished></Row>";

        public static string Write(string folder, string name, string row)
        {
            // The first step is only a BoardState, so the parser has to look past the first step
            // to find the one that ends the game.
            string xml = "<Replay><ReplayStep><BoardState /></ReplayStep><ReplayStep><RulesEventGameFinished><MatchResult>" +
                row + "</MatchResult></RulesEventGameFinished></ReplayStep></Replay>";
            string file = Path.Combine(folder, name + ".bbrz");
            // The zip gets exactly one entry, because Zipper.UnzipReplay extracts Entries[0].
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name + ".xml").Open()))
            {
                // The writer is disposed before the archive, so the entry's text is flushed before
                // the zip is closed and written.
                writer.Write(xml);
            }
            return file;
        }
    }
}
