/*
 * Tests MaintenanceMode against a local HTTP server that the static constructor starts once and
 * points MAINTENANCEMODEURL at. Each test calls Serve to set the body, status and delay that
 * Answer returns next, then drives CheckMaintenanceAsync or InMaitenance and checks the static
 * state and the request count. The server settings and MaintenanceMode's state are static and
 * shared, so each test first primes a known answer.
 */
using syberia.Helpers;
using syberia.MaintenanceModeChecker;
using syberia.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace syberia.Tests
{
    // MaintenanceMode is static: its tests stay in this one class so that they run one after another.
    public class MaintenanceModeTests
    {
        /// <summary>
        /// Shared by every request: the body, status and delay set by Serve, plus a count of
        /// requests received.
        /// </summary>
        private static string _body;
        private static int _status;
        private static int _delayMs;
        private static int _requests;

        static MaintenanceModeTests()
        {
            // Port 0 makes the OS pick a free port; the probe is stopped at once so the
            // HttpListener can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Set before any test runs, so every check reaches this server.
            Constants.MAINTENANCEMODEURL = $"http://127.0.0.1:{port}/maintenance.json";
            Task.Run(async () =>
            {
                while (true)
                {
                    // Each request is answered without being awaited, so a delayed answer does not
                    // hold back the next one.
                    _ = Answer(await listener.GetContextAsync());
                }
            });
        }

        private static async Task Answer(HttpListenerContext context)
        {
            // Counted on arrival, before the delay, so a request the client stops waiting for
            // still counts.
            Interlocked.Increment(ref _requests);
            await Task.Delay(_delayMs);
            context.Response.StatusCode = _status;
            var bytes = Encoding.UTF8.GetBytes(_body);
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void Serve(bool isActive, DateTime? starts, int status = 200, int delayMs = 0)
        {
            _body = JsonConvert.SerializeObject(new MaintenanceModeResponse { ApplicationName = "App", IsActive = isActive, MaintenanceStarts = starts });
            _status = status;
            _delayMs = delayMs;
        }

        [Fact]
        public async Task ActiveAnswerIsReadAndAskedForOnEveryCall()
        {
            // A start five minutes in the past makes an active answer; the test then expects
            // InMaitenance to send exactly one more request.
            Serve(true, DateTime.Now.AddMinutes(-5));
            await MaintenanceMode.CheckMaintenanceAsync();
            Assert.Equal("App", MaintenanceMode.Maintenance.ApplicationName);
            Assert.True(MaintenanceMode.Maintenance.IsActive);
            Assert.True(MaintenanceMode.IsInMaintenance);
            var requests = _requests;
            Assert.True(await MaintenanceMode.InMaitenance());
            Assert.Equal(requests + 1, _requests);
        }

        [Fact]
        public async Task InactiveAnswerIsReusedInsideItsWindow()
        {
            // Inactive with a start an hour ahead; the test expects both InMaitenance calls to
            // send no new request.
            Serve(false, DateTime.Now.AddHours(1));
            await MaintenanceMode.CheckMaintenanceAsync();
            var requests = _requests;
            Assert.False(await MaintenanceMode.InMaitenance());
            Assert.True(MaintenanceMode.HadResponse);
            Assert.True(MaintenanceMode.DidExecute);
            Assert.False(await MaintenanceMode.InMaitenance());
            Assert.Equal(requests, _requests);
        }

        [Fact]
        public async Task FailuresReachNoCallerAndAreTrackedWithTheUserMasked()
        {
            Serve(false, DateTime.Now.AddHours(1));
            await MaintenanceMode.CheckMaintenanceAsync();
            var earlier = MaintenanceMode.Maintenance;
            var error = Console.Error;
            var tracked = new StringWriter();
            // Captured because the analytics stub writes each tracked event to standard error.
            Console.SetError(tracked);
            AppSession.CurrentUser = "alice";
            // A 500 must leave the earlier record in place and track an event with the masked
            // user: "alice" gives "a****".
            Serve(true, DateTime.Now, status: 500);
            await MaintenanceMode.CheckMaintenanceAsync();
            Assert.Same(earlier, MaintenanceMode.Maintenance);
            Assert.True(MaintenanceMode.DidExecute);
            Assert.Contains("User=a****", tracked.ToString());

            // An answer without a start throws after it is kept, while nobody is signed in.
            AppSession.CurrentUser = null;
            Serve(true, null);
            await MaintenanceMode.CheckMaintenanceAsync();
            Console.SetError(error);
            Assert.True(MaintenanceMode.IsInMaintenance);
        }

        [Fact]
        public async Task SlowServiceLosesTheRace()
        {
            Serve(false, DateTime.Now.AddHours(1));
            await MaintenanceMode.CheckMaintenanceAsync();
            var earlier = MaintenanceMode.Maintenance;
            // The three-second delay is expected to outlast the check's wait, so the earlier
            // record must stay.
            Serve(true, DateTime.Now, delayMs: 3000);
            await MaintenanceMode.CheckMaintenanceAsync();
            Assert.Same(earlier, MaintenanceMode.Maintenance);
        }
    }
}
