/*
 * Runs the AnalyticsServer stub as a child process for the test collection and gathers the reports
 * it prints. Tests can stop and restart the process on the same URL with Stop and Start, then poll
 * Received, WaitFor or Until. The report and exception lists are locked because output and
 * exceptions arrive on other threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonLibrary.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZenveTor.Tests
{
    /// <summary>
    /// Starts stubs/AnalyticsServer on a free loopback port, points ZENVETOR_URL at it, and then
    /// starts the library once with ReportAppLaunch, as a program does. The reports the server
    /// prints, and what reaches ExceptionAction, are kept for the tests.
    /// </summary>
    public sealed class ReportServer : IDisposable
    {
        /// <summary>
        /// The ip entry clashes with the library's own u.ip, which the tests expect to win; plan
        /// has no clash and is added.
        /// </summary>
        public static readonly Dictionary<string, object> UserAngle = new Dictionary<string, object> { ["plan"] = "pro", ["ip"] = "from UserAngle" };
        public readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>
        /// What the calls made before ReportAppLaunch threw, if anything; they must post nothing.
        /// </summary>
        public readonly Exception BeforeLaunch;
        private readonly List<JObject> reports = new List<JObject>();
        private readonly string url;
        private Process process;

        public ReportServer()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // server process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Set before the server starts and before any report call.
            Environment.SetEnvironmentVariable("ZENVETOR_URL", url);
            Start();
            ZenveTorManager.ExceptionAction = e => { lock (Exceptions) Exceptions.Add(e); };
            BeforeLaunch = Record.Exception(() =>
            {
                ZenveTorManager.ReportTracking("BeforeLaunch");
                ZenveTorManager.ReportyCustomPropertyTracking("BeforeLaunch", "v");
                ZenveTorManager.ReportyParamesTracking("BeforeLaunch", "yes", "menu");
                ZenveTorManager.ReportEnterVip("BeforeLaunch", true, true);
                ZenveTorManager.ReportLoginTrack("BeforeLaunch", "ok", "", "menu");
                ZenveTorManager.ReportPurchase(default, 1, "CNY", "BeforeLaunch", "o", true, "BeforeLaunch");
                ZenveTorManager.SpecialCustomEventTrack("BeforeLaunch", "BeforeLaunch");
                ZenveTorManager.TrackCustomEventReport("BeforeLaunch", "l", "a");
                ZenveTorManager.ReportException(new Exception("BeforeLaunch"));
            });
            // These launch times come back as first_install and last_update in the launch report.
            ZenveTorManager.ReportAppLaunch("TestApp 资料", "2.1.0", DataServicesPlatform.MicrosoftStore, 1700000000, 1700086400, false, UserAngle);
        }

        public void Start()
        {
            var listening = new ManualResetEventSlim();
            process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", "AnalyticsServer.dll --urls " + url)
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                }
            };
            process.OutputDataReceived += (s, e) =>
            {
                // The stub writes each report as one line starting with {; the host's Now
                // listening on line is not hidden by the stub's Microsoft.AspNetCore filter, so it
                // signals readiness. Data is null when the stream ends.
                if (e.Data != null && e.Data.StartsWith("{"))
                    lock (reports) reports.Add(JObject.Parse(e.Data));
                else if (e.Data != null && e.Data.Contains("Now listening on"))
                    listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), "the server did not start");
        }

        public void Stop()
        {
            // Waiting for exit frees the port before Start binds it again at the same URL.
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>
        /// The reports received so far that match.
        /// </summary>
        public List<JObject> Received(Func<JObject, bool> match)
        {
            lock (reports) return reports.Where(match).ToList();
        }

        /// <summary>
        /// Waits a bounded time for the background sender until count reports that match have
        /// reached the server.
        /// </summary>
        public List<JObject> WaitFor(Func<JObject, bool> match, int count = 1)
        {
            // The list is read again after the wait, so it may hold more than count matches.
            Until(() => Received(match).Count >= count, "the report did not reach the server");
            return Received(match);
        }

        public static void Until(Func<bool> condition, string failure)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // The condition is checked before the deadline, so a condition already true returns at
            // once; the test fails only after a check that still fails past 30 seconds.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, failure);
                Thread.Sleep(50);
            }
        }

        public void Dispose() => Stop();
    }

    /// <summary>
    /// xUnit creates one ReportServer for every class in this collection and disposes it at the
    /// end; tests in one collection do not run in parallel.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ReportServer> { }
}
