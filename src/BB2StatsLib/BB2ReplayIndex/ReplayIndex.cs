/*
 * Reads the game's replay index XML into two lists of match records, one per MatchRecord or
 * RowMatchRecord element. Each record carries the replay file name, league, competition, teams,
 * scores, and its start and finish strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BB2StatsLib.BB2ReplayIndex
{
    /// <summary>
    /// The game's ReplayIndex.xml: one record for each replay that it keeps.
    /// </summary>
    public class ReplayIndex
    {
        public Matches Matches = new Matches();

        public static ReplayIndex CreateFromString(string xml)
        {
            // XmlSerializer expects a ReplayIndex root element; malformed XML throws
            // InvalidOperationException.
            return (ReplayIndex)new XmlSerializer(typeof(ReplayIndex)).Deserialize(new StringReader(xml));
        }
    }

    public class Matches
    {
        /// <summary>
        /// The repeated elements sit directly under Matches, with no wrapping list element.
        /// </summary>
        [XmlElement("MatchRecord")]
        public List<MatchRecord> MatchRecord = new List<MatchRecord>();

        [XmlElement("RowMatchRecord")]
        public List<RowMatchRecord> RowMatchRecord = new List<RowMatchRecord>();
    }

    public class MatchRecord
    {
        public string ReplayFileName;
        public string LeagueName;
        public string CompetitionName;
        public string TeamHomeName;
        public string TeamAwayName;
        public int HomeScore;
        public int AwayScore;
        public string Started;
        public string Finished;
    }

    public class RowMatchRecord : MatchRecord
    {
    }
}
