/*
 * View model for the window that enters a game by hand. The parameterless constructor fills the
 * choice lists: the previous and current year, months 1–12, days 1–31 and scores 0–16. It also
 * defaults the entry to today with a 0-0 score and creates a fresh GUID-based game id. The league
 * constructor chains to it, keeps the feedback handler, server settings and league for Apply, and
 * gathers the distinct team names from the league's files. Apply checks the two team names, builds
 * a manual ReplayFileItem, makes it uploadable, uploads it and requests a league refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BB2StatsLib.Helpers;

namespace BB2StatsGrabber
{
    public class CreateManualGameViewModel
    {
        public string HomeTeamName      { get; set; }

        public string HomeTeamScore     { get; set; }

        public string AwayTeamName      { get; set; }

        public string AwayTeamScore     { get; set; }

        public string Year              { get; set; }

        public string Month             { get; set; }

        public string Day               { get; set; }

        public string GameID            { get; set; }

        public List<string> YearItems   { get; set; }

        public List<string> MonthItems  { get; set; }

        public List<string> DayItems    { get; set; }

        public List<string> TeamNames   { get; set; }

        public List<string> ScoreList   { get; set; }

        public Helpers.RelayCommand ApplyCommand
        {
            get;
            set;
        }

        public Helpers.RelayCommand CancelCommand
        {
            get;
            set;
        }

        public CreateManualGameViewModel()
        {
            // Both commands expect the window as their command parameter and close it when they
            // finish.
            ApplyCommand = new Helpers.RelayCommand(o => Apply(o as CreateManualGameWindow));
            CancelCommand = new Helpers.RelayCommand(o => Cancel(o as CreateManualGameWindow));

                DateTime dt = DateTime.Now;

                // The id becomes the manual item's File and gid. Upload writes its stats as this
                // id plus ".json" in the temp folder.
                GameID = SaneFilePath.CreateSafePath(Guid.NewGuid().ToString()) + ".manual";
                YearItems = new List<string>();
                MonthItems = new List<string>();
                DayItems = new List<string>();
                ScoreList = new List<string>();

                // The upper bound is exclusive, so for current year Y the list holds exactly two
                // entries, Y-1 and Y.
                for (int i=dt.Year-1; i<(dt.Year+1); i++)
                {
                    YearItems.Add(""+i);
                }

                for (int i = 0; i < 12; i++)
                {
                    MonthItems.Add("" + (i+1));
                }

                // Every month offers 31 days here; Apply clamps the chosen day to the real month
                // length.
                for (int i = 0; i < 31; i++)
                {
                    DayItems.Add("" + (i + 1));
                }

                for (int i = 0; i < 17; i++)
                {
                    ScoreList.Add("" + i);
                }

                // Built with string concatenation, so there are no leading zeros, which matches
                // the list entries above (for example "7", not "07").
                Year = "" + dt.Year;
                Month = "" + dt.Month;
                Day = "" + dt.Day;

                HomeTeamScore = "0";
                AwayTeamScore = "0";
                HomeTeamName = "";
                AwayTeamName = "";
        }

        /// <summary>
        /// this() runs first, so the lists and defaults exist before the team names are collected.
        /// </summary>
        public CreateManualGameViewModel(ServerSettings settings, IFeedbackHandler handler, ReplayLeague league): this()
        {
            _feedback = handler;
            _serverSettings = settings;
            _league = league;

            TeamNames = new List<string>();

            // Each name from either side of every league file is added once. The list is then
            // sorted alphabetically for the drop-downs.
            foreach (ReplayFileItem item in league.Files)
            {
                if (!TeamNames.Contains(item.Team1))
                {
                    TeamNames.Add(item.Team1);
                }

                if (!TeamNames.Contains(item.Team2))
                {
                    TeamNames.Add(item.Team2);
                }
            }

            TeamNames.Sort();
        }

        void Apply(CreateManualGameWindow win)
        {
            try
            {
                // This is checked before the empty-name test, so two empty names report the "same
                // team" error. Both checks return before win.Close, so the window stays open for
                // correction.
                if (HomeTeamName == AwayTeamName)
                {
                    MessageBox.Show(Properties.Resources.Error_HomeAndAwayTeamCannotBeSame);
                    return;
                }

                if (HomeTeamName.Trim() == "" || AwayTeamName.Trim() == "")
                {
                    MessageBox.Show(Properties.Resources.Error_TeamNameCannotBeEmpty);
                    return;
                }

                // The day is clamped with DaysInMonth. For example, Month "2" with Day "31" in a
                // non-leap year gives day 28. Year, month and scores are parsed from the list
                // strings.
                ReplayFileItem game = new ReplayFileItem(
                    _feedback,
                    _serverSettings,
                    _league.LeagueName,
                    GameID,
                    new DateTime(int.Parse(Year), int.Parse(Month),Math.Min(int.Parse(Day), DateTime.DaysInMonth(int.Parse(Year), int.Parse(Month)))), // Format: year, month, day
                    HomeTeamName,
                    int.Parse(HomeTeamScore),
                    AwayTeamName,
                    int.Parse(AwayTeamScore));

                // Try to force this to be enabled
                game.IsEditingDisabled = false;
                // Upload refuses unless IsUploadVisible is true. That needs editing enabled, the
                // match not disabled, the server status NotAvailable and the local status
                // Available. A new item starts with editing disabled.
                game.IsDisabledMatch = false;
                game.ServerFileStatus = ReplayFileItemStatus.NotAvailable;
                game.LocalFileStatus = ReplayFileItemStatus.Available;

                // upload the game
                game.Upload();

                // Called without checking the value Upload returns.
                _feedback.ForceLeagueRefresh();
            }
            catch (Exception e)
            {
                // The handler is null when the parameterless constructor was used.
                if (_feedback != null)
                {
                    _feedback.SetError(Properties.Resources.Error_FailedToUploadReplay, e);
                }
            }
            // Reached after a successful upload or a caught exception. The validation failures
            // above have already returned.
            win.Close();
        }

        void Cancel(CreateManualGameWindow win)
        {
            win.Close();
        }

        /// <summary>
        /// Assigned only by the league constructor.
        /// </summary>
        private IFeedbackHandler _feedback;
        private ServerSettings _serverSettings;
        private ReplayLeague _league;
    }
}
