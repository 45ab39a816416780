using Common.Interfaces.JsonConverters;
using Common.SuiteTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;

namespace Common.Data.External
{
    /// <summary>
    /// Data from XtendAUD Maintenance tests. It consists of reference and measurement device details part and result part.
    /// </summary>
    public class AudMaintenanceData
    {
        /// <summary>
        /// A file whose version differs from this value is treated as failing to load.
        /// </summary>
        const int CurrentVersion = 1;

        #region Public

        /// <summary> Version of the data structure.</summary>
        public int Version { get; set; }

        /// <summary> Time the test was performed at. </summary>
        public DateTime TestTime { get; set; }

        /// <summary> Whether test is executed for the first time. </summary>
        [JsonIgnore]
        public bool IsFirstTime { get; private set; }

        /// <summary> Whether test was executed today. </summary>
        [JsonIgnore]
        public static bool IsTestedToday { get; private set; }

        /// <summary> Gets or sets the audiometer details. </summary>
        public DeviceDetails Audiometer { get; set; }

        /// <summary> Gets or sets the test status. </summary>
        public List<MaintenanceTestResult> TestStatus { get; set; }

        /// <summary> Gets or sets the transducers details. </summary>
        public List<TransducerDetails> Transducers { get; set; }

        /// <summary> Loading from file </summary>
        private string FilePath => Path.Combine(SuiteProps.Resolve<Interfaces.Configuration.IConfiguration>().DataPath,
            "Calibration", "MaintenanceData", "AudMaintenanceData.json");

        /// <summary>
        /// Loads from the file
        /// </summary>
        public bool Load()
        {
            var path = this.FilePath;
            // The first-time check is done before loading, so a missing file marks the first run
            // whatever the load returns.
            this.IsFirstTime = !File.Exists(path);

            var res = JsonTools.Load(this, path, new TransducerIdConverter(), new StringEnumConverter());

            // A test counts as done today only when the load succeeded, the version matches and
            // the test date is the local current date.
            IsTestedToday = res && Version == CurrentVersion && TestTime.Date == DateTime.Today;

            // A file that loads but carries another version returns false, while its values stay
            // loaded in this object.
            return res && Version == CurrentVersion;
        }

        /// <summary>
        /// Saves to the file
        /// </summary>
        public bool Save()
        {
            // Version and time are set before saving, so every saved file carries the current
            // version and the local save time.
            this.Version = CurrentVersion;
            this.TestTime = DateTime.Now;
            // The today flag is set before the write and stays true even when the save fails.
            IsTestedToday = true;
            var configuration = SuiteProps.Resolve<Interfaces.Configuration.IConfiguration>();
            return JsonTools.Save(this, this.FilePath, new TransducerIdConverter(), new StringEnumConverter());
        }

        #endregion
    }

    /// <summary>
    /// Details of a device.
    /// </summary>
    public class DeviceDetails
    {
        /// <summary> The name of the device. </summary>
        public string Name { get; set; }

        /// <summary> The serial number (either hardware or software). </summary>
        public string Serial { get; set; }
    }
}
