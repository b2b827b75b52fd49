/*
 * ReplayFileItem is one game row of a league list, bindable through ViewModelBase. Its three
 * constructors build it from a hand-entered game, a server game overview or a local replay index
 * record. Each chains to the parameterless one, which wires the commands. Stored flags and
 * statuses drive the computed visibility properties, so each setter raises change notifications
 * for every computed property that reads it. Upload posts the game's stats and file,
 * CheckPendingStatus polls for the processed result, and EnableDisable toggles the game on the
 * server on a thread-pool thread. Outcomes go to the IFeedbackHandler and to the optional
 * LeagueFeedback.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using BB2StatsLib;
using BB2StatsLib.Helpers;

namespace BB2StatsGrabber
{
    public class ReplayFileItem : ViewModelBase
    {
        /// <summary>
        /// Starts as true, so an item stays read-only until a constructor or caller clears it.
        /// </summary>
        private bool _isEditingDisabled = true;
        private ReplayFileItemStatus _localFileStatus;
        private ReplayFileItemStatus _serverFileStatus;
        private bool _isDisabled;
        private bool _isUploading;

        private IFeedbackHandler feedbackHandler;
        private ServerSettings serverSettings;

        /// <summary>
        /// Optional listener, told after Upload and EnableDisable finish.
        /// </summary>
        public ILeagueFeedback LeagueFeedback;

        public string Team1
        {
            get;
            set;
        }
        public int Score1
        {
            get;
            set;
        }

        public string Team2
        {
            get;
            set;
        }
        public int Score2
        {
            get;
            set;
        }

        public DateTime Date
        {
            get; set;
        }

        /// <summary>
        /// For local replays this is the full path to the .bbrz file. For server and manual items
        /// it is the game id. URLs use only its file-name part.
        /// </summary>
        public string File
        {
            get; set;
        }

        public string LeagueId
        {
            get; set;
        }

        /// <summary>
        /// Set only by the replay record constructor.
        /// </summary>
        public string LeagueIdWithoutCompetition
        {
            get;
            set;
        }

        public string LeagueName
        {
            get; set;
        }

        public string LeagueNameWithoutCompetition
        {
            get;
            set;
        }

        /// <summary>
        /// Each setter of this kind notifies the computed properties that read it. A new computed
        /// property needs matching notifications in these setters.
        /// </summary>
        public bool IsEditingDisabled
        {
            get
            {
                return _isEditingDisabled;
            }

            set
            {
                _isEditingDisabled = value;
                NotifyPropertyChanged(() => IsEditingDisabled);
                NotifyPropertyChanged(() => IsUploadVisible);
                NotifyPropertyChanged(() => IsEnableCommandVisible);
                NotifyPropertyChanged(() => IsDisableCommandVisible);
            }
        }

        public bool IsProbablyDisconnectedGame
        {
            get;
            set;
        }

        public ReplayFileItemStatus LocalFileStatus
        {
            get
            {
                return _localFileStatus;
            }

            set
            {
                _localFileStatus = value;
                NotifyPropertyChanged(() => LocalFileStatus);
                NotifyPropertyChanged(() => IsUploadVisible);
                NotifyPropertyChanged(() => IsDisableCommandVisible);
            }
        }

        public ReplayFileItemStatus ServerFileStatus
        {
            get
            {
                return _serverFileStatus;
            }

            set
            {
                _serverFileStatus = value;
                NotifyPropertyChanged(() => ServerFileStatus);
                NotifyPropertyChanged(() => IsUploadVisible);
                NotifyPropertyChanged(() => IsDisableCommandVisible);
                NotifyPropertyChanged(() => IsStatsAvailable);
                NotifyPropertyChanged(() => IsPending);
            }
        }

        public bool IsManualMatch
        {
            get;
            set;
        }

        public bool IsDisabledMatch
        {
            get
            {
                return _isDisabled;
            }

            set
            {
                _isDisabled = value;
                NotifyPropertyChanged(() => IsEnableCommandVisible);
                NotifyPropertyChanged(() => IsDisableCommandVisible);
                NotifyPropertyChanged(() => IsStatsAvailable);
                NotifyPropertyChanged(() => IsPending);
            }
        }

        /// <summary>
        /// The home score, a dash, then the away score, for example "3-1".
        /// </summary>
        public string Result
        {
            get
            {
                return "" + Score1 + "-" + Score2;
            }
        }

        /// <summary>
        /// This property also gates Upload. For example, it is true for an editable local replay
        /// whose server status is NotAvailable and which is not uploading or disabled.
        /// </summary>
        public bool IsUploadVisible
        {
            get
            {
                return (!IsDisabledMatch && ServerFileStatus == ReplayFileItemStatus.NotAvailable && LocalFileStatus == ReplayFileItemStatus.Available) &&
                    !IsEditingDisabled &&
                    !IsUploading;
            }
        }

        public Helpers.RelayCommand UploadCommand
        {
            get;
            set;
        }

        public Helpers.RelayCommand ViewStatsCommand
        {
            get;
            set;
        }

        /// <summary>
        /// A pending game counts as available, so its stats can be opened before processing
        /// finishes.
        /// </summary>
        public bool IsStatsAvailable
        {
            get
            {
                return (!IsDisabledMatch && 
                    (ServerFileStatus == ReplayFileItemStatus.Available ||
                        ServerFileStatus == ReplayFileItemStatus.Pending));
            }
        }

        public bool IsPending
        {
            get
            {
                return (!IsDisabledMatch && ServerFileStatus == ReplayFileItemStatus.Pending);
            }
        }

        public bool IsEnableCommandVisible
        {
            get
            {
                return IsDisabledMatch && 
                    !IsEditingDisabled &&
                    !IsUploading;
            }
        }

        /// <summary>
        /// Items that can still be uploaded show the upload button instead of the disable button.
        /// </summary>
        public bool IsDisableCommandVisible
        {
            get
            {
                return !IsDisabledMatch && 
                    !IsUploadVisible &&
                    !IsEditingDisabled &&
                    !IsUploading;
            }
        }

        public Helpers.RelayCommand EnableDisableCommand
        {
            get;
            set;
        }

        public bool IsUploading
        {
            get
            {
                return _isUploading;
            }

            set
            {
                _isUploading = value;
                NotifyPropertyChanged(() => IsUploading);
                NotifyPropertyChanged(() => IsUploadVisible);
                NotifyPropertyChanged(() => IsEnableCommandVisible);
                NotifyPropertyChanged(() => IsDisableCommandVisible);
            }
        }

        /// <summary>
        /// The command parameter is ignored; each command calls its method on this item.
        /// </summary>
        public ReplayFileItem()
        {
            LocalFileStatus = ReplayFileItemStatus.Unknown;
            IsManualMatch = false;
            IsDisabledMatch = false;
            UploadCommand = new Helpers.RelayCommand(o => Upload());
            ViewStatsCommand = new Helpers.RelayCommand(o => ViewStats());
            EnableDisableCommand = new Helpers.RelayCommand(o => EnableDisable());
        }

        /// <summary>
        /// LeagueId is the safe-path form of the league name, used as the lid query value.
        /// </summary>
        public ReplayFileItem(IFeedbackHandler feedback, ServerSettings settings, string league, string gameId, DateTime date, string homeTeamName, int homeTeamScore, string awayTeamName, int awayTeamScore):this()
        {
            IsManualMatch = true;
            feedbackHandler = feedback;
            serverSettings = settings;
            File = gameId;
            LeagueName = league;
            LeagueId = SaneFilePath.CreateSafePath(league);
            Score1 = homeTeamScore;
            Score2 = awayTeamScore;
            Team1 = homeTeamName;
            Team2 = awayTeamName;
            Date = date;
        }

        /// <summary>
        /// Editing is disabled when the league is blacklisted or the member is not verified. With a
        /// null game the teams, scores and date keep their defaults.
        /// </summary>
        public ReplayFileItem(IFeedbackHandler feedback, ServerSettings settings, BB2StatsLib.LeagueGameOverview game, string league, bool leagueIsBlacklisted, bool isVerifiedMember):this()
        {
            serverSettings = settings;
            feedbackHandler = feedback;
            IsEditingDisabled = (leagueIsBlacklisted || !isVerifiedMember);
            ServerFileStatus = ReplayFileItemStatus.Available;
            if (game != null)
            {
                IsManualMatch = game.IsManual;
                IsDisabledMatch = game.IsDisabled;
                File = game.GameId;
                Team1 = game.HomeTeam;
                Team2 = game.AwayTeam;
                Score1 = game.HomeTeamScore;
                Score2 = game.AwayTeamScore;

                try
                {
                    // If parsing throws, a message box is shown and Date keeps its default value.
                    Date = Times.Parse(game.Date + " " + game.Time);
                }
                catch
                {
                    MessageBox.Show("Unable to parse date " + game.Date);
                }
            }
            LeagueName = league;
            LeagueId = SaneFilePath.CreateSafePath(league);
        }

        /// <summary>
        /// File points to the .bbrz named in the record, inside the directory of the given index
        /// file. LeagueName joins the league and competition names with " - ".
        /// </summary>
        public ReplayFileItem(IFeedbackHandler feedback, ServerSettings settings, BB2StatsLib.BB2ReplayIndex.MatchRecord record, string file, bool leagueIsBlacklisted, bool isVerifiedMember):this()
        {
            serverSettings = settings;
            feedbackHandler = feedback;
            IsEditingDisabled = (leagueIsBlacklisted || !isVerifiedMember);
            LocalFileStatus = ReplayFileItemStatus.Available;
            IsManualMatch = false;
            IsDisabledMatch = false;
            File = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), record.ReplayFileName + ".bbrz");
            Team1 = record.TeamHomeName;
            Team2 = record.TeamAwayName;
            Score1 = record.HomeScore;
            Score2 = record.AwayScore;
            LeagueName = record.LeagueName + " - " + record.CompetitionName;
            LeagueNameWithoutCompetition = record.LeagueName;
            LeagueId = SaneFilePath.CreateSafePath(LeagueName);
            LeagueIdWithoutCompetition = SaneFilePath.CreateSafePath(LeagueNameWithoutCompetition);

            // The finish time is used, or the start time when the finish time is null or empty. If
            // both are missing, Date stays unset.
            string d = record.Finished;
            if (d == "" || d == null)
            {
                d = record.Started;
            }

            if (d != "" && d != null)
            {
                try
                {
                    // The text must match the pattern exactly, including six fractional digits.
                    // AssumeUniversal together with AdjustToUniversal gives a UTC DateTime with no
                    // shift applied.
                    Date = DateTime.ParseExact(d, "yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
                }
                catch
                {
                    MessageBox.Show("Unable to parse date " + d);
                }
            }
        }

        public void ViewStats()
        {
            // gid is only the file-name part of File, so a local replay's directory never appears
            // in the URL.
            BB2StatsGrabber.Helpers.WebLauncher.Open(serverSettings.ViewURL + "game.html?lid=" + LeagueId + "&gid=" + System.IO.Path.GetFileName(this.File));
        }

        public void CheckPendingStatus()
        {
            try
            {
                // Builds the same game page URL that ViewStats opens.
                string url = serverSettings.ViewURL + "game.html?lid=" + LeagueId + "&gid=" + System.IO.Path.GetFileName(this.File);

                // we're actually waiting for .view.json file, where json file is uploaded
                url = url.Replace(".json", ".view.json");

                // Any non-empty response marks the game Available. Any exception, including an
                // HTTP error response from WebClient, is swallowed and the status is left
                // unchanged.
                WebClient client = new WebClient();
                client.Encoding = Encoding.UTF8;
                string r = client.DownloadString(url);

                if (r != null && r != "")
                {
                    ServerFileStatus = ReplayFileItemStatus.Available;
                    feedbackHandler.SetSuccess(String.Format(Properties.Resources.Success_GameReady_format, ToString()));
                }
            }
            catch (Exception)
            {
            }
        }

         /// <summary>
         /// Static, so uploads from all items run one at a time.
         /// </summary>
         private static object _uploadLock = new object();

        /// <summary>
        /// Returns true only when the server accepts the final upload. It returns false at once if
        /// an upload is already running or the item is not uploadable.
        /// </summary>
        public bool Upload()
        {
            if (IsUploading || !IsUploadVisible)
            {
                return false;
            }

            // Set before the work starts, so the upload, enable and disable buttons hide while
            // this runs.
            IsUploading = true;
            bool ret = false;
                // Prepare file for upload
            try
            {
                feedbackHandler.SetWait(true);
                lock (_uploadLock)
                {
                     WebClient client = new WebClient();
                     client.Encoding = Encoding.UTF8;

                    feedbackHandler.SetStatus(String.Format(Properties.Resources.Status_UploadStarted_format, ToString()));

                    string f = this.File;

                    // Manual match
                    if (this.IsManualMatch)
                    {
                        // Nothing special required for this, so we'll just craft a stats file ourselves
                        string tmp =  System.IO.Path.GetTempPath();
                        // A manual game has no replay, so its stats JSON is written to the temp
                        // folder and that file becomes the single upload.
                        ManualGame game = new ManualGame();
                        game.HomeTeamName = Team1;
                        game.AwayTeamName = Team2;
                        game.HomeTeamScore = Score1;
                        game.AwayTeamScore = Score2;
                        game.Date = Date.ToString("yyyy-MM-dd");
                        game.Time = Date.ToString("HH:mm:ss");
                        game.GameId = File;
                        string stats = System.IO.Path.Combine(tmp, game.GameId + ".json");
                        System.IO.File.WriteAllText(stats, SimpleJson.SimpleJson.SerializeObject(game));
                        f = stats;
                    }
                    else
                    {
                        // Export and upload game stats first
                        string xmlFile = Zipper.UnzipReplay(f);
                        // The XML is read from the replay, then deleted once it has been parsed
                        // into stats.
                        BB2StatsLib.BB2Replay.Replay replay = BB2StatsLib.BB2Replay.Replay.CreateFromString(System.IO.File.ReadAllText(xmlFile));
                        GameStats game = GameStats.CreateFromReplay(System.IO.Path.GetFileName(this.File), replay);

                        // delete temp xml file, not needed any more
                        System.IO.File.Delete(xmlFile);

                        string formatStr = "json";
                        // The JSON stats file is written next to the replay.
                        string exportFile = f + "." + formatStr;

                        System.IO.File.WriteAllText(exportFile, BB2StatsLib.Exporter.Export(game, formatStr));

                        // A rejection here is reported, but the replay file itself is still
                        // uploaded below.
                        string result = System.Text.Encoding.UTF8.GetString(client.UploadFile(serverSettings.CommandURL + "?lid=" + LeagueId, exportFile));
                        if (result.Contains("ERROR"))
                        {
                            feedbackHandler.SetError(String.Format(Properties.Resources.Error_UploadDenied_format, result));
                        }
                    }

                    // For non-manual games f is still the .bbrz path; for manual games it is the
                    // temp JSON. Any response containing "ERROR" counts as a rejection.
                    string r = System.Text.Encoding.UTF8.GetString(client.UploadFile(serverSettings.CommandURL + "?lid=" + LeagueId, f));
                    if (r.Contains("ERROR"))
                    {
                        feedbackHandler.SetError(String.Format(Properties.Resources.Error_UploadDenied_format, r));
                    }
                    else
                    {
                        feedbackHandler.SetStatus(String.Format(Properties.Resources.Success_UploadOK_format, ToString()));
                        // Pending until CheckPendingStatus sees the processed file.
                        ServerFileStatus = ReplayFileItemStatus.Pending;
                        ret = true;
                    }
                }
                
            }
            catch (Exception e)
            {
                feedbackHandler.SetError(Properties.Resources.Error_FailedToUploadReplay, e);
            }
            // Runs after success and after any caught exception alike.
            feedbackHandler.SetWait(false);
            IsUploading = false;

            if (LeagueFeedback != null)
            {
                LeagueFeedback.LeagueItemUpdated(this);
            }

            return ret;
        }

        /// <summary>
        /// IsUploading is set on the calling thread before queueing, so the buttons hide at once.
        /// The request and the later property changes then run on a thread-pool thread.
        /// </summary>
        public void EnableDisable()
        {
            IsUploading = true;
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    feedbackHandler.SetWait(true);
                    WebClient client = new WebClient();
                    client.Encoding = Encoding.UTF8;

                    feedbackHandler.SetStatus(String.Format(IsDisabledMatch ? Properties.Resources.Status_EnableStarted_format : Properties.Resources.Status_DisableStarted_format, ToString()));
                    // Manual items send File unchanged as the id; other items send only its file
                    // name.
                    string id = IsManualMatch ? this.File : System.IO.Path.GetFileName(this.File);
                    // The action follows the current state: a disabled match is sent "enable", any
                    // other match "disable".
                    string url = serverSettings.CommandURL + "?a=" + (IsDisabledMatch ? "enable" : "disable") + "&lid=" + LeagueId + "&gid=" + id;
                    string r = client.DownloadString(url);
                    System.Threading.Thread.Sleep(500);
                    if (r.Contains("ERROR"))
                    {
                        feedbackHandler.SetError(String.Format(Properties.Resources.Error_StatusChangeDenied_format, url + ":" + r));
                    }
                    else
                    {
                        feedbackHandler.SetSuccess(String.Format(Properties.Resources.Success_StatusChangeOK_format, ToString()));
                        // The local flag flips only after the server accepts the change.
                        IsDisabledMatch = !IsDisabledMatch;
                    }
                }
                catch (Exception e)
                {
                    feedbackHandler.SetError(Properties.Resources.Error_ComFailed, e);
                }

                feedbackHandler.SetWait(false);
                IsUploading = false;

                if (LeagueFeedback != null)
                {
                    LeagueFeedback.LeagueItemUpdated(this);
                }
            });
        }

        /// <summary>
        /// Produces "League - date : home (score) vs away (score)", which the status and success
        /// messages use.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{5} - {0} : {1} ({2}) vs {3} ({4})", Date, Team1, Score1, Team2, Score2, LeagueName);
        }
    }
}
