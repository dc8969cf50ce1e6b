using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Game_Save_Syncer.BackgroundJobs.interfaces;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

// The program keeps its settings and JSON stores in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameSaveSyncer.Tests
{
    /// <summary>
    /// Gives the tests their own user folders and working folder before any of the program's
    /// statics read them.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; } = Directory.CreateTempSubdirectory("gss-tests-").FullName;

        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            // GetFolderPath gives "" for a folder that does not exist.
            Directory.CreateDirectory(Path.Combine(Root, "data"));
            Directory.CreateDirectory(Path.Combine(Root, "work"));
            // The program's Windows paths are names with backslashes here; relative ones land in
            // this folder.
            Directory.SetCurrentDirectory(Path.Combine(Root, "work"));
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, true);
        }

        /// <summary>
        /// A new folder of a test's own, removed with the rest at the end.
        /// </summary>
        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The program's local application data folder, as its templates resolve it.
        /// </summary>
        public static string LocalAppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// The address of a loopback port that nothing listens on now.
        /// </summary>
        public static string FreeLoopbackUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }

        /// <summary>
        /// Sends the program's log to the returned list until Log.CloseAndFlush.
        /// </summary>
        public static List<LogEvent> CaptureLog()
        {
            var events = new LogEvents();
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(events).CreateLogger();
            return events;
        }

        private sealed class LogEvents : List<LogEvent>, ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                lock (this) Add(logEvent);
            }
        }

        /// <summary>
        /// Waits for a background job's completion event.
        /// </summary>
        public static void WaitFor(IBackgroundJob job, Action start)
        {
            using var done = new ManualResetEventSlim();
            EventHandler completed = (_, _) => done.Set();
            job.BackgroundJobCompletedEventHandler += completed;
            try
            {
                start();
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the job did not finish");
            }
            finally
            {
                job.BackgroundJobCompletedEventHandler -= completed;
            }
        }
    }
}
