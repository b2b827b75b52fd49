using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using BB2StatsLib.BB2ReplayIndex;

namespace BB2StatsLib.BB2Replay
{
    /// <summary>
    /// A game's replay XML: &lt;Replay&gt; with &lt;ReplayStep&gt; elements, one of which ends the game.
    /// </summary>
    public class Replay
    {
        /// <summary>
        /// Built once and reused. Its root name Row matches the element passed in, not the
        /// MatchRecord type name.
        /// </summary>
        private static readonly XmlSerializer RowSerializer = new XmlSerializer(typeof(MatchRecord), new XmlRootAttribute("Row"));

        /// <summary>
        /// The RulesEventGameFinished/MatchResult/Row of the step that ends the game, or null.
        /// </summary>
        public MatchRecord GameFinished { get; private set; }

        public static Replay CreateFromString(string xml)
        {
            // Only the first finishing Row across all steps is read; with none, GameFinished stays
            // null.
            XElement row = XDocument.Parse(xml).Root.Elements("ReplayStep")
                .Elements("RulesEventGameFinished").Elements("MatchResult").Elements("Row").FirstOrDefault();
            Replay replay = new Replay();
            if (row != null)
            {
                replay.GameFinished = (MatchRecord)RowSerializer.Deserialize(row.CreateReader());
            }
            return replay;
        }
    }
}
