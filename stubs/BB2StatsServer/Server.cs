// Stand-in for the BB2Stats web server, which cannot be had here. It serves what BB2StatsGrabber
// asks of it (settings, leagues, league games, uploads, enable/disable and the stats pages),
// computed at each request from the files in its data folder.
//   mono BB2StatsServer.exe [prefix] [data folder]   (default http://localhost:8080/ and the data folder beside it)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BB2StatsLib;
using BB2StatsLib.Helpers;
using Newtonsoft.Json.Linq;

namespace BB2StatsServer
{
    public class Server
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefix;
        private readonly string _data;

        public Server(string prefix, string dataFolder)
        {
            _prefix = prefix;
            _data = dataFolder;
            _listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            new Server(prefix, data).Start();
            Console.WriteLine("BB2Stats server stand-in at " + prefix + " with data in " + data + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string page = string.Join("/", path);
            var query = context.Request.QueryString;
            string body = null;
            string type = "application/json";
            try
            {
                if (page == "settings.json")
                {
                    body = Settings();
                }
                else if (page == "data/leagues.json")
                {
                    body = SimpleJson.SimpleJson.SerializeObject(Leagues());
                }
                else if (path.Length == 3 && path[0] == "data" && path[2] == "leaguefull.json" && IsLeague(path[1]))
                {
                    body = SimpleJson.SimpleJson.SerializeObject(new LeagueStats { Matches = Games(path[1]) });
                }
                else if (page == "command")
                {
                    type = "text/plain";
                    body = query["a"] != null ? EnableDisable(query["a"], query["lid"], query["gid"]) : Upload(query["lid"], context.Request);
                }
                else if (page == "view/game.html" && IsLeague(query["lid"]))
                {
                    type = "text/html";
                    body = GamePage(Games(query["lid"]).FirstOrDefault(g => g.GameId == query["gid"]));
                }
                else if (page == "view/league.html" && IsLeague(query["lid"]))
                {
                    type = "text/html";
                    body = "<html><body><h1>" + WebUtility.HtmlEncode(query["lid"]) + "</h1><ul>" +
                        string.Concat(Games(query["lid"]).Select(g => "<li>" + GameLine(g) + "</li>")) + "</ul></body></html>";
                }
            }
            catch (Exception e)
            {
                type = "text/plain";
                body = "ERROR: " + e.Message;
            }

            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = type + "; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Settings()
        {
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(_data, "settings.json")));
            settings["DataURL"] = _prefix + "data/";
            settings["CommandURL"] = _prefix + "command";
            settings["ViewURL"] = _prefix + "view/";
            return settings.ToString();
        }

        private LeagueList Leagues()
        {
            var list = SimpleJson.SimpleJson.DeserializeObject<LeagueList>(File.ReadAllText(Path.Combine(_data, "leagues.json")));
            foreach (LeagueOverview league in list.Leagues)
            {
                league.LeagueId = SaneFilePath.CreateSafePath(league.LeagueName + " - " + league.CompetitionName);
            }
            return list;
        }

        private bool IsLeague(string leagueId)
        {
            return Leagues().Leagues.Any(l => l.LeagueId == leagueId);
        }

        private string GameFile(string leagueId, string gameId)
        {
            return Path.Combine(_data, leagueId, Path.GetFileName(gameId) + ".json");
        }

        private List<LeagueGameOverview> Games(string leagueId)
        {
            string folder = Path.Combine(_data, leagueId);
            if (!Directory.Exists(folder))
            {
                return new List<LeagueGameOverview>();
            }
            return Directory.GetFiles(folder, "*.json")
                .Select(f => SimpleJson.SimpleJson.DeserializeObject<LeagueGameOverview>(File.ReadAllText(f)))
                .OrderBy(g => g.Date + " " + g.Time).ToList();
        }

        private string Upload(string leagueId, HttpListenerRequest request)
        {
            if (!IsLeague(leagueId))
            {
                return "ERROR: unknown league " + leagueId;
            }

            // one file, as WebClient.UploadFile sends it: multipart/form-data
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            string boundary = "\r\n--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9).Trim('"');
            int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
            int contentEnd = IndexOf(body, Encoding.ASCII.GetBytes(boundary), headerEnd);
            Match fileName = Regex.Match(Encoding.UTF8.GetString(body, 0, Math.Max(headerEnd, 0)), "filename=\"([^\"]+)\"");
            if (headerEnd < 0 || contentEnd < 0 || !fileName.Success)
            {
                return "ERROR: no file in the upload";
            }
            byte[] content = body.Skip(headerEnd + 4).Take(contentEnd - headerEnd - 4).ToArray();
            string name = Path.GetFileName(fileName.Groups[1].Value);

            Directory.CreateDirectory(Path.Combine(_data, leagueId));
            if (name.EndsWith(".json"))
            {
                GameStats stats = SimpleJson.SimpleJson.DeserializeObject<GameStats>(Encoding.UTF8.GetString(content));
                if (stats == null || string.IsNullOrEmpty(stats.GameId))
                {
                    return "ERROR: " + name + " holds no game";
                }
                var game = new LeagueGameOverview
                {
                    GameId = stats.GameId,
                    Date = stats.Date,
                    Time = stats.Time,
                    HomeTeam = stats.HomeTeamName,
                    AwayTeam = stats.AwayTeamName,
                    HomeTeamScore = stats.HomeTeamScore,
                    AwayTeamScore = stats.AwayTeamScore,
                    IsManual = stats.GameId.EndsWith(".manual")
                };
                File.WriteAllText(GameFile(leagueId, game.GameId), SimpleJson.SimpleJson.SerializeObject(game));
            }
            else if (name.EndsWith(".bbrz"))
            {
                File.WriteAllBytes(Path.Combine(_data, leagueId, name), content);
            }
            else
            {
                return "ERROR: cannot read " + name;
            }
            return "OK";
        }

        private string EnableDisable(string action, string leagueId, string gameId)
        {
            string file = IsLeague(leagueId) && gameId != null ? GameFile(leagueId, gameId) : null;
            if (file == null || !File.Exists(file) || (action != "enable" && action != "disable"))
            {
                return "ERROR: unknown game or action";
            }
            var game = SimpleJson.SimpleJson.DeserializeObject<LeagueGameOverview>(File.ReadAllText(file));
            game.IsDisabled = action == "disable";
            File.WriteAllText(file, SimpleJson.SimpleJson.SerializeObject(game));
            return "OK";
        }

        private static string GamePage(LeagueGameOverview game)
        {
            return game == null ? null : "<html><body><h1>" + GameLine(game) + "</h1></body></html>";
        }

        private static string GameLine(LeagueGameOverview game)
        {
            return WebUtility.HtmlEncode(game.Date + " " + game.Time + ": " + game.HomeTeam + " " + game.HomeTeamScore + " - " +
                game.AwayTeamScore + " " + game.AwayTeam + (game.IsDisabled ? " (disabled)" : ""));
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = Math.Max(start, 0); i <= data.Length - pattern.Length; i++)
            {
                int n = 0;
                while (n < pattern.Length && data[i + n] == pattern[n])
                {
                    n++;
                }
                if (n == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
