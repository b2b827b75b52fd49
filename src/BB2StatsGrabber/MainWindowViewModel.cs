/*
 * Keeps the main window's list of leagues in step with a game server and with the replays saved on
 * this machine, and collects progress and error messages for display. The constructor loads
 * config.json, then starts two timers. The first queues StartSearch every minute: it downloads
 * server settings once and reads every ReplayIndex.xml under the BloodBowl2 profile folders. The
 * second queues StartPendingCheck every ten seconds. All leagues are held in _leagues, guarded by
 * a lock and also indexed in LeagueMap; SortLeagues copies them, filtered and ordered, into the
 * bound Leagues collection. Work that touches bound collections or properties is marshalled onto
 * the UI thread with Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Net;
using System.IO;
using System.Reflection;
using BB2StatsLib.BB2ReplayIndex;
using System.Windows;
using System.Windows.Input;
using BB2StatsGrabber.Properties;
using BB2StatsGrabber.Helpers;
using System.Threading;
using SimpleJson;
using BB2StatsLib;

namespace BB2StatsGrabber
{
    /// <summary>
    /// Serves as the IFeedbackHandler passed into ReplayLeague and ReplayFileItem, so their
    /// progress and errors end up in Messages through SetStatus, SetError and SetSuccess.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, IFeedbackHandler
    {
        private Config config;
        /// <summary>
        /// Stays null until a download and deserialize succeed in StartSearch. While it is null,
        /// each timer tick retries the download, and that pass counts as the first pass.
        /// </summary>
        private ServerSettings _serverSettings;
        /// <summary>
        /// Becomes true after the first complete search pass. Only after that will SortLeagues
        /// select the first league when nothing is selected.
        /// </summary>
        private bool _firstSearchPerformed;
        WebClient webClient = new WebClient();
        /// <summary>
        /// Set on the UI thread at the end of each search pass that is not throttled, and compared
        /// in StartSearch to skip passes that come less than a minute after it.
        /// </summary>
        public DateTime LastAutoUploadCheck = DateTime.MinValue;
        private string _leagueFilterText = "";
        /// <summary>
        /// Master list of every known league, used as the lock object by the timer callbacks and
        /// SortLeagues. Leagues holds only the filtered and sorted copy that the window shows.
        /// </summary>
        private List<ReplayLeague> _leagues = new List<ReplayLeague>();
        private ReplayLeague _selectedLeague;
        private FeedbackMessage _selectedMessage;
        private bool _isNewClientAvailable;
        private string _news = "";
        private bool _isNewsAvailable;
        /// <summary>
        /// Both timers are kept in fields for the lifetime of the view model, and their callbacks
        /// keep firing while it exists.
        /// </summary>
        private Timer _timer;
        private Timer _pendingTimer;
        private string newClientInfo = "";

        public System.Windows.Forms.NotifyIcon NotifyIcon { get; set; }
        /// <summary>
        /// Each change to the filter text rebuilds the visible list at once through
        /// UpdateLeagueFilter and SortLeagues.
        /// </summary>
        public string LeagueFilterText
        {
            get
            {
                return _leagueFilterText;
            }
            set
            {
                _leagueFilterText = value;
                NotifyPropertyChanged(() => LeagueFilterText);
                UpdateLeagueFilter();
            }
        }
        public ObservableCollection<ReplayLeague> Leagues { get; set; }
        /// <summary>
        /// Maps a league id to its single ReplayLeague, so leagues from the server list and leagues
        /// from local replays with the same id share one object.
        /// </summary>
        private Dictionary<string, ReplayLeague> LeagueMap { get; set; }
        public ReplayLeague SelectedLeague
        {
            get
            {
                return _selectedLeague;
            }
            set
            {
                // Game info is requested only when a non-null league that is a different instance
                // is assigned. SortLeagues reassigns the current selection after each rebuild, so
                // that does not trigger another request, and assigning null only clears the
                // selection.
                var change = value != null && !Object.ReferenceEquals(_selectedLeague, value);
                _selectedLeague = value;
                if (value != null && change)
                {
                    _selectedLeague.RequestGameInfo(_serverSettings, this);
                }
                NotifyPropertyChanged(() => SelectedLeague);
            }
        }
        public ObservableCollection<FeedbackMessage> Messages { get; set; }
        public FeedbackMessage SelectedMessage
        {
            get
            {
                return _selectedMessage;
            }
            set
            {
                _selectedMessage = value;
                NotifyPropertyChanged(() => SelectedMessage);
            }
        }
        public bool IsNewClientAvailable
        {
            get
            {
                return _isNewClientAvailable;
            }
            set
            {
                _isNewClientAvailable = value;
                NotifyPropertyChanged(() => IsNewClientAvailable);
            }
        }
        public bool IsNewsAvailable
        {
            get
            {
                return _isNewsAvailable;
            }
            set
            {
                _isNewsAvailable = value;
                NotifyPropertyChanged(() => IsNewsAvailable);
            }
        }
        public string News
        {
            get
            {
                return _news;
            }
            set
            {
                _news = value;
                NotifyPropertyChanged(() => News);
            }
        }
        public string NewClientInfo
        {
            get
            {
                return newClientInfo;
            }
            set
            {
                newClientInfo = value;
                NotifyPropertyChanged(() => NewClientInfo);
            }
        }
        public bool IsAutoStarted { get; set; }
        
        /// <summary>
        /// The three launcher flags act as a radio group over one stored string, so setting one to
        /// true changes the value the other two return, and all three must raise change
        /// notifications.
        /// </summary>
        protected void UpdateSettings()
        {
            NotifyPropertyChanged(() => SettingsWebLaunchDefault);
            NotifyPropertyChanged(() => SettingsWebLaunchDefault2);
            NotifyPropertyChanged(() => SettingsWebLaunchEdge);
        }
        public bool SettingsWebLaunchDefault
        {
            get
            {
                return Properties.Settings.Default.WebLauncher == WebLaunchEnum.Default.ToString();
            }
            // A false value is ignored, so unchecking a radio option never clears the stored
            // launcher. Only the option being checked writes and saves the setting.
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.WebLauncher = WebLaunchEnum.Default.ToString();
                    Properties.Settings.Default.Save();
                    UpdateSettings();
                }
            }
        }
        public bool SettingsWebLaunchDefault2
        {
            get
            {
                return Properties.Settings.Default.WebLauncher == WebLaunchEnum.Default2.ToString();
            }
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.WebLauncher = WebLaunchEnum.Default2.ToString();
                    Properties.Settings.Default.Save();
                    UpdateSettings();
                }
            }
        }
        public bool SettingsWebLaunchEdge
        {
            get
            {
                return Properties.Settings.Default.WebLauncher == WebLaunchEnum.Edge.ToString();
            }
            set
            {
                if (value == true)
                {
                    Properties.Settings.Default.WebLauncher = WebLaunchEnum.Edge.ToString();
                    Properties.Settings.Default.Save();
                    UpdateSettings();
                }
            }
        }
        public bool SettingsShowNotifications
        {
            get
            {
                return Properties.Settings.Default.ShowNotifications;
            }
            set
            {
                // Saved to user settings at once. SetError and SetSuccess read it each time they
                // decide whether to show a balloon tip.
                Properties.Settings.Default.ShowNotifications = value;
                Properties.Settings.Default.Save();
                NotifyPropertyChanged(() => SettingsShowNotifications);
            }
        }
        private string _title = "BB2StatsGrabber";
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                NotifyPropertyChanged(() => Title);
            }
        }
        /// <summary>
        /// The order of steps matters. The exit checks run first, then settings and config are
        /// loaded, and the timers start last, because their callbacks use config, the collections
        /// and NotifyIcon right away.
        /// </summary>
        public MainWindowViewModel()
        {
            // The whole command line is tested as a substring, so any argument that contains
            // "-install" also matches.
            if (Environment.CommandLine.Contains("-install"))
            {
                Environment.Exit(0);
                return;
            }
            else if(Environment.CommandLine.Contains("-uninstall"))
            {
                Environment.Exit(0);
                return;
            }

            // When another instance is already running, this one exits quietly and leaves the
            // existing window active.
            if(SingleInstance.ActivateIfAlreadyRunning(Application.Current.MainWindow))
            {
                Environment.Exit(0);
                return;
            }

            // Ensures the collection is non-null before the Count check used for auto-start
            // further down.
            if(Properties.Settings.Default.AutoUploadLeagues == null)
            {
                Properties.Settings.Default.AutoUploadLeagues = new System.Collections.Specialized.StringCollection();
            }

            webClient.Encoding = Encoding.UTF8;
            Messages = new ObservableCollection<FeedbackMessage>();
            
            string configFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.json");
            if (!File.Exists(configFile))
            {
                MessageBox.Show(string.Format(Properties.Resources.Error_NoConfig_format, configFile));
                Environment.Exit(1);
                return;
            }
            string configText = File.ReadAllText(configFile);
            config = SimpleJson.SimpleJson.DeserializeObject<Config>(configText);
            _leagues = new List<ReplayLeague>();
            Leagues = new ObservableCollection<ReplayLeague>();
            LeagueMap = new Dictionary<string, ReplayLeague>();
            Title = Title + " - " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Runs Upgrade on the stored user settings, then clears the flag and saves, so this
            // happens only on the first start that finds the flag set.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            NotifyIcon = new System.Windows.Forms.NotifyIcon();
            var iconRes = Application.GetResourceStream(new System.Uri("pack://application:,,,/BB2StatsGrabber;component/Resources/BB2StatsGrabberIcon.ico")).Stream;
            NotifyIcon.Icon = new System.Drawing.Icon(iconRes);
            IsAutoStarted = Environment.CommandLine.Contains("-autostart");
            // An auto-started process with no leagues marked for auto-upload has nothing to do, so
            // it exits before any timer starts.
            if(IsAutoStarted && Properties.Settings.Default.AutoUploadLeagues.Count == 0)
            {
                Environment.Exit(0);
                return;
            }

            // Due time 0 and period 60 000 ms: a search starts at once, then every minute, and
            // each one runs as a separate thread-pool work item.
            _timer = new Timer((o) => {
                ThreadPool.QueueUserWorkItem(StartSearch);
            }, null, 0, 60*1000);

            // Due time 0 and period 10 000 ms, so leagues are asked about pending work at once,
            // then every ten seconds.
            _pendingTimer = new Timer((o) => {
                ThreadPool.QueueUserWorkItem(StartPendingCheck);
            }, null, 0, 10 * 1000);
        }

        /// <summary>
        /// Asks each league to check its pending work while holding the _leagues lock. Any
        /// exception ends the loop for this tick and is reported with an empty message and the
        /// exception text as details.
        /// </summary>
        private void StartPendingCheck(Object o)
        {
            try
            {
                lock (_leagues)
                {
                    for (int n = 0; n < _leagues.Count; n++)
                    {
                        _leagues[n].CheckForPending(this);
                    }
                }
            }
            catch (Exception e)
            {
                SetError("", e);
            }
        }

        /// <summary>
        /// Works in two phases. On the first pass it loads server settings, the server's league
        /// list and the version and news checks. On every pass it scans local replay indexes and
        /// hands the matches to leagues for auto-update checks.
        /// </summary>
        private void StartSearch(Object o)
        {
            // Captured before the download below, so it stays true for this whole pass even after
            // _serverSettings has been set.
            bool first = _serverSettings == null;
            if (_serverSettings == null)
            {
                try
                {
                    SetStatus(string.Format(Properties.Resources.Progress_ContactingServer_format, config.ServerSettings));
                    string serverJson = webClient.DownloadString(config.ServerSettings);
                    _serverSettings = SimpleJson.SimpleJson.DeserializeObject<ServerSettings>(serverJson);
                    try
                    {
                        // Failure to fetch or parse the league list is swallowed, so startup goes
                        // on using local replays only.
                        LeagueList list = SimpleJson.SimpleJson.DeserializeObject<LeagueList>(webClient.DownloadString(_serverSettings.DataURL + "/leagues.json"));
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            lock (_leagues)
                            {
                                foreach (LeagueOverview lo in list.Leagues)
                                {
                                    try
                                    {
                                        // Only new league ids that have a competition name are
                                        // added, so the empty-name branch of the ternary is never
                                        // taken here. For example, LeagueName "Alpha" with
                                        // CompetitionName "Cup" gives "Alpha - Cup". The blacklist
                                        // test uses LeagueName alone.
                                        if (!LeagueMap.ContainsKey(lo.LeagueId) && !string.IsNullOrEmpty(lo.CompetitionName))
                                        {
                                            ReplayLeague league = new ReplayLeague(this, _serverSettings, lo.LeagueName + (string.IsNullOrEmpty(lo.CompetitionName) ? "" : " - " + lo.CompetitionName), _serverSettings.LeagueBlackList != null && _serverSettings.LeagueBlackList.Contains(lo.LeagueName), false);
                                            LeagueMap[lo.LeagueId] = league;
                                            _leagues.Add(league);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            SortLeagues();
                        }));

                    }
                    catch
                    {

                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // A maintenance flag shows the server's message and ends the process with
                        // exit code 1.
                        if (_serverSettings.InMaintenance)
                        {
                            MessageBox.Show(_serverSettings.MaintenanceMessage);
                            Environment.Exit(1);
                            return;
                        }
                        if (System.Version.Parse(_serverSettings.MinimumClientVersionRequired) > Assembly.GetExecutingAssembly().GetName().Version)
                        {
                            MessageBox.Show(Resources.Error_NewClientAvailable);
                            WebLauncher.Open(_serverSettings.ClientDownloadURL);
                            Environment.Exit(1);
                            return;
                        }
                        if (_serverSettings.AvailableClientVersion != null && System.Version.Parse(_serverSettings.AvailableClientVersion) > Assembly.GetExecutingAssembly().GetName().Version)
                        {
                            IsNewClientAvailable = true;
                            NewClientInfo = _serverSettings.NewClientInfo;
                        }
                        if (_serverSettings.NewsMessage != null && _serverSettings.NewsMessage != "")
                        {
                            IsNewsAvailable = true;
                            News = _serverSettings.NewsMessage;
                        }

                    }));
                }
                catch (Exception e)
                {
                    // If the settings download or deserialize throws, _serverSettings stays null,
                    // this pass ends without scanning, and the next tick tries again.
                    SetError(string.Format(Resources.Error_ContactingServerFailed_format, config.ServerSettings), e);
                    return;
                }
            }
            {
                // Replays are gathered into a local list off the UI thread and only handed to
                // leagues later, inside the dispatcher call.
                List<ReplayFileItem> gameItems = new List<ReplayFileItem>();
                try
                {
                    SetStatus(Properties.Resources.Progress_SearchingForGames);
                    // Searches Documents\BloodBowl2\Profiles and all of its subfolders for files
                    // named ReplayIndex.xml. A missing folder throws, which lands in the catch
                    // that reports Error_CannotAccessBB2Replays.
                    foreach (string file in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BloodBowl2", "Profiles"), "ReplayIndex.xml", SearchOption.AllDirectories))
                    {
                        ReplayIndex index = ReplayIndex.CreateFromString(File.ReadAllText(file));
                        foreach (MatchRecord mr in index.Matches.MatchRecord)
                        {
                            try
                            {
                                // Records with a blank league name are skipped. A record that
                                // throws is written to the console here, while a failing
                                // RowMatchRecord in the loop below is dropped without any output.
                                if (mr.LeagueName.Trim() != "")
                                {
                                    ReplayFileItem rfi = new ReplayFileItem(this, _serverSettings, mr, file, false, false);
                                    gameItems.Add(rfi);
                                }
                            }
                            catch(Exception e)
                            {
                                Console.WriteLine(mr.ReplayFileName + " : " + e.ToString());
                            }
                        }
                        foreach (RowMatchRecord mr in index.Matches.RowMatchRecord)
                        {
                            try
                            {
                                if (mr.LeagueName.Trim() != "")
                                {
                                    ReplayFileItem rfi = new ReplayFileItem(this, _serverSettings, mr, file, false, false);
                                    gameItems.Add(rfi);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    SetError(Properties.Resources.Error_CannotAccessBB2Replays, e);
                }

                // On any pass other than the first, if less than a minute has passed since
                // LastAutoUploadCheck, the scanned items are discarded. For example, a pass 45
                // seconds after the last check only posts a status message.
                if ((DateTime.Now - LastAutoUploadCheck).TotalMinutes < 1 && !first)
                {
                    SetStatus("Too early for another update check");
                    return;
                }
                // Runs on the UI thread because AddLocalReplayFileItem adds directly to the bound
                // Leagues collection.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LastAutoUploadCheck = DateTime.Now;
                    lock (_leagues)
                    {
                        foreach (ReplayFileItem item in gameItems)
                        {
                            AddLocalReplayFileItem(item);
                        }

                        try
                        {
                            SetStatus("Check for auto update");
                            for (int n = 0; n < _leagues.Count; n++)
                            {
                                // The first flag lets each league treat the startup pass
                                // differently from later passes.
                                _leagues[n].CheckForAutoUpdate(this, first);
                            }
                        }
                        catch (Exception e)
                        {
                            SetError("", e);
                        }
                        SetStatus(Properties.Resources.Progress_SearchingDone);
                    }
                    _firstSearchPerformed = true;
                    // Runs after _firstSearchPerformed is set, so the first rebuild after startup
                    // can pick the first league when none is selected.
                    SortLeagues();
                }));
            }
        }


        /// <summary>
        /// Rebuilds Leagues from _leagues. It sorts them, moves blacklisted leagues to the end,
        /// hides non-blacklisted leagues whose name does not contain the filter text (ignoring
        /// case), then restores the selection.
        /// </summary>
        private void SortLeagues()
        {
            lock (_leagues)
            {
                // remember selected league
                var league = SelectedLeague;

                List<ReplayLeague> sorted = new List<ReplayLeague>();
                foreach (ReplayLeague l in _leagues)
                {
                    sorted.Add(l);
                }
                sorted.Sort((a, b) =>
                {
                    // Sorts by the text of LastUpdatedLocalReplay in descending order, then by
                    // name in ascending order when those texts are equal. For example, if a's text
                    // is "X" and b's is "Y", the left string starts with "Y" and is greater, so a
                    // is placed after b.
                    return ((b.LastUpdatedLocalReplay.ToString() + a.LeagueName)).CompareTo(a.LastUpdatedLocalReplay.ToString() + b.LeagueName);
                });
                List<ReplayLeague> blacklisted = new List<ReplayLeague>();
                // RemoveAt shifts the later items down one place, so n is decremented to look at
                // the same index again. Blacklisted leagues are set aside before filtering, so the
                // filter never hides them.
                for (int n = 0; n < sorted.Count; n++)
                {
                    if(sorted[n].IsBlacklisted)
                    {
                        blacklisted.Add(sorted[n]);
                        sorted.RemoveAt(n);
                        n--;
                    }
                }
                for(int n = 0; n < sorted.Count; n++)
                {
                    if(!sorted[n].LeagueName.ToLower().Contains(LeagueFilterText.ToLower()))
                    {
                        sorted.RemoveAt(n);
                        n--;
                    }
                }
                foreach(ReplayLeague l in blacklisted)
                {
                    sorted.Add(l);
                }
                lock (Leagues)
                {
                    // The bound collection is cleared and refilled in place rather than replaced,
                    // so existing bindings stay attached to the same object.
                    Leagues.Clear();
                    foreach (ReplayLeague l in sorted)
                    {
                        Leagues.Add(l);
                    }
                }

                // reselect league (or the first one)
                if(Leagues.Count > 0 && league == null && _firstSearchPerformed)
                {
                    league = Leagues[0];
                }
                SelectedLeague = league;
            }
        }

        /// <summary>
        /// Sends a local replay to its league, creating the league on first sight. StartSearch
        /// calls it on the UI thread while holding the _leagues lock, because it changes _leagues,
        /// LeagueMap and Leagues.
        /// </summary>
        private void AddLocalReplayFileItem(ReplayFileItem item)
        {
            // A blank league id cannot key LeagueMap, so the item is dropped.
            if (item.LeagueId.Trim() == "")
            {
                return;
            }
            if (!LeagueMap.ContainsKey(item.LeagueId))
            {
                // The last argument is true here, where leagues built from the server list pass
                // false. The new league goes straight into Leagues, unfiltered, until the next
                // SortLeagues.
                ReplayLeague l = new ReplayLeague(this, _serverSettings, item.LeagueName, _serverSettings.LeagueBlackList != null && _serverSettings.LeagueBlackList.Contains(item.LeagueName), true);
                LeagueMap[item.LeagueId] = l;
                _leagues.Add(l);
                Leagues.Add(l);
                bool checkAutoUpload = false;
                if(Properties.Settings.Default.AutoUploadLeagues !=null)
                {
                    checkAutoUpload = Properties.Settings.Default.AutoUploadLeagues.Contains(item.LeagueId);
                }
                // Leagues marked for auto-upload fetch game info as soon as they are created,
                // without waiting to be selected.
                if (checkAutoUpload)
                {
                    l.RequestGameInfo(_serverSettings, this);
                }
                l.AddLocalFileItem(item);
            }
            else
            {
                LeagueMap[item.LeagueId].AddLocalFileItem(item);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. It adds an error entry whose details are the full
        /// exception text, or the message itself when there is no exception, selects that entry,
        /// and shows a five-second balloon when notifications are enabled.
        /// </summary>
        public void SetError(string msg, Exception e = null)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    lock (Messages)
                    {
                        FeedbackMessage fm = new FeedbackMessage(FeedbackMessageType.Error, msg, e != null ? e.ToString() : msg);
                        Messages.Add(fm);
                        SelectedMessage = fm;
                        if(Properties.Settings.Default.ShowNotifications)
                        {
                            NotifyIcon.ShowBalloonTip(5 * 1000, "BB2Stats Error", msg, System.Windows.Forms.ToolTipIcon.Error);
                        }
                    }
                }));
        }

        /// <summary>
        /// Same as SetError but with the default type and empty details, and it never shows a
        /// balloon, since it is called for every progress step.
        /// </summary>
        public void SetStatus(string msg)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                lock (Messages)
                {
                    FeedbackMessage fm = new FeedbackMessage(FeedbackMessageType.Default, msg, "");
                    Messages.Add(fm);
                    SelectedMessage = fm;
                }
            }));
        }

        /// <summary>
        /// Adds a success entry, selects it, and shows a five-second info balloon when
        /// notifications are enabled.
        /// </summary>
        public void SetSuccess(string msg)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                lock (Messages)
                {
                    FeedbackMessage fm = new FeedbackMessage(FeedbackMessageType.Success, msg, "");
                    Messages.Add(fm);
                    SelectedMessage = fm;
                    if (Properties.Settings.Default.ShowNotifications)
                    {
                        NotifyIcon.ShowBalloonTip(5 * 1000, "BB2Stats Success", msg, System.Windows.Forms.ToolTipIcon.Info);
                    }
                }
            }));
        }

        /// <summary>
        /// Sets or clears the app-wide wait cursor on the UI thread, so callers on any thread can
        /// use it.
        /// </summary>
        public void SetWait(bool wait = true)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (wait)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
            }));
        }

        /// <summary>
        /// Passes true as the third argument to force the request for the selected league. With no
        /// selection it does nothing.
        /// </summary>
        public void ForceLeagueRefresh()
        {
            if (SelectedLeague != null)
            {
                SelectedLeague.RequestGameInfo(_serverSettings, this, true);
            }
        }

        /// <summary>
        /// Marshals SortLeagues onto the UI thread, so it can be called from any thread after a
        /// league's data changes and the order may need to change.
        /// </summary>
        public void LeagueUpdated()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SortLeagues();
            }));
        }

        /// <summary>
        /// Runs on whatever thread set LeagueFilterText, which in normal use is the UI thread
        /// through binding.
        /// </summary>
        private void UpdateLeagueFilter()
        {
            SortLeagues();
        }
    }
}
