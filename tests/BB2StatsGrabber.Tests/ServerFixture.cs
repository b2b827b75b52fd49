using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BB2StatsLib;

namespace BB2StatsGrabber.Tests
{
    /// <summary>
    /// The server stand-in on a free localhost port, with a temp data folder holding one league.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The league name and competition from leagues.json joined by " - ". The server turns this
        /// into the id "Test_League_-_Season_1".
        /// </summary>
        public const string League = "Test League - Season 1";
        public readonly string Prefix;
        public readonly string Data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly ServerSettings Settings;
        private readonly BB2StatsServer.Server _server;

        public ServerFixture()
        {
            Directory.CreateDirectory(Data);
            File.WriteAllText(Path.Combine(Data, "settings.json"), "{\"LeagueBlackList\": [], \"MinimumClientVersionRequired\": \"1.0.0\"}");
            File.WriteAllText(Path.Combine(Data, "leagues.json"), "{\"Leagues\": [{\"LeagueName\": \"Test League\", \"CompetitionName\": \"Season 1\"}]}");

            // Binding to port 0 lets the OS pick a free port. That listener is stopped so the
            // HttpListener can take the same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Prefix = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _server = new BB2StatsServer.Server(Prefix, Data);
            _server.Start();

            // as the client reads them
            Settings = SimpleJson.SimpleJson.DeserializeObject<ServerSettings>(Client().DownloadString(Prefix + "settings.json"));
        }

        public static WebClient Client()
        {
            return new WebClient { Encoding = Encoding.UTF8 };
        }

        public LeagueGameOverview Game(string leagueId, string gameId)
        {
            // Reads the league's whole leaguefull.json. SingleOrDefault gives null while the game
            // is absent, which the polling tests depend on, and throws if two games share the id.
            string json = Client().DownloadString(Settings.DataURL + leagueId + "/leaguefull.json");
            return SimpleJson.SimpleJson.DeserializeObject<LeagueStats>(json).Matches.SingleOrDefault(g => g.GameId == gameId);
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw in the accept thread, which then
            // returns.
            _server.Stop();
        }
    }

    /// <summary>
    /// An IFeedbackHandler that keeps what it is told.
    /// </summary>
    public class RecordingFeedback : IFeedbackHandler
    {
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Successes = new List<string>();

        /// <summary>
        /// The exception text is appended to the message, so tests match errors with Contains
        /// rather than Equal.
        /// </summary>
        public void SetError(string msg, Exception e = null) { Errors.Add(msg + (e != null ? " " + e : "")); }
        public void SetStatus(string msg) { }
        public void SetSuccess(string msg) { Successes.Add(msg); }
        public void SetWait(bool wait = true) { }
        public void ForceLeagueRefresh() { }
        public void LeagueUpdated() { }
    }
}
