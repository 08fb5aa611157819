/*
 * Tests that launch MonitorService.exe under mono-service and judge it only by what it leaves on
 * disk: the services/WebServer status file and the day's log. WhileRunning starts the process,
 * runs one check and then kills it, while WaitFor polls a condition until a deadline.
 * AssertLogGains notes the log length before launch, so only text written during that run can
 * match.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace MonitorService.Tests
{
    // Starts the service as the README does, under mono-service in the output folder; the tests
    // share app.config, services/ and the log, so they stay in one class.
    public class MonitorTests
    {
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string WebServer = Path.Combine(Dir, "services", "WebServer");
        private static readonly string Log = Path.Combine(Dir, "MonitorServicelog", DateTime.Now.ToString("yyyy-MM-dd") + ".Log");

        private static void WhileRunning(Action check)
        {
            // Removes the lock file named by -l, so a copy left by an earlier killed run is not in
            // place at launch.
            File.Delete(Path.Combine(Dir, "monitor.lock"));
            var start = new ProcessStartInfo("mono", "mono-service.exe -l:monitor.lock MonitorService.exe")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var service = Process.Start(start);
            try
            {
                check();
            }
            finally
            {
                // Killing in finally stops a failed assertion from leaving the service running
                // into the next test.
                service.Kill();
            }
        }

        private static string ReadLog()
        {
            return File.Exists(Log) ? File.ReadAllText(Log) : "";
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // With seconds 20 the condition is checked about every 200 ms, roughly a hundred
            // times.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                if (condition()) return true;
            }
            // A final check after the deadline still counts a condition that came true during the
            // last sleep.
            return condition();
        }

        private static void AssertLogGains(string text, int seconds)
        {
            var before = ReadLog().Length;
            // The failure message is only the log text added since launch.
            WhileRunning(() => Assert.True(WaitFor(() => ReadLog().Substring(before).Contains(text), seconds), ReadLog().Substring(before)));
        }

        [Fact]
        public void StartsTheWatchedServiceOnlyWhenStopped()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(WebServer));
            File.WriteAllText(WebServer, "StartPending");
            WhileRunning(() =>
            {
                // The first check runs ten seconds after start and leaves a pending service alone.
                Thread.Sleep(12000);
                Assert.Equal("StartPending", File.ReadAllText(WebServer));
                File.WriteAllText(WebServer, "Stopped");
                Assert.True(WaitFor(() => File.ReadAllText(WebServer) == "Running", 20));
            });
        }

        [Fact]
        public void LogsAWatchedServiceThatIsNotInstalled()
        {
            File.Delete(WebServer);
            // Without the file, the stub's Refresh throws InvalidOperationException with this
            // message, which the log should then contain.
            AssertLogGains("System.InvalidOperationException: Service WebServer was not found", 20);
        }

        [Fact]
        public void LogsAStartErrorWhenAppConfigNamesNoService()
        {
            var appConfig = Path.Combine(Dir, "app.config");
            var shipped = File.ReadAllText(appConfig);
            // An empty configuration names no watched service.
            File.WriteAllText(appConfig, "<configuration />");
            try
            {
                AssertLogGains("starterror:", 10);
            }
            finally
            {
                File.WriteAllText(appConfig, shipped);
            }
        }
    }
}
