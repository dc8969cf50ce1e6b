using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Game_Save_Syncer.Properties;
using Game_Save_Syncer.QuartzJobs;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Serilog;

namespace Game_Save_Syncer.BackgroundJobs
{
    /// <summary>
    /// Wraps one Quartz scheduler that holds at most one backup job and one restore job, each on a
    /// cron trigger read from settings.
    /// </summary>
    public sealed class CronRunnerBackgroundJob: ICronRunnerBackgroundJob
    {
        /// <summary>
        /// The scheduler in charge of all quartz jobs.
        /// </summary>
        protected IScheduler Scheduler { get; private set; }

        /// <summary>
        /// The start is not awaited, so the constructor returns before the scheduler exists, and
        /// any call to Scheduler in that window finds it null. A start that fails, such as on a
        /// malformed schedule, is logged.
        /// </summary>
        public CronRunnerBackgroundJob() 
        {
            if (Settings.Default.ScheduleBackups)
                this.StartBackupScheduler().ContinueWith(t => Log.Error($"Could not schedule backups: {t.Exception.InnerException.Message}"), TaskContinuationOptions.OnlyOnFaulted);
            if (Settings.Default.ScheduleRestores)
                this.StartRestoreScheduler().ContinueWith(t => Log.Error($"Could not schedule restores: {t.Exception.InnerException.Message}"), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Starts the backup scheduler
        /// </summary>
        public async Task StartBackupScheduler()
        {
            // construct a scheduler factory
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler
            IScheduler sched = await schedFact.GetScheduler(CancellationToken.None);
            // The backup and restore start methods both overwrite this field. StdSchedulerFactory
            // hands back its default named scheduler, so both calls reach the same instance.
            this.Scheduler = sched;

            // A scheduler that has been shut down cannot be started again by Quartz, so after
            // ShutdownScheduler this Start call will fail rather than revive it.
            if (this.Scheduler.InStandbyMode || this.Scheduler.IsShutdown || !this.Scheduler.IsStarted)
                await this.Scheduler.Start(CancellationToken.None);

            // Scheduling the same job key twice throws in Quartz, so calling this method again
            // without clearing jobs first fails.
            await AddBackupCronJob(Settings.Default.CronJobScheduleString);
        }

        /// <summary>
        /// Adds a new cron job to the scheduler.
        /// Cron jobs need to be in a specific format.
        /// To create a cron job you can go to https://crontab.cronhub.io/
        /// And make sure to select Quartz from the interactive settings button in the top right corner.
        /// </summary>        
        public async Task AddBackupCronJob(string cronjob)
        {
            // An empty schedule turns off scheduled backups and only logs a warning; it does not
            // throw.
            if (string.IsNullOrWhiteSpace(cronjob)) 
            {
                Log.Warning("Please select a valid schedule in the settings to perform schedule backups");
                return;
            }

            // define the job and tie it to our backup job class
            IJobDetail job = JobBuilder.Create<QuartzBackupBackgroundJob>()
                .WithIdentity("QuartzBackupBackgroundJob", "QuartzBackgroundJobGroup")
                .Build();

            // Build a trigger that will ru on the desired time
            ITrigger trigger = new CronTriggerImpl("QuartzBackupBackgroundTrigger", "QuartzBackupBackgroundTriggerGroup", cronjob);

            // The CronTriggerImpl constructor parses the expression, so a malformed Quartz cron
            // string throws there, before this call.
            await Scheduler.ScheduleJob(job, trigger, CancellationToken.None);            
        }

        /// <summary>
        /// Same steps as StartBackupScheduler, but for the restore job and the restore schedule
        /// setting.
        /// </summary>
        public async Task StartRestoreScheduler()
        {
            // construct a scheduler factory
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler
            IScheduler sched = await schedFact.GetScheduler(CancellationToken.None);
            this.Scheduler = sched;

            if (this.Scheduler.InStandbyMode || this.Scheduler.IsShutdown || !this.Scheduler.IsStarted)
                await this.Scheduler.Start(CancellationToken.None);

            await AddRestoreCronJob(Settings.Default.CronJobRestoreScheduleString);
        }

        /// <summary>
        /// The restore job shares a job group with the backup job but has its own name. That lets
        /// ClearSpecificJobs remove either one alone.
        /// </summary>
        public async Task AddRestoreCronJob(string cronjob)
        {
            if (String.IsNullOrWhiteSpace(cronjob))
            {
                Log.Warning("Please select a valid schedule in the settings to perform schedule restores");
                return;
            }

            // define the job and tie it to our restore job class
            IJobDetail job = JobBuilder.Create<QuartzRestoreBackgroundJob>()
                .WithIdentity("QuartzRestoreBackgroundJob", "QuartzBackgroundJobGroup")                
                .Build();
        
            // Build a trigger that will run on the desired time
            ITrigger trigger = new CronTriggerImpl("QuartzRestoreBackgroundTrigger", "QuartzBackupBackgroundTriggerGroup", cronjob);
        
            // Tell quartz to schedule this job and trigger
            await Scheduler.ScheduleJob(job, trigger, CancellationToken.None);
        }

        public async Task ShutdownScheduler()
        {
            await this.Scheduler.Shutdown(CancellationToken.None);
        }

        /// <summary>
        /// Remove all Jobs from the scheduler.
        /// </summary>
        public async Task ClearAllJobs()
        {
            var jobGroupNames = await this.Scheduler.GetJobGroupNames();
            // Clear removes every job, trigger and calendar from the scheduler. It is skipped when
            // no job groups exist.
            if (jobGroupNames != null && jobGroupNames.Count >= 1)
                await this.Scheduler.Clear();
        }

        /// <summary>
        /// Removes a job from the Quartz Scheduler.
        /// </summary>
        public async Task ClearSpecificJobs(string name, string group)
        {
            // stop the job
            if (await this.Scheduler.DeleteJob(new JobKey(name, group)))
                Log.Information("Job " + name + " stopped succesfully");
            else
                Log.Error("Could not stop job " + name);
        }

    }
}
