using System.Diagnostics;
using System.Text;

namespace GameSaveSyncer.Tests
{
    /// <summary>
    /// Starts the built server stand-in (stubs/GameSaveSyncerServer, same configuration as the tests)
    /// on a free loopback port with a fresh SQLite file, waits until it answers, and kills it on Dispose.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
#if DEBUG
        private const string Configuration = "Debug";
#else
        private const string Configuration = "Release";
#endif
        private readonly Process _process;
        private readonly StringBuilder _output = new();
        private readonly string _folder = Directory.CreateTempSubdirectory("gss-server-").FullName;

        public string BaseUrl { get; }
        public string DatabasePath { get; }

        public ServerProcess()
        {
            var dll = Path.Combine(RepoRoot(), "stubs", "GameSaveSyncerServer", "bin", Configuration, "net10.0", "GameSaveSyncerServer.dll");
            if (!File.Exists(dll))
                throw new FileNotFoundException("Build the server stand-in first (the solution build does).", dll);

            BaseUrl = TestEnvironment.FreeLoopbackUrl();
            DatabasePath = Path.Combine(_folder, "catalogue.sqlite");

            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = Path.GetDirectoryName(dll)!,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var arg in new[] { dll, "--urls", BaseUrl, "--Database", DatabasePath })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start)!;
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    client.GetAsync(BaseUrl + "/Games/GetWindowsGames").GetAwaiter().GetResult().Dispose();
                    return;
                }
                catch (Exception) when (!_process.HasExited && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    var output = Output;
                    Dispose();
                    throw new InvalidOperationException($"The server stand-in did not answer at {BaseUrl}: {ex.Message}\n{output}");
                }
            }
        }

        /// <summary>What the server wrote to stdout and stderr so far.</summary>
        public string Output { get { lock (_output) return _output.ToString(); } }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                    _process.Kill(entireProcessTree: true);
                _process.WaitForExit(10_000);
            }
            catch (InvalidOperationException) { }
            _process.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static string RepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "GameSaveSyncer.sln")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("GameSaveSyncer.sln not found above " + AppContext.BaseDirectory);
        }
    }
}
