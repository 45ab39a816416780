/*
 * Builds an Application Insights client from the telemetry settings and program configuration,
 * then forwards events, traces and exceptions to it. Start creates the client on a worker task and
 * only then publishes it under m_lock. Track, Flush and Stop take the same lock, so a send never
 * overlaps with the client being replaced or cleared. Track drops calls while no client exists or
 * while the settings are disabled. After Stop clears the client, calls are dropped until Start
 * runs again.
 */
using Common.SuiteTools;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Common.Telemetry
{
    /// <summary>
    /// Chooses which client call Track makes. Exception is the only kind that also merges
    /// exception.Data into the properties and flushes at once.
    /// </summary>
    public enum TelemetryType
    {
        Event,
        Trace,
        Exception
    }

    /// <summary>
    /// Base class for sending our telemetry to Azure using AppInsights.
    /// </summary>
    public class TelemetryBase : IDisposable
    {
        /// <summary>
        /// Our AppInsights tracking...
        /// </summary>
        private TelemetryClient m_telemetry;
        /// <summary>
        /// Source of the machine, program, company and release-channel values stamped onto the
        /// client context.
        /// </summary>
        private readonly Interfaces.Configuration.IConfiguration m_configuration;
        private readonly Config.Suite.TelemetrySettings m_settings;
        private readonly object m_lock = new object();
        /// <summary>
        /// Catches a nested Track on the same thread. Other threads already wait on m_lock, which a
        /// thread can re-enter, so only same-thread re-entry reaches this flag.
        /// </summary>
        private bool m_inTracking;

        public TelemetryBase(Interfaces.Configuration.IConfiguration configuration, Config.Suite.TelemetrySettings settings = null)
        {
            m_configuration = configuration;
            // With no settings passed in, the shared suite settings are used, so IsEnabled follows
            // them live.
            m_settings = settings ?? SuiteProps.GetSetting<Config.Suite.TelemetrySettings>();
        }

        /// <summary>
        /// Returns true if telemetry is enabled in the telemetry settings.
        /// </summary>

        private bool IsEnabled => m_settings.IsEnabled;

        /// <summary>
        /// Create the AppInsights client...
        /// </summary>
        private TelemetryClient CreateAppInsightsClient()
        {
            try
            {
                // The four settings values are joined into one semicolon-separated connection
                // string.
                var configuration = new TelemetryConfiguration
                {
                    ConnectionString = $"InstrumentationKey={m_settings.InstrumentationKey};" 
                                     + $"IngestionEndpoint={m_settings.IngestionEndpoint};"
                                     + $"LiveEndpoint={m_settings.LiveEndpoint};"
                                     + $"ApplicationId={m_settings.ApplicationId}",

                    DisableOfflineStorage = m_settings.DisableOfflineStorage,
                    SamplingRatio = 1.0f
                };

                var telemetry = new TelemetryClient(configuration);
                telemetry.Context.User.Id = m_configuration.MachineGuid.ToString();
                // The user-name hash is cast to uint so a negative hash prints without a sign; for
                // example, -1 becomes "4294967295".
                telemetry.Context.User.AuthenticatedUserId = ((uint)System.Environment.UserName.GetHashCode()).ToString();
                telemetry.Context.Component.Version = Assembly.GetEntryAssembly().GetName().Version.ToString();
                // Location can be empty for an entry assembly that was not loaded from a file, so
                // BuildTime is only added when there is a path to read.
                if (!string.IsNullOrEmpty(Assembly.GetEntryAssembly()?.Location))
                {
                    telemetry.Context.GlobalProperties.Add("BuildTime", File.GetLastWriteTime(Assembly.GetEntryAssembly().Location).ToString());
                }

                // Our session ID
                telemetry.Context.Session.Id = $"{m_configuration.ProgramKey}-{Guid.NewGuid()}";
                // Company name and program key are joined with no separator.
                telemetry.Context.Cloud.RoleInstance = $"{m_configuration.CompanyName}{m_configuration.ProgramKey}";

                // ReleaseChannel is added as a global property only when a channel is set.
                if (m_configuration.ReleaseChannel != Interfaces.Enums.ReleaseChannel.None)
                {
                    telemetry.Context.GlobalProperties.Add("ReleaseChannel", m_configuration.ReleaseChannel.ToString());
                }
                telemetry.Context.Device.OperatingSystem = RuntimeInformation.OSDescription.ToString();
                telemetry.Context.Device.Type = RuntimeInformation.OSArchitecture.ToString();

                return telemetry;
            }
            catch (Exception e)
            {
                // On any setup failure, null is returned and m_telemetry stays null, so every
                // later Track call returns without sending.
                SuiteTools.ErrorLogger.Log(nameof(Telemetry), e);
            }
            return null;
        }

        /// <summary>
        /// Track provided tracking information. This will call the respective App Insights APIs.
        /// </summary>
        public void Track(TelemetryType type, string key="", IDictionary<string, string> properties = null, Exception exception = null)
        {
            lock (m_lock)
            {
                // Don't sent the data if we don't have App Insights installed and ready... or if we are disabled.
                var telemetry = m_telemetry;
                // Copying the field inside the lock keeps the client reference stable for the
                // whole call, even if Stop clears the field afterwards.
                if (telemetry == null || !IsEnabled)
                {
                    return;
                }

                try
                {
                    if (m_inTracking)
                    {
                        return;
                    }

                    m_inTracking = true;

                    switch (type)
                    {
                        case Telemetry.TelemetryType.Event:
                            telemetry.TrackEvent(key, properties);
                            break;

                        case Telemetry.TelemetryType.Exception:
                            if (exception != null)
                            {
                                // Each non-null Data key is copied into properties and overwrites
                                // a caller entry with the same name. Values go through
                                // ArgConversion, and a null result is stored as an empty string. A
                                // dictionary passed in by the caller is modified in place.
                                if (exception.Data?.Count > 0)
                                {
                                    if (properties == null)
                                    {
                                        properties = new Dictionary<string, string>();
                                    }

                                    foreach (System.Collections.DictionaryEntry entry in exception.Data)
                                    {
                                        if (entry.Key != null)
                                        {
                                            properties[entry.Key.ToString()] = TelemetryControl.ArgConversion(entry.Value) ?? string.Empty;
                                        }
                                    }
                                }
                            }
                            telemetry.TrackException(exception, properties);
                            // Flush takes m_lock again on the thread that already holds it, which
                            // the lock allows, so exceptions are sent right away instead of
                            // waiting for a batch.
                            Flush();
                            break;

                        case Telemetry.TelemetryType.Trace:
                            telemetry.TrackTrace(key, Microsoft.ApplicationInsights.DataContracts.SeverityLevel.Information, properties);
                            break;
                    }
                }
                catch (Exception e)
                {
                    ErrorLogger.Log(nameof(Telemetry), e);
                    // The failure is also reported through the same client as a wrapped exception.
                    // If that report throws too, it is ignored so Track never throws.
                    try
                    {
                        Exception ex = new Exception($"Telemetry internal exception: {e.Message}", e);
                        telemetry.TrackException(ex);
                    }
                    catch { }
                }
                finally
                {
                    // Cleared in finally so a failed send does not block every later Track call.
                    m_inTracking = false;
                }
            }
        }

        /// <summary>
        /// Start the telemtry client. This operation will take place on another thread because starting up the
        /// TelemetryClient appears to block any thread it is starting on.
        /// </summary>
        internal async Task Start()
        {
            // The client is built outside the lock, so Track calls are not held up while it is
            // being constructed. Only the assignment is locked.
            await Task.Run(() =>
                           {
                               TelemetryClient telemetry = CreateAppInsightsClient();
                               lock (m_lock)
                               {
                                   m_telemetry = telemetry;
                               }
                           });
        }

        internal void Stop()
        {
            lock (m_lock)
            {
                // Flushing before the reference is dropped sends whatever the client has already
                // buffered.
                Flush();
                m_telemetry = null;
            }
        }

        internal void Flush()
        {
            lock (m_lock)
            {
                var telemetry = m_telemetry;
                telemetry?.Flush();
            }
        }

        /// <summary>
        /// The client is not released here; Stop is what flushes it and drops the reference.
        /// </summary>
        public void Dispose()
        {
            // No work required...
        }
    }
}
