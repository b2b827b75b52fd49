/*
 * Holds the server's settings as plain get/set properties that a deserializer fills by name;
 * anything absent from the source stays null or false.
 */
using System.Collections.Generic;

namespace BB2StatsGrabber
{
    /// <summary>
    /// The server's settings, read from the URL that config.json names.
    /// </summary>
    public class ServerSettings
    {
        public string DataURL { get; set; }
        public string CommandURL { get; set; }
        public string ViewURL { get; set; }
        /// <summary>
        /// A missing list stays null, not empty, so check for null before use.
        /// </summary>
        public List<string> LeagueBlackList { get; set; }
        public bool InMaintenance { get; set; }
        public string MaintenanceMessage { get; set; }
        public string MinimumClientVersionRequired { get; set; }
        public string AvailableClientVersion { get; set; }
        public string NewClientInfo { get; set; }
        public string NewsMessage { get; set; }
        public string ClientDownloadURL { get; set; }
    }
}
