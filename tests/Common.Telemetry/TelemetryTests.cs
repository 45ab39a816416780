/*
 * Tests the telemetry control against an HTTP listener on the loopback address. The tests cover
 * sends gated by the enabled setting, timed events, the upgrade report, and the per-key hash store
 * kept in Data/tm.dat under the test folder. The constructor gives each test a fresh folder,
 * configuration and settings, sets process-wide environment variables and ensures an entry
 * assembly exists; Dispose undoes them. Tests start the control through StartControl, send, call
 * Flush and then poll the listener with WaitUntil, because bodies reach it asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.SuiteTools;
using Common.Telemetry;
using Seldavex.MvvmTools.Services;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.CommonTelemetry
{
    /// <summary>
    /// The telemetry settings point the ingestion and live endpoints at a listener on 127.0.0.1, which
    /// stands for the telemetry service and keeps what the client posts. The client library also asks
    /// the cloud VM metadata address when a client is built: the proxy variables point that request
    /// at the same listener, which refuses it, so nothing leaves the machine.
    /// </summary>
    public class TelemetryTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance; the store file tm.dat that the tests seed and read lives in
        /// its Data subfolder.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "Telemetry_" + Guid.NewGuid().ToString("N"));
        private readonly LocalIngestion m_ingestion = new LocalIngestion();
        private readonly FakeConfiguration m_configuration;
        private readonly TelemetrySettings m_settings;
        /// <summary>
        /// Set by StartControl or directly by a test, and disposed in Dispose when present.
        /// </summary>
        private TelemetryControl m_control;

        public TelemetryTests()
        {
            // Runs before anything builds a client, so an entry assembly is in place when the
            // version is read.
            EnsureEntryAssembly();
            // The library's own usage reports, which go to fixed hosts, are turned off.
            SetEnvironment("true", "APPLICATIONINSIGHTS_STATSBEAT_DISABLED", "APPLICATIONINSIGHTS_SDKSTATS_DISABLED");
            // Requests sent through the proxy land on the same listener.
            SetEnvironment(m_ingestion.Url, "http_proxy");
            // Loopback is excluded from the proxy, so posts to the configured endpoints reach the
            // listener directly.
            SetEnvironment("127.0.0.1,localhost", "no_proxy");
            Directory.CreateDirectory(Path.Combine(m_dir, "Data"));
            Directory.CreateDirectory(Path.Combine(m_dir, "Logs"));
            m_configuration = new FakeConfiguration(m_dir);
            SuiteProps.Configuration = m_configuration;
            SeldavexServiceProvider.Register<IConfiguration>(m_configuration);
            // A random instrumentation key per test, with both endpoints on the listener.
            // IsEnabled keeps its default, under which the timed-event and upgrade tests expect
            // sends.
            m_settings = new TelemetrySettings
            {
                InstrumentationKey = Guid.NewGuid().ToString(),
                IngestionEndpoint = m_ingestion.Url,
                LiveEndpoint = m_ingestion.Url,
                ApplicationId = "test",
            };
        }

        public void Dispose()
        {
            // The control is disposed before the listener closes and the folder is deleted.
            m_control?.Dispose();
            SeldavexServiceProvider.UnRegister<ITelemetryControl>();
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            SuiteProps.Configuration = null;
            // The variables apply to the whole process, so they are removed here to keep them from
            // later tests.
            SetEnvironment(null, "APPLICATIONINSIGHTS_STATSBEAT_DISABLED", "APPLICATIONINSIGHTS_SDKSTATS_DISABLED", "http_proxy", "no_proxy");
            m_ingestion.Dispose();
            Directory.Delete(m_dir, true);
        }

        internal static void SetEnvironment(string value, params string[] names)
        {
            foreach (var name in names)
            {
                // A null value removes the named variable from the process environment.
                Environment.SetEnvironmentVariable(name, value);
            }
        }

        /// <summary>
        /// The client takes the program's version from the entry assembly, which the test domain lacks:
        /// a small program with version 3.4.5.6 is run once in it and stands for the Studio.
        /// </summary>
        internal static void EnsureEntryAssembly()
        {
            // Once an entry assembly exists, nothing else is done.
            if (Assembly.GetEntryAssembly() != null)
            {
                return;
            }
            var folder = Path.Combine(Path.GetTempPath(), "TelemetryEntry_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var name = new AssemblyName("StudioStandIn") { Version = new Version(3, 4, 5, 6) };
            // AssemblyBuilderAccess.Save allows the dynamic assembly to be written to disk, which
            // is needed because ExecuteAssembly runs a file.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            var type = builder.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            // Main only returns; running it is all that matters.
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            builder.SetEntryPoint(main);
            builder.Save(name.Name + ".exe");
            // Executing the file in the current domain makes it the domain's entry assembly; the
            // temporary folder is removed afterwards.
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(folder, name.Name + ".exe"));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Keeps the control in m_control for Dispose, and returns only once IsStarted is true, so
        /// tests never send before the client exists.
        /// </summary>
        private TelemetryControl StartControl()
        {
            m_control = new TelemetryControl(m_configuration, m_settings);
            m_control.Start();
            WaitUntil(() => m_control.IsStarted);
            return m_control;
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            // Polls every 50 ms for up to 30 seconds; the final assert makes a timeout fail the
            // test instead of passing silently.
            var end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public void NothingIsSentWhileTelemetryIsOffInSettings()
        {
            // Start builds the client whatever the setting says; the setting is checked on each send.
            m_settings.IsEnabled = false;
            var tc = StartControl();
            tc.Event("WhileOff", "action", "value");
            tc.Exception(new InvalidOperationException("failure while off"));
            // The final negative assert relies on these items having been dropped while telemetry
            // was off, not merely delayed.
            tc.Flush();

            m_settings.IsEnabled = true;
            tc.Event("WhileOn", "action", "value");
            tc.Flush();
            // Waiting for WhileOn also gives any earlier items time to arrive, which gives the
            // final DoesNotContain its meaning.
            WaitUntil(() => m_ingestion.Received.Any(b => b.Contains("WhileOn")));

            // Turning it off again stops the control.
            m_settings.IsEnabled = false;
            // Setting IsEnabled to false stops the control at once, with no call to Stop.
            Assert.False(tc.IsStarted);
            tc.Exception(new InvalidOperationException("failure after off"));
            Assert.DoesNotContain(m_ingestion.Received, b => b.Contains("WhileOff") || b.Contains("failure while off") || b.Contains("failure after off"));
        }

        [Fact]
        public void TimedEventEndsTheNewestOpenMatchAndDropsCancelledOrShortOnes()
        {
            var tc = StartControl();

            tc.EventStart("Measure", "first");
            tc.EventStart("Measure", "second");
            // Cancelling by the value "second" leaves "first" open, and the EventEnd below, which
            // names no value, closes that one.
            tc.EventCancel("Measure", "second");
            tc.EventStart("Short");
            // A one-hour minimum makes this event too short, so it is not sent.
            tc.EventEnd("Short", minDuration: TimeSpan.FromHours(1));
            tc.EventEnd("Measure", args: new Dictionary<string, object> { { "Result", 42 } });
            tc.Flush();

            WaitUntil(() => m_ingestion.Received.Any(b => b.Contains("\"Measure\"")));
            // Single also checks that the Measure event is sent exactly once.
            var measure = m_ingestion.Received.Single(b => b.Contains("\"Measure\""));
            Assert.Contains("first", measure);
            Assert.DoesNotContain("second", measure);
            Assert.Contains("42", measure);
            Assert.Contains("\"Duration\"", measure);
            Assert.DoesNotContain(m_ingestion.Received, b => b.Contains("\"Short\""));
        }

        [Fact]
        public void AnUpgradeIsReportedWithTheOldAndNewBuildAndThenStored()
        {
            var oldBuild = Guid.NewGuid();
            var store = Path.Combine(m_dir, "Data", "tm.dat");
            // Seeds the store with an older build id and version, so the control sees a build
            // change on start.
            File.WriteAllText(store, $"{{\"BuildId\":\"{oldBuild}\",\"Version\":\"1.5\"}}");

            var tc = StartControl();
            tc.Flush();

            WaitUntil(() => m_ingestion.Received.Any(b => b.Contains("TestProgramUpdated")));
            var upgrade = m_ingestion.Received.First(b => b.Contains("TestProgramUpdated"));
            Assert.Contains(oldBuild.ToString(), upgrade);
            Assert.Contains(m_configuration.BuildId.ToString(), upgrade);
            tc.Stop();
            // Stop writes the current build id back to the store.
            Assert.Contains(m_configuration.BuildId.ToString(), File.ReadAllText(store));
        }

        [Fact]
        public void StoredHashesOlderThanTwoWeeksAreForgottenOnLoad()
        {
            var store = Path.Combine(m_dir, "Data", "tm.dat");
            // Times use the round-trip "o" format; one entry is 20 days old and one is 1 day old,
            // both with hash 7.
            File.WriteAllText(store, "{\"Hashes\":{"
                + $"\"Old\":{{\"Hash\":7,\"Time\":\"{DateTime.Now.AddDays(-20):o}\"}},"
                + $"\"Recent\":{{\"Hash\":7,\"Time\":\"{DateTime.Now.AddDays(-1):o}\"}}}}}}");

            // The control is never started here; the hash checks work without Start.
            m_control = new TelemetryControl(m_configuration, m_settings);

            // CheckHash is true when the key holds that hash. Otherwise it returns false and
            // stores the new value, as the second "Old" call shows, and a different value (8) is
            // false again. ClearHash then removes the key.
            Assert.True(m_control.CheckHash("Recent", 7));
            Assert.False(m_control.CheckHash("Old", 7));
            Assert.True(m_control.CheckHash("Old", 7));
            Assert.False(m_control.CheckHash("Old", 8));
            m_control.ClearHash("Recent");
            Assert.False(m_control.CheckHash("Recent", 7));
        }
    }

    /// <summary>
    /// An HTTP listener on 127.0.0.1 that accepts every post and keeps its (unzipped) body; other
    /// requests are answered 404.
    /// </summary>
    internal sealed class LocalIngestion : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<string> m_received = new List<string>();

        public LocalIngestion()
        {
            // Binding to port 0 lets the system pick a free port, which is read and released for
            // the HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in a slash; the same string becomes the endpoint in
            // the settings.
            Url = $"http://127.0.0.1:{port}/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            // A background thread, so a listener left running does not keep the process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>
        /// Returns a copy taken under the lock, so tests can enumerate it while the serving thread
        /// adds bodies.
        /// </summary>
        public IList<string> Received { get { lock (m_received) { return m_received.ToList(); } } }

        private void Serve()
        {
            try
            {
                while (m_listener.IsListening)
                {
                    // Blocks until a request arrives; requests are handled one at a time.
                    var context = m_listener.GetContext();
                    if (context.Request.HttpMethod != "POST")
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        continue;
                    }
                    Stream body = context.Request.InputStream;
                    // Bodies marked as gzip are unzipped before reading, so tests can search plain
                    // text.
                    if (string.Equals(context.Request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                    {
                        body = new GZipStream(body, CompressionMode.Decompress);
                    }
                    string text;
                    using (var reader = new StreamReader(body, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }
                    lock (m_received)
                    {
                        // Each post is stored as one string, so several items flushed together end
                        // up in the same entry.
                        m_received.Add(text);
                    }
                    // Counts non-empty lines as items (a body "a\nb\n" gives 2) and reports every
                    // one of them accepted with no errors.
                    var count = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
                    var answer = Encoding.UTF8.GetBytes($"{{\"itemsReceived\":{count},\"itemsAccepted\":{count},\"errors\":[]}}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) when (!m_listener.IsListening)
            {
            }
        }

        /// <summary>
        /// Closing stops listening, so the blocked GetContext throws; Serve swallows that exception
        /// only once IsListening is false, and its loop ends.
        /// </summary>
        public void Dispose() => m_listener.Close();
    }
}
