/*
 * Contract for a background job exposing a single start entry point.
 */
namespace Game_Save_Syncer.BackgroundJobs.interfaces
{
    public interface IProcessExitedBackgroundJob
    {
        public void StartBackgroundWorker();
    }
}
