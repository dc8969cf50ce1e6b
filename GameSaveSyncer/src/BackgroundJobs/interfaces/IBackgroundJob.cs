/*
 * Common contract for background jobs: a busy check and a completion event.
 */
using System;

namespace Game_Save_Syncer.BackgroundJobs.interfaces
{
    public interface IBackgroundJob
    {
        bool IsJobRunning();
        event EventHandler BackgroundJobCompletedEventHandler;
    }
}
