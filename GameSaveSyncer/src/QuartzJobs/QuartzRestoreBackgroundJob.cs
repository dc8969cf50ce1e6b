using Game_Save_Syncer.BackgroundJobs.interfaces;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Game_Save_Syncer.QuartzJobs
{
    /// <summary>
    /// The scheduled restore: starts the program's restore job.
    /// </summary>
    public class QuartzRestoreBackgroundJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            App.ServiceProvider.GetService<IRestoreGamesBackgroundJob>().StartJob();
            return Task.CompletedTask;
        }
    }
}
