/*
 * Schedules backup and restore runs from cron expression strings, with async start and shutdown
 * and clearing of all jobs or named jobs.
 */
using System.Threading.Tasks;

namespace Game_Save_Syncer.BackgroundJobs.interfaces
{
    public interface ICronRunnerBackgroundJob
    {

        Task AddBackupCronJob(string cronjob);
        Task ClearAllJobs();

        Task StartBackupScheduler();

        Task ShutdownScheduler();

        Task ClearSpecificJobs(string name, string group);

        Task AddRestoreCronJob(string cronjob);

        Task StartRestoreScheduler();


    }
}
