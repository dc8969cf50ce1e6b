/*
 * Tests Quartz cron scheduling and the REST controller against a separate server process. Both
 * read the static Settings.Default, so each test sets what it needs before building the runner or
 * calling the controller, and resets flags and license afterward.
 */
using Game_Save_Syncer.BackgroundJobs;
using Game_Save_Syncer.GameSaveSyncerRestAPI;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.Utilities;
using GameSaveSyncerCore.Models;
using Quartz;
using Quartz.Impl;
using Serilog;
using Serilog.Events;
using Xunit;

namespace GameSaveSyncer.Tests
{
    public class ScheduleAndServerTests
    {
        [Fact]
        public async Task SchedulesUseTheGivenExpressionsAndClearingOneKeepsTheOther()
        {
            // With both flags off and an empty backup expression, no backup job is expected once
            // the schedulers start.
            Settings.Default.ScheduleBackups = false;
            Settings.Default.ScheduleRestores = false;
            Settings.Default.CronJobScheduleString = "";
            Settings.Default.CronJobRestoreScheduleString = "0 0 3 * * ?";
            var cronRunner = new CronRunnerBackgroundJob();
            await cronRunner.StartBackupScheduler();
            await cronRunner.StartRestoreScheduler();
            // The assertions hold only if this default scheduler is the one the cron runner uses.
            var scheduler = await new StdSchedulerFactory().GetScheduler();
            var jobKey = new JobKey("QuartzBackupBackgroundJob", "QuartzBackgroundJobGroup");
            try
            {
                Assert.False(await scheduler.CheckExists(jobKey));

                await cronRunner.AddBackupCronJob("0 0 12 * * ?");
                var trigger = Assert.IsAssignableFrom<ICronTrigger>(Assert.Single(await scheduler.GetTriggersOfJob(jobKey)));
                Assert.Equal("0 0 12 * * ?", trigger.CronExpressionString);

                // Clearing by name and group must remove only the backup job. The restore job in
                // the same group stays, and the scheduler keeps running for the re-add.
                await cronRunner.ClearSpecificJobs("QuartzBackupBackgroundJob", "QuartzBackgroundJobGroup");
                Assert.False(await scheduler.CheckExists(jobKey));
                Assert.True(await scheduler.CheckExists(new JobKey("QuartzRestoreBackgroundJob", "QuartzBackgroundJobGroup")));

                await cronRunner.AddBackupCronJob("0 30 6 * * ?");
                trigger = Assert.IsAssignableFrom<ICronTrigger>(Assert.Single(await scheduler.GetTriggersOfJob(jobKey)));
                Assert.Equal("0 30 6 * * ?", trigger.CronExpressionString);
                Assert.False(scheduler.IsShutdown);
            }
            finally
            {
                await cronRunner.ShutdownScheduler();
            }
        }

        [Fact]
        public async Task AMalformedScheduleAtStartIsLogged()
        {
            Settings.Default.ScheduleBackups = true;
            Settings.Default.CronJobScheduleString = "every day at noon";
            // Capture starts before the runner is built because the constructor alone is expected
            // to log an error for this expression.
            var log = TestEnvironment.CaptureLog();
            var cronRunner = new CronRunnerBackgroundJob();
            try
            {
                // The error may arrive on another thread, so this polls for up to 30 seconds and
                // locks the list, as the sink does on each add.
                Assert.True(SpinWait.SpinUntil(() => { lock (log) return log.Any(e => e.Level == LogEventLevel.Error); }, TimeSpan.FromSeconds(30)), "nothing was logged");
            }
            finally
            {
                // Resetting the flag and ending capture keeps later tests from scheduling backups
                // or logging here.
                Settings.Default.ScheduleBackups = false;
                Log.CloseAndFlush();
                await cronRunner.ShutdownScheduler();
            }
        }

        [Fact]
        public async Task ServerStandInStoresAGameAndRefusesEveryKey()
        {
            using var server = new ServerProcess();
            Settings.Default.GameSaveSyncerServerUrl = server.BaseUrl;

            var added = await GameSaveSyncerRestAPIController.AddGame(new Game
            {
                Name = "Served Game",
                GameSaveLocations = { new GameSaveLocation { SaveLocation = "%APPDATA%\\Served", Platform = Platform.Windows }, new GameSaveLocation { SaveLocation = "%LOCALAPPDATA%\\Served", Platform = Platform.WindowsPcSteam } }
            });
            Assert.NotEqual(0, added!.Id);

            // A minimum date and empty key are expected to return every stored game, here only the
            // one added.
            var game = Assert.Single(await GameSaveSyncerRestAPIController.GetWindowsGames(DateTime.MinValue, ""));
            Assert.Equal(added.Id, game.Id);
            Assert.Equal(new[] { "%APPDATA%\\Served", "%LOCALAPPDATA%\\Served" }, game.GameSaveLocations.Select(l => l.SaveLocation).Order());
            Assert.All(game.GameSaveLocations, l => Assert.Equal(game.Id, l.GameID));

            // With a key, no games come back, and the license check leaves MyLicense null.
            Assert.Empty(await GameSaveSyncerRestAPIController.GetWindowsGames(DateTime.MinValue, "SOME-KEY"));
            Settings.Default.License = "SOME-KEY";
            LicenseStatus.CheckLicense();
            Assert.Null(LicenseStatus.MyLicense);
            Settings.Default.License = "";
        }
    }
}
