using System;
using System.IO;
using System.Threading;
using BB2StatsLib;
using BB2StatsLib.Helpers;
using Xunit;

namespace BB2StatsGrabber.Tests
{
    public class UploadJobTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;
        private readonly RecordingFeedback _feedback = new RecordingFeedback();

        public UploadJobTests(ServerFixture server)
        {
            _server = server;
        }

        // as CreateManualGameViewModel.Apply builds it
        private ReplayFileItem ManualGame(string league)
        {
            // The GUID keeps its dashes through CreateSafePath. The ".manual" suffix is what makes
            // the server mark the game IsManual.
            var game = new ReplayFileItem(_feedback, _server.Settings, league, SaneFilePath.CreateSafePath(Guid.NewGuid().ToString()) + ".manual",
                new DateTime(2026, 12, 1), "Orcs", 2, "Elves", 1);
            game.IsEditingDisabled = false;
            game.IsDisabledMatch = false;
            // The game is not on the server but is present locally, which is the state an upload
            // starts from.
            game.ServerFileStatus = ReplayFileItemStatus.NotAvailable;
            game.LocalFileStatus = ReplayFileItemStatus.Available;
            return game;
        }

        [Fact]
        public void ManualGameIsUploadedAndPending()
        {
            ReplayFileItem item = ManualGame(ServerFixture.League);

            Assert.True(item.Upload());

            LeagueGameOverview game = _server.Game(item.LeagueId, item.File);
            Assert.Equal("Orcs", game.HomeTeam);
            Assert.Equal("Elves", game.AwayTeam);
            Assert.Equal(2, game.HomeTeamScore);
            Assert.Equal(1, game.AwayTeamScore);
            // The server keeps the date as text, so this checks the client's date format as well.
            Assert.Equal("2026-12-01", game.Date);
            Assert.True(game.IsManual);
            Assert.False(game.IsDisabled);
            // A successful upload leaves the item Pending, not Available. Only CheckPendingStatus
            // moves it on.
            Assert.Equal(ReplayFileItemStatus.Pending, item.ServerFileStatus);
            Assert.Empty(_feedback.Errors);
        }

        [Fact]
        public void ReplayAndItsStatsAreUploaded()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string replayFile = Replays.Write(folder, "Replay_2026-11-30_21-40-05", Replays.FinishedRow);

            // as the MatchRecord constructor sets it up, for a league whose games the server knows
            ReplayFileItem item = ManualGame(ServerFixture.League);
            // Clearing IsManualMatch and pointing File at a .bbrz turns the item into a replay
            // game. Its server id is then the replay's file name.
            item.IsManualMatch = false;
            item.File = replayFile;

            Assert.True(item.Upload());

            LeagueGameOverview game = _server.Game(item.LeagueId, "Replay_2026-11-30_21-40-05.bbrz");
            Assert.Equal("Orcs", game.HomeTeam);
            // The time comes from the replay's Finished value, which shows the stats were built
            // from the replay and not from the item's own date.
            Assert.Equal("21:40:05", game.Time);
            Assert.False(game.IsManual);
            // A replay upload also stores the .bbrz itself in the league folder, beside the game's
            // JSON.
            Assert.True(File.Exists(Path.Combine(_server.Data, item.LeagueId, "Replay_2026-11-30_21-40-05.bbrz")));
            Assert.Equal(ReplayFileItemStatus.Pending, item.ServerFileStatus);
        }

        [Fact]
        public void UploadToAnUnknownLeagueIsDenied()
        {
            // The league id becomes "Nowhere_-_Cup". The server has no such league and answers
            // "ERROR: unknown league …", which the item must report as exactly one error.
            ReplayFileItem item = ManualGame("Nowhere - Cup");

            Assert.False(item.Upload());

            Assert.Contains("ERROR: unknown league Nowhere_-_Cup", Assert.Single(_feedback.Errors));
            // A refused upload must leave the status unchanged.
            Assert.Equal(ReplayFileItemStatus.NotAvailable, item.ServerFileStatus);
        }

        [Fact]
        public void DisablingAGameReachesTheServer()
        {
            ReplayFileItem item = ManualGame(ServerFixture.League);
            Assert.True(item.Upload());

            // The test waits for IsUploading to clear, checking up to 100 times every 100 ms,
            // about 10 s in all, before it checks both sides.
            item.EnableDisable();
            for (int n = 0; n < 100 && item.IsUploading; n++)
            {
                Thread.Sleep(100);
            }

            Assert.True(item.IsDisabledMatch);
            Assert.True(_server.Game(item.LeagueId, item.File).IsDisabled);
            Assert.Empty(_feedback.Errors);
        }

        [Fact]
        public void ChosenLeagueIsAutoUploaded()
        {
            var league = new ReplayLeague(_feedback, _server.Settings, ServerFixture.League, false);
            ReplayFileItem item = ManualGame(ServerFixture.League);
            league.Files.Add(item);

            // off, then on, whatever the saved setting holds
            league.IsAutoUploading = false;
            league.IsAutoUploading = true;
            for (int n = 0; n < 100 && _server.Game(item.LeagueId, item.File) == null; n++)
            {
                Thread.Sleep(100);
            }

            Assert.NotNull(_server.Game(item.LeagueId, item.File));
            Assert.Empty(_feedback.Errors);
        }

        [Fact]
        public void PendingGameBecomesAvailableOnceTheServerShowsIt()
        {
            ReplayFileItem item = ManualGame(ServerFixture.League);
            // While the server does not have the game, CheckPendingStatus must leave it Pending.
            item.ServerFileStatus = ReplayFileItemStatus.Pending;
            item.CheckPendingStatus();
            Assert.Equal(ReplayFileItemStatus.Pending, item.ServerFileStatus);

            item.ServerFileStatus = ReplayFileItemStatus.NotAvailable;
            Assert.True(item.Upload());
            // After the upload the server lists the game, so the check moves it to Available and
            // reports exactly one success.
            item.CheckPendingStatus();

            Assert.Equal(ReplayFileItemStatus.Available, item.ServerFileStatus);
            Assert.Single(_feedback.Successes);
        }
    }
}
