/*
 * Runs the Studio's private StartTelemetry step through reflection against a Studio started by
 * StudioStart. It checks that telemetry starts only when enabled in the settings, and that a help
 * command and a logged error reach a local ingestion listener. The constructor disables the SDK
 * statistics variables and sets http_proxy to the listener's address, with loopback addresses
 * listed in no_proxy. Dispose undoes this: it unregisters and disposes the telemetry control,
 * clears the two App statics, stops the Studio and removes the variables.
 */
using System;
using System.Linq;
using System.Reflection;
using Common.Config.Suite;
using Common.Interfaces.Core.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using Tests.Shims;
using Xunit;

namespace Tests.CommonTelemetry
{
    /// <summary>
    /// The running Studio's telemetry: Main's StartTelemetry step on the Studio's configuration
    /// (a private step of App, run as Main runs it), whose service is the local listener of the
    /// telemetry tests.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class StudioTelemetryTests : IDisposable
    {
        private static readonly Type App = typeof(SelviTix.Studio.App);
        private readonly LocalIngestion m_ingestion = new LocalIngestion();
        private readonly StudioStart m_studio = new StudioStart();

        public StudioTelemetryTests()
        {
            TelemetryTests.EnsureEntryAssembly();
            TelemetryTests.SetEnvironment("true", "APPLICATIONINSIGHTS_STATSBEAT_DISABLED", "APPLICATIONINSIGHTS_SDKSTATS_DISABLED");
            // Requests to other hosts go through the listener as a proxy, while requests to the
            // loopback addresses skip the proxy.
            TelemetryTests.SetEnvironment(m_ingestion.Url, "http_proxy");
            TelemetryTests.SetEnvironment("127.0.0.1,localhost", "no_proxy");
        }

        public void Dispose()
        {
            (SeldavexServiceProvider.UnRegister<ITelemetryControl>() as IDisposable)?.Dispose();
            // Both statics are nulled so that the next test in the collection starts App with no
            // leftover control or configuration.
            foreach (var field in new[] { "m_telemetryControl", "m_configuration" })
                App.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            m_studio.Dispose();
            TelemetryTests.SetEnvironment(null, "APPLICATIONINSIGHTS_STATSBEAT_DISABLED", "APPLICATIONINSIGHTS_SDKSTATS_DISABLED", "http_proxy", "no_proxy");
            m_ingestion.Dispose();
        }

        private void StartTelemetry()
        {
            // StartTelemetry reads the configuration from this private static, so it has to be set
            // before the method is invoked.
            App.GetField("m_configuration", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, m_studio.Configuration);
            App.GetMethod("StartTelemetry", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void TelemetryStartsOnlyWhenOnAndTheHelpButtonsPageAndLoggedErrorsReachIt()
        {
            var main = m_studio.Start();
            var settings = m_studio.Configuration.SettingsManager.GetSetting<TelemetrySettings>();
            settings.IsEnabled = false;
            // Telemetry turned off leaves the main view model without a telemetry control.
            StartTelemetry();
            Assert.Null(main.TelemetryControl);

            settings.IsEnabled = true;
            // A fresh key, with both endpoints pointed at the local listener and a test
            // application ID.
            settings.InstrumentationKey = Guid.NewGuid().ToString();
            settings.IngestionEndpoint = settings.LiveEndpoint = m_ingestion.Url;
            settings.ApplicationId = "test";
            StartTelemetry();
            var telemetry = main.TelemetryControl;
            // The control starts in the background, so the test waits for IsStarted before raising
            // any events.
            TelemetryTests.WaitUntil(() => telemetry.IsStarted);

            // The main window's "?" button, and an error the program logs.
            main.ShowHelpCommand.Execute(null);
            ErrorLogger.Log("Job", new InvalidOperationException("disk full"), "while saving");
            // Flush sends the buffered items now instead of at the next send interval.
            telemetry.Flush();

            // Received batches are searched as raw text until both the Help event and the logged
            // exception have arrived.
            TelemetryTests.WaitUntil(() => m_ingestion.Received.Any(b => b.Contains("\"Help\"")) && m_ingestion.Received.Any(b => b.Contains("disk full")));
            // Exactly one batch may hold the Help event, and it must name the screen and carry the
            // version string.
            var help = m_ingestion.Received.Single(b => b.Contains("\"Help\""));
            Assert.Contains("MainScreen", help);
            Assert.Contains("3.4.5.6", help);
            var exception = m_ingestion.Received.First(b => b.Contains("disk full"));
            // The exception item keeps the message logged with it and a logTag field.
            Assert.Contains("while saving", exception);
            Assert.Contains("logTag", exception);
        }
    }
}
