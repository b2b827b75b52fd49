/*
 * Models one league's list of replay games for the UI. It merges local replay files and games from
 * the server's league JSON into one collection, keyed by file name or game id. Local files arrive
 * through AddLocalFileItem. Server games arrive through RequestGameInfo, which downloads on a
 * worker thread and then does the merge on the WPF dispatcher. After each merge Sort rebuilds the
 * ordered, text-filtered FilteredFiles view and recomputes summary flags. Blacklisting and
 * membership decide whether items may be edited, and the auto-upload choice, stored in application
 * settings by league id, lets CheckForAutoUpdate upload pending items one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BB2StatsLib;
using System.Collections.ObjectModel;
using BB2StatsLib.Helpers;
using System.IO;
using System.Net;
using SimpleJson;
using System.Xml.Serialization;
using System.Threading;
using BB2StatsGrabber.Helpers;
using System.Windows;

namespace BB2StatsGrabber
{
	public class ReplayLeague : ViewModelBase, ILeagueFeedback
	{
		private bool _isBlacklisted;
		/// <summary>
		/// Starts true, so a league counts as a verified member until told otherwise; the
		/// constructor sets it, and adding a local file sets it back to true.
		/// </summary>
		private bool _isVerifiedMember = true;

		public string LeagueName { get; set; }

		public string LeagueId { get; set; }

		/// <summary>
		/// Changing this also changes IsAvailable and IsEditEnabled, so all three are announced and
		/// every item's editing lock is recomputed.
		/// </summary>
		public bool IsBlacklisted
		{
			get { return _isBlacklisted; }
			set
			{
				_isBlacklisted = value; 
				NotifyPropertyChanged(() => IsBlacklisted); 
				NotifyPropertyChanged(() => IsAvailable); 
				NotifyPropertyChanged(() => IsEditEnabled);
				
				UpdateEditingDisabled();
			}
		}

		/// <summary>
		/// Available only once server stats have been downloaded and the league is not blacklisted;
		/// a failed download sets LeagueStats back to null.
		/// </summary>
		public bool IsAvailable { get { return !IsBlacklisted && LeagueStats != null; } }

		public bool IsEditEnabled
		{
			get { return IsAvailable && IsVerifiedMember;}
		}

		/// <summary>
		/// Recomputed by Sort: true when any item still shows its upload action.
		/// </summary>
		public bool HasUpdatedReplays { get; set; }

		/// <summary>
		/// The setter persists the choice at once; the constructor writes the backing field
		/// directly, so loading a league neither rewrites settings nor starts an upload.
		/// </summary>
		public bool IsAutoUploading
		{
			get { return _isAutoUploading;}
			set 
			{
				_isAutoUploading = value;
				NotifyPropertyChanged(() => IsAutoUploading);
				SaveAutoUpdating();
			}
		}

		public bool IsVerifiedMember
		{
			get { return _isVerifiedMember; }
			set 
			{
				_isVerifiedMember = value; 
				NotifyPropertyChanged(() => IsVerifiedMember);
				NotifyPropertyChanged(() => IsEditEnabled);
				NotifyPropertyChanged(() => IsAvailable);
				
				UpdateEditingDisabled();
			}
		}

		/// <summary>
		/// Time of the last successful download; it starts at DateTime.MinValue, so the first
		/// RequestGameInfo always passes the five-minute throttle.
		/// </summary>
		private DateTime LastReceivedServerInfo { get; set; }

		/// <summary>
		/// Newest date among items that have a local file; Sort only ever moves it forward.
		/// </summary>
		public DateTime LastUpdatedLocalReplay { get; set; }

		private bool _isAutoUploading;

		private LeagueStats LeagueStats { get; set; }

		private WebClient _webClient = new WebClient();

		public ObservableCollection<ReplayFileItem> Files { get; set; }

		public ObservableCollection<ReplayFileItem> FilteredFiles { get; set; }

		/// <summary>
		/// Keys are local file names or server game ids, so a local replay and a server game merge
		/// into one item when the file name equals the game id; all access locks Files.
		/// </summary>
		private Dictionary<String, ReplayFileItem> _filenameToItemMap = new Dictionary<string, ReplayFileItem>();
		private ServerSettings _serverSettings;
		private IFeedbackHandler _feedbackHandler;

		public RelayCommand BrowseStatsCommand { get; set; }
		public RelayCommand CreateManualGameCommand { get; set; }
		
		public ReplayLeague()
		{
			// Sets UTF-8 as the encoding DownloadString uses to decode the league JSON.
			_webClient.Encoding = Encoding.UTF8;
			LastUpdatedLocalReplay = DateTime.MinValue;
			FilteredFiles = new ObservableCollection<ReplayFileItem>();
		}

		public ReplayLeague(IFeedbackHandler feedback, ServerSettings settings, String name, bool isBlacklisted, bool verifiedMember = true)
			: this()
		{
			FilteredFiles = new ObservableCollection<ReplayFileItem>();
			_feedbackHandler = feedback;
			_serverSettings = settings;

			// Files must exist before IsBlacklisted and IsVerifiedMember are set, because their
			// setters lock Files and locking a null reference throws.
			Files = new ObservableCollection<ReplayFileItem>();
			IsBlacklisted = isBlacklisted;
			IsVerifiedMember = verifiedMember;
			// The sanitised name is the league's key in the auto-upload settings and its path
			// segment in the data and view URLs.
			LeagueId = SaneFilePath.CreateSafePath(name);

			_isAutoUploading = Properties.Settings.Default.AutoUploadLeagues != null 
							  && Properties.Settings.Default.AutoUploadLeagues.Contains(LeagueId);

			LeagueName = name;
			HasUpdatedReplays = false;
			BrowseStatsCommand = new RelayCommand(o => WebLauncher.Open(settings.ViewURL + "league.html?lid=" + LeagueId));
			CreateManualGameCommand = new RelayCommand(o => ShowCreateManualGameMenu());
		}

		/// <summary>
		/// Mirrors IsAutoUploading into the AutoUploadLeagues setting. The Contains checks keep the
		/// list free of duplicates, and only a newly added league starts a forced upload check on
		/// the thread pool. Settings are saved on every call.
		/// </summary>
		private void SaveAutoUpdating()
		{
			if (IsAutoUploading)
			{
				if (!Properties.Settings.Default.AutoUploadLeagues.Contains(LeagueId))
				{
					Properties.Settings.Default.AutoUploadLeagues.Add(LeagueId);
					ThreadPool.QueueUserWorkItem(o =>
					{
						try
						{
							CheckForAutoUpdate(_feedbackHandler, true);
						}
						catch (Exception e)
						{
							_feedbackHandler.SetError("Check for auto update error", e);
						}
					});
				}
			}
			else if (Properties.Settings.Default.AutoUploadLeagues.Contains(LeagueId))
			{
				Properties.Settings.Default.AutoUploadLeagues.Remove(LeagueId);
			}
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// ShowDialog blocks until the manual game window closes; half a second later a forced
		/// refresh reloads the server list, bypassing the five-minute throttle.
		/// </summary>
		private void ShowCreateManualGameMenu()
		{
			var window = new CreateManualGameWindow(new CreateManualGameViewModel(_serverSettings, _feedbackHandler, this));
			window.ShowDialog();

			ThreadPool.QueueUserWorkItem(o => {
				try
				{
					Thread.Sleep(500);
					RequestGameInfo(_serverSettings, _feedbackHandler, true);
				}
				catch (Exception e)
				{
					_feedbackHandler.SetError("RequestGameInfo error", e);
				} });
		}

		/// <summary>
		/// Marks an item as present on disk. If the file name is already known, for example from a
		/// server game with that id, the existing entry is reused and no duplicate row is created.
		/// The league is then treated as a verified member and re-sorted.
		/// </summary>
		public void AddLocalFileItem(ReplayFileItem item)
		{
			lock (Files)
			{
				String filename = Path.GetFileName(item.File);
				item.LeagueFeedback = this;

				if (_filenameToItemMap.ContainsKey(filename))
				{
					_filenameToItemMap[filename].LocalFileStatus = ReplayFileItemStatus.Available;
				}
				else
				{
					item.LocalFileStatus = ReplayFileItemStatus.Available;
					_filenameToItemMap[filename] = item;

					Files.Add(item);
				}
			}
			IsVerifiedMember = true;
			Sort();
		}

		/// <summary>
		/// Inserts a server game if its id is new, then refreshes the server-side flags on
		/// whichever item holds that id, including the editing lock from the league's current
		/// state.
		/// </summary>
		private void AddServerItem(LeagueGameOverview game)
		{
			lock (Files)
			{
				String filename = game.GameId;
				if (!_filenameToItemMap.ContainsKey(filename))
				{
					ReplayFileItem item = new ReplayFileItem(_feedbackHandler, _serverSettings, game, LeagueName, IsBlacklisted, IsVerifiedMember);
					item.LeagueFeedback = this;

					_filenameToItemMap[filename] = item;

					Files.Add(item);
				}

				_filenameToItemMap[filename].ServerFileStatus = ReplayFileItemStatus.Available;
				_filenameToItemMap[filename].IsManualMatch = game.IsManual;
                _filenameToItemMap[filename].IsDisabledMatch = game.IsDisabled;

				_filenameToItemMap[filename].IsEditingDisabled = IsBlacklisted || !IsVerifiedMember;
			}
		}

		/// <summary>
		/// Runs on the dispatcher because it rewrites bound collections. Items with a visible
		/// upload action come first, then regular items, then disabled matches, each group newest
		/// first. For example, dates 3, 2 and 1, with 2 disabled and 1 uploadable, give 1, 3, 2.
		/// </summary>
		private void Sort()
		{
			lock (Files)
			{
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					// Copy the items and order them newest first
					List<ReplayFileItem> files = new List<ReplayFileItem>();
					foreach (var f in Files) files.Add(f);
					files.Sort(new Comparison<ReplayFileItem>((a, b) => b.Date.CompareTo(a.Date)));

					var disabledFiles = new List<ReplayFileItem>();
					var pendingUploadFiles = new List<ReplayFileItem>();

					// Decrementing i after RemoveAt keeps the next element, which shifts into slot
					// i, from being skipped; a disabled match goes to the disabled group even if
					// it is uploadable.
					for (int i = 0; i < files.Count; i++)
					{
						ReplayFileItem f = files[i];
                        if (f.IsDisabledMatch)
                        {
                            disabledFiles.Add(f);
                            files.RemoveAt(i);
                            i--;
                        }
                        else if (f.IsUploadVisible)
						{
							pendingUploadFiles.Add(f);
							files.RemoveAt(i);
							i--;
						}
					}

                    // Add disabled files to the end
                    foreach (var f in disabledFiles)
                    {
                        files.Add(f);
                    }

					// Insert non-uploaded files at the beginning
					int placeIndex = 0;
					// Incrementing placeIndex keeps pending items in their newest-first order
					// instead of reversing them.
					foreach (var f in pendingUploadFiles)
					{
						files.Insert(placeIndex, f);
						placeIndex++;
					}

					FilteredFiles.Clear();

					HasUpdatedReplays = false;
					foreach (ReplayFileItem f in files)
					{
                        // Case-insensitive substring match on both teams, the result and the
                        // formatted date; an empty filter matches every item.
                        if (f.Team1.ToLower().Contains(GameFilterText.ToLower())
                            || f.Team2.ToLower().Contains(GameFilterText.ToLower())
                            || f.Result.ToLower().Contains(GameFilterText.ToLower())
                            || f.Date.ToString("yyyy-MM-dd HH:mm").ToLower().Contains(GameFilterText.ToLower()))
                        {
                            FilteredFiles.Add(f);
                        }
						

						// Update last local replay timestamp
						if (f.LocalFileStatus == ReplayFileItemStatus.Available
							&& f.Date > LastUpdatedLocalReplay)
						{
							LastUpdatedLocalReplay = f.Date;
						}

						HasUpdatedReplays |= f.IsUploadVisible;
					}

					String lastTeam = "";
					DateTime lastDate = DateTime.MaxValue;

					// Flags a game as a probable disconnect when the next newer game has the same
					// Team1/Team2 pair and started less than two hours later. For example,
					// same-team games at 20:00 and 18:30 mark the 18:30 one (1.5 hours apart). The
					// newest game is compared with an empty team string and is never flagged.
					foreach (var file in Files.OrderByDescending(f => f.Date))
					{
						var team = file.Team1 + "/" + file.Team2;
						file.IsProbablyDisconnectedGame = team.Equals(lastTeam) 
									&& (lastDate - file.Date).TotalHours < 2;
						lastTeam = team;
						lastDate = file.Date;
					}

					_feedbackHandler.LeagueUpdated();
				}));
			}
		}

		/// <summary>
		/// Skipped for blacklisted leagues and, unless forceRequest is set, within five minutes of
		/// the last successful download; a call at 10:03 after a download at 10:00 returns at once.
		/// The download runs on the thread pool while the main window shows a wait cursor.
		/// </summary>
		public void RequestGameInfo(ServerSettings settings, IFeedbackHandler feedback, bool forceRequest = false)
		{
			if (IsBlacklisted) return;

			if ((DateTime.Now - LastReceivedServerInfo).TotalMinutes < 5 && !forceRequest)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(o =>
			{
				try
				{
					Application.Current.Dispatcher.Invoke(new Action(() => { 
						Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;    
					}));
					string response = _webClient.DownloadString(settings.DataURL + LeagueId + "/leaguefull.json");
					LeagueStats = SimpleJson.SimpleJson.DeserializeObject<LeagueStats>(response);
					LastReceivedServerInfo = DateTime.Now;
					Application.Current.Dispatcher.Invoke(new Action(() => {
					try
					{
						lock (Files)
						{
							// Every item is first marked absent on the server, so games missing
							// from the new feed stay NotAvailable after the merge below.
							foreach (var file in Files)
							{
								file.ServerFileStatus = ReplayFileItemStatus.NotAvailable;
							}
						}

						// Does what it needs to do and then sorts the items
						if (LeagueStats != null && LeagueStats.Matches != null)
						{
							foreach (LeagueGameOverview m in LeagueStats.Matches)
							{
								AddServerItem(m);
							}
						}

						

						// This is a time when we know the statuses of the replay items
						// Because we just wrote them effectively
						// Sort will make sure all available stuff is correct
						Sort();
						// Runs after the merge and sort, so auto-upload sees the refreshed server
						// statuses.
						CheckForAutoUpdate(feedback);
					}
					catch (Exception)
					{
						feedback.SetStatus(string.Format(Properties.Resources.Error_DownloadingLeagueOverviewFailed_format, LeagueName));
						LeagueStats = null;
						lock (Files)
						{
							foreach (var file in Files)
							{
								file.ServerFileStatus = ReplayFileItemStatus.NotAvailable;
							}
						}
					}
						Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;   
					}));
				}
				catch (Exception ex)
				{
					// A failed download or parse drops the stats and marks every item absent from
					// the server. Auto-upload still gets a chance to run, and then the IsAvailable
					// change is announced.
					feedback.SetStatus(string.Format(Properties.Resources.Error_DownloadingLeagueOverviewFailed_format, LeagueName));
					LeagueStats = null;

					try
					{
						lock (Files)
						{
							foreach (var file in Files)
							{
								file.ServerFileStatus = ReplayFileItemStatus.NotAvailable;
							}
						}
						CheckForAutoUpdate(feedback, false);
					}
					catch (Exception)
					{
						feedback.SetStatus(string.Format(Properties.Resources.Error_AutoUploadFailed_format, ex));
						LeagueStats = null;
					}
					NotifyPropertyChanged(() => IsAvailable);
				}
			}
			);
		}

		/// <summary>
		/// Queues one thread-pool status check for each item that is currently pending.
		/// </summary>
		public void CheckForPending(IFeedbackHandler feedback)
		{
			try
			{
				lock (this)
				{
					for (var i = 0; i < Files.Count; i++)
					{
						ReplayFileItem file = Files[i];

						if (file.IsPending)
						{
							ThreadPool.QueueUserWorkItem(o =>
							{
								file.CheckPendingStatus();
							});
						}
					}

				}
			}
			catch (Exception ex)
			{
				feedback.SetError("Error checking pending games", ex);
			}
		}

		/// <summary>
		/// Does nothing for blacklisted leagues or leagues not set to auto-upload. Otherwise a
		/// worker uploads visible items one at a time, two seconds apart. The run ends when a full
		/// pass finds nothing to upload or an upload fails.
		/// </summary>
		public void CheckForAutoUpdate(IFeedbackHandler feedback, Boolean force = false)
		{
			try
			{
				lock (this)
				{
					if (IsBlacklisted)
					{
						_feedbackHandler.SetStatus("League is blacklisted");
						return;
					}
					if (!IsAutoUploading) return;

					ThreadPool.QueueUserWorkItem(o => {
						try
						{
							for (int i = 0; i < Files.Count; i++)
							{
								ReplayFileItem file = Files[i];

								if (file.IsUploadVisible)
								{
									if (!file.Upload())
									{ //Next ones will probably fail too
										break; 
									}
									Thread.Sleep(2000);

									// Setting i to -1 lets the loop increment restart the scan at
									// index 0 after every successful upload.
									i = -1;
								}
							}
						}
						catch (Exception ex)
						{
							feedback.SetStatus(string.Format(Properties.Resources.Error_AutoUploadFailed_format, ex));
						}
					});
				}
			}
			catch (Exception ex)
			{
				feedback.SetStatus(string.Format(Properties.Resources.Error_AutoUploadFailed_format, ex));
				LeagueStats = null;
			}
		}
		
		/// <summary>
		/// Called back by an item: re-sorts, then after a half-second pause on the calling thread
		/// requests server data, subject to the five-minute throttle.
		/// </summary>
		public void LeagueItemUpdated(ReplayFileItem item)
		{
			Sort();
			try
			{
				Thread.Sleep(500);
				RequestGameInfo(_serverSettings, _feedbackHandler, false);
			}
			catch (Exception e)
			{
				_feedbackHandler.SetError("RequestGameInfo error", e);
			}
		}

		/// <summary>
		/// Editing is locked when the league is blacklisted or the user is not a verified member.
		/// </summary>
		private void UpdateEditingDisabled()
		{
			lock (Files)
			{
				foreach (var file in Files)
				{
					file.IsEditingDisabled = IsBlacklisted || !IsVerifiedMember;
				}
			}
		}

		private String _gameFilterText = "";
		/// <summary>
		/// Each change re-runs Sort, which rebuilds FilteredFiles with the new filter text.
		/// </summary>
		public string GameFilterText
		{
			get { return _gameFilterText; }
			set
			{
				_gameFilterText = value;
				NotifyPropertyChanged(() => GameFilterText);
				UpdateGameFilter();
			}
		}

		private void UpdateGameFilter()
		{
			Sort();
		}
	}
}
