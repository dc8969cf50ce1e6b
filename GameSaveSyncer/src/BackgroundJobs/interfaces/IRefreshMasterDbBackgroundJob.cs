/*
 * Contract for a background job exposing a single StartJob entry point.
 */
namespace Game_Save_Syncer.BackgroundJobs.interfaces
{
    public interface IRefreshMasterDbBackgroundJob
    {
        public void StartJob();
    }
}
