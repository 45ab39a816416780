/*
 * Checks for program updates and exposes the result to bindings. The constructor reads its
 * settings, including the list of feed URLs, from UpdateManager.dat, looking in the data path
 * first and then the protected data path. Start runs DownloadTask on a separate thread, which
 * tries each URL in turn until one returns parseable JSON. That result is then passed to
 * SetUpdateInformation on the WPF dispatcher. SetUpdateInformation picks the highest newer entry,
 * and setting UpdateInformation refreshes IsUpdateAvailable, VersionText and the
 * StartUpdateCommand state.
 */
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Input;

namespace Common.SuiteTools.UpdateManager
{
    /// <summary>
    /// Only members marked JsonProperty are read from the settings file, including the private
    /// UpdateUrl list.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UpdateManager : PropertyChangeHelper
    {
        /// <summary>
        /// Milliseconds to wait for each feed download (7 seconds).
        /// </summary>
        const int c_timeout = 7000;
        private bool m_updateAvailable;
        private UpdateInformation? m_updateInformation;
        private readonly IConfiguration m_configuration;
        private Command? m_updateCommand;

        /// <summary>
        /// When enabled is false, the constructor returns without loading any settings. If neither
        /// settings file loads, checking is switched off. A check starts immediately only when
        /// start is true and IsEnabled still holds.
        /// </summary>
        public UpdateManager(IConfiguration configuration, bool start = false, bool enabled = true)
        {
            m_configuration = configuration;
            m_isEnabled = enabled;
            if (!m_isEnabled)
                return;

            if (!JsonTools.Load(this, Path.Combine(m_configuration.DataPath, "UpdateManager.dat")))
                if (!JsonTools.Load(this, Path.Combine(m_configuration.ProtectedDataPath, "UpdateManager.dat")))
                    m_isEnabled = false;

            if(IsEnabled & start)
                Start();
        }

        /// <summary>
        /// The field initializer runs before the constructor body. After that, a loaded "Enabled"
        /// value can still turn checking off.
        /// </summary>
        private bool m_isEnabled = true;

        [JsonProperty("Enabled")]
        public bool IsEnabled
        {
            // Also requires at least one feed URL. A missing or empty list counts as disabled
            // whatever "Enabled" says.
            get => m_isEnabled && UpdateUrl is not null && UpdateUrl.Count > 0;
            set => m_isEnabled = value;
        }
        [JsonProperty]
        public ReleaseChannel? UpdateToReleaseChannel { get; set; }

        [JsonProperty]
        private IList<string> UpdateUrl { get; set; } = null!;

        /// <summary>
        /// Passes the page URL to Process.Start only when it parses as an absolute http or https
        /// URI. Any other scheme, or no update information, returns false without starting
        /// anything.
        /// </summary>
        public bool StartUpdate()
        {
            return UpdateInformation?.UpdatePageUrl is not null
                && Uri.TryCreate(UpdateInformation.UpdatePageUrl, UriKind.Absolute, out var pageUri)
                && (pageUri.Scheme == Uri.UriSchemeHttp || pageUri.Scheme == Uri.UriSchemeHttps)
                && Process.Start(UpdateInformation.UpdatePageUrl) is not null;
        }

        /// <summary>
        /// Created on first access. It can execute only while IsUpdateAvailable is true.
        /// </summary>
        public ICommand StartUpdateCommand => m_updateCommand ??= new Command(()=> StartUpdate(), () => IsUpdateAvailable);

        public void Start()
        {
            if (!IsEnabled)
                return;

            // The check blocks on downloads of up to c_timeout each, so it runs on its own thread
            // at the lowest priority.
            var thread = new Thread(() => DownloadTask())
            {
                Priority = ThreadPriority.Lowest
            };
            thread.Start();
        }

        public bool IsUpdateAvailable
        {
            get => m_updateAvailable;
            set
            {
                // The command is told of the change only when the value actually changes and the
                // command has been created.
                if (SetProperty(value, ref m_updateAvailable, nameof(IsUpdateAvailable)))
                    m_updateCommand?.Update();
            }
        }

        public void SetUpdateInformation(IList<UpdateInformation>? updateInfos)
        {
            // Keeps entries that IsNewerVersion accepts and takes the one with the highest
            // Version. A null list or no match clears UpdateInformation.
            var first = updateInfos?.Where(i => IsNewerVersion(i))?.OrderByDescending(i => i.Version)?.ToList()?.FirstOrDefault();
            UpdateInformation = first;
        }

        public UpdateInformation? UpdateInformation
        {
            get => m_updateInformation;
            set
            {
                if (SetProperty(value, ref m_updateInformation, nameof(UpdateInformation)))
                {
                    // An update counts as available only when its entry has a page URL to open.
                    IsUpdateAvailable = m_updateInformation?.UpdatePageUrl is not null;
                    OnPropertyChanged(nameof(VersionText));
                }
            }
        }

        public string? VersionText
        {
            get
            {
                if (UpdateInformation?.Version is not null)
                {
                    var ret = UpdateInformation.ShowVersion ?? UpdateInformation.Version.ToString();
                    // Appends the channel name unless the text already names BETA, ALPHA or
                    // RELEASE in any case, or the channel is Release. For example, a ShowVersion
                    // of "2.1 Beta" gets no suffix.
                    if (!(ret.IndexOf("BETA", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                        ret.IndexOf("ALPHA", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                        ret.IndexOf("RELEASE", StringComparison.InvariantCultureIgnoreCase) != -1) &&
                        UpdateInformation.ReleaseChannel != ReleaseChannel.Release)
                        ret += " " + UpdateInformation.ReleaseChannel.ToName();
                    return ret;
                }
                return null;
            }
        }

        private void DownloadTask()
        {
            try
            {
                foreach(var url in UpdateUrl)
                {
                    var updateInfo = DownloadUpdateInformation(url);
                    if (updateInfo is not null)
                    {
                        // Feeds are tried in order, and the first non-null result ends the loop,
                        // even an empty list. Without a running WPF Application, the result is
                        // dropped.
                        System.Windows.Application.Current?.Dispatcher?.BeginInvoke(() => SetUpdateInformation(updateInfo));
                        return;
                    }                    
                }
            }
            catch { }
        }

        private IList<UpdateInformation>? DownloadUpdateInformation(string url)
        {
            try
            {
                string? json = null;
                using (var client = new WebClient())
                {
                    var download = client.DownloadStringTaskAsync(url);
                    // If the download has not finished within c_timeout, this URL yields null and
                    // DownloadTask moves on to the next one.
                    if (!download.Wait(c_timeout))
                    {
                        return null;
                    }
                    json = download.Result;
                }

                if (string.IsNullOrEmpty(json))
                    return null;

                var settings = new JsonSerializerSettings
                {
                    Converters = new JsonConverter[] { new StringEnumConverter() }
                };

                // The JSON is read first as an array of entries and, if that fails, as a single
                // entry wrapped in a one-item list. "[]" gives an empty list.
                try
                {
                    var versionInfo = new List<UpdateInformation>();
                    JsonConvert.PopulateObject(json, versionInfo);
                    return versionInfo;
                }
                catch (Exception) { }
                try
                {
                    var versionInfo = new UpdateInformation();
                    JsonConvert.PopulateObject(json, versionInfo);
                    return new List<UpdateInformation>() { versionInfo };
                }
                catch (Exception) { }
                
                return null;
            }
            catch { }
            return null;
        }

        private bool IsNewerVersion(UpdateInformation i)
        {
            // An entry qualifies when its version is higher, or when it is the same version with
            // either a lower channel value or a BuildId different from the running build's. For
            // example, with the running build at 3.0, an entry for 3.0 with no BuildId and the
            // same channel is rejected.
            if (i.Version > m_configuration.Version
                ||
                (i.Version == m_configuration.Version
                 && (i.ReleaseChannel < m_configuration.ReleaseChannel ||
                    (i.BuildId.HasValue && i.BuildId.Value != m_configuration.BuildId))))
            {
                // An entry on a higher channel value than the running one is accepted only when
                // UpdateToReleaseChannel is set and the entry's channel is at least that value.
                if (i.ReleaseChannel > m_configuration.ReleaseChannel)
                    return UpdateToReleaseChannel is not null && i.ReleaseChannel >= UpdateToReleaseChannel;
                return true;
            }
            return false;
        }
    }
}
