using Game_Save_Syncer.BackgroundJobs.interfaces;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Game_Save_Syncer.QuartzJobs
{
    /// <summary>
    /// The scheduled backup: starts the program's backup job.
    /// </summary>
    public class QuartzBackupBackgroundJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            App.ServiceProvider.GetService<IBackupBackgroundJob>().StartBackup();
            return Task.CompletedTask;
        }
    }
}
