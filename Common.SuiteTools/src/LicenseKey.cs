using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;

namespace Common.SuiteTools
{
    /// <summary>
    /// Implements license checking, i.e. the license key file is password
    /// protected that prevents license modification, and license file contains computer identifying keys, and
    /// license expiration time. Also based on local time timeout: if user sets system time backward,
    /// the license expires. Usage example:
    /// <code>
    ///  static void Main(string[] args) {
    ///    const string DefaultPassword = "&lt;license-password&gt;";
    ///    
    ///    // Creates a sample license key file to be provided to a client machine.
    ///    LicenseKey.Key key = new LicenseKey.Key();
    ///    key.Keys = LicenseKey.CreateKeys();
    ///    key.TimeLimit = TimeSpan.FromDays(10);
    ///    key.Data = new Dictionary&lt;string, object&gt;();
    ///    key.Data[&quot;Sales&quot;] = 0.99m;
    ///    key.Data[&quot;Update&quot;] = DateTime.UtcNow + TimeSpan.FromDays(365);
    ///    JsonTools.Save(key, @&quot;&lt;somefilepath&gt;&quot;, SuiteProps.CreateCryptoTransform(DefaultPassword, true));
    ///
    ///    Dictionary&lt;string, object&gt; data;
    ///    TimeSpan? daysLeft;
    ///
    ///    // Checks a license key file using the default password.
    ///    bool valid = LicenseKey.CheckLicense(null, @&quot;&lt;somefilepath&gt;&quot;, out data, out daysLeft);
    ///    
    ///    // Checks a license key file using the given password.
    ///    valid = LicenseKey.CheckLicense(DefaultPassword, @&quot;&lt;somefilepath&gt;&quot;, out data, out daysLeft);
    ///  }
    /// </code>
    /// </summary>
    [SecuritySafeCritical]
    public static class LicenseKey
    {
        private const int KeyVersion = 1;
        private const string DefaultPassword = "<license-password>";
        private const string LastTimeFileName = "cache_E4EC0EEC-B895-4EA3-804A-0079F0DAE9F1.dat";
        public class Key
        {
            public int Version { get; set; } = KeyVersion;

            public IList<string> Keys { get; set; }

            public Dictionary<string, object> Data = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            public DateTime TimeCreated { get; set; } = DateTime.UtcNow;

            public TimeSpan TimeLimit { get; set; }
        }

        /// <summary>
        /// This is the last-seen UTC time, stored in a hidden file under local application data to
        /// detect the clock being set back.
        /// </summary>
        public class LastTime
        {
            public int Version { get; set; } = KeyVersion;

            public DateTime Time { get; set; } = DateTime.UtcNow;
        }

        /// <summary>
        /// Maps a resolved license path, case-insensitively, to its loaded key. A null value
        /// records a failed check. All access locks on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, Key> m_cache = new Dictionary<string, Key>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Resets cached license information.
        /// </summary>
        [SecuritySafeCritical]
        public static void Reset()
        {
            lock (m_cache)
            {
                m_cache.Clear();
            }
        }

        private static IConfiguration Configuration
        {
            get { return SuiteProps.Resolve<IConfiguration>(); }
        }

        /// <summary>
        /// Checks a license key file using the given password, or the default one if none is given.
        /// </summary>
        /// <param name="path">Path to the license key file.</param>
        /// <returns>True if the license is valid.</returns>
        [SecuritySafeCritical]
        public static bool CheckLicense(string password, string path)
        {
            Dictionary<string, object> data;
            TimeSpan? daysLeft;
            return CheckLicense(password, path, out data, out daysLeft);
        }

        /// <summary>
        /// Checks a license key file using the given password, or the default one if none is given.
        /// </summary>
        /// <param name="path">Path to the license key file.</param>
        /// <param name="data">Additional metadata that is stored in the license key file.</param>
        /// <returns>True if the license is valid.</returns>
        [SecuritySafeCritical]
        public static bool CheckLicense(string password, string path, out Dictionary<string, object> data)
        {
            TimeSpan? daysLeft;
            return CheckLicense(password, path, out data, out daysLeft);
        }

        /// <summary>
        /// Checks a license key.
        /// </summary>
        /// <param name="licenseKey">License key to check.</param>
        /// <returns>True if the license is valid.</returns>
        [SecuritySafeCritical]
        public static bool CheckLicenseKey(string licenseKey)
        {
            Dictionary<string, object> data;
            return CheckLicenseKey(licenseKey, out data);
        }

        /// <summary>
        /// Checks a license key.
        /// </summary>
        /// <param name="licenseKey">License key to check.</param>
        /// <param name="data">Additional metadata that is stored in the license key file.</param>
        /// <returns>True if the license is valid.</returns>
        [SecuritySafeCritical]
        public static bool CheckLicenseKey(string licenseKey, out Dictionary<string, object> data)
        {
            data = null;
            // The configuration is resolved from SuiteProps on each access, so it can be missing
            // at run time.
            if (Configuration == null)
                return false;
            foreach (string path in Directory.EnumerateFiles(Configuration.CompanyDataPath, "*.lic"))
            {
                Dictionary<string, object> d;
                TimeSpan? t;
                // The default password is always used here, and the first valid .lic file whose
                // data holds the key wins.
                if (CheckLicense(null, path, out d, out t) && d != null && d.ContainsKey(licenseKey))
                {
                    data = d;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks a license key file using the given password, or the default one if none is given.
        /// </summary>
        /// <param name="path">Path to the license key file.</param>
        /// <param name="data">Additional metadata that is stored in the license key file.</param>
        /// <param name="daysLeft">How many days left to the expiration date.</param>
        /// <returns>True if the license is valid.</returns>
        [SecuritySafeCritical]
        public static bool CheckLicense(string password, string path, out Dictionary<string, object> data, out TimeSpan? daysLeft)
        {
            data = null;
            daysLeft = null;
            try
            {
                // The path is resolved first so that the bare-name and full-path forms share one
                // cache entry.
                path = GetPath(path);
                lock(m_cache)
                {
                    Key license;
                    // A cached entry only has its expiry re-checked against the clock; the
                    // hardware match and the time stamp file are not checked again.
                    if (m_cache.TryGetValue(path, out license))
                    {
                        if (license == null)
                            return false;
                        data = license.Data;
                        daysLeft = GetTimeLeft(license);
                        return !IsExpired(license);
                    }
                    // Marked as failed before any check, so an early return or exception leaves a
                    // null entry and later calls return false without reading the file again until
                    // Reset.
                    m_cache[path] = null;
                    if (!File.Exists(path))
                        return false;

                    string text = string.Empty;
                    // A null password falls back to the default one.
                    ICryptoTransform decryptorTransform = SuiteProps.CreateCryptoTransform(password ?? DefaultPassword, false);
                    using (StreamReader sr = Seldavex.MvvmTools.Helpers.Implementations.CryptoFileHelper.CreateStreamReader(path, decryptorTransform))
                    {
                        text = sr.ReadLine();
                    }
                    // Only the first decrypted line is parsed, and anything after its last closing
                    // brace is cut off before the JSON is loaded.
                    int pos = text.LastIndexOf('}');
                    if (pos == -1)
                        return false;
                    text = text.Substring(0, pos + 1);
                    Key key = new Key();
                    if (!JsonTools.LoadText(key, text))
                        return false;
                    List<string> computerId = new List<string>
                    {
                        WmiManagement.SystemUUID,
                        WmiManagement.ProcessorId,
                        WmiManagement.BIOSSerialNumber,
                        WmiManagement.BaseboardSerialNumber,
                        WmiManagement.DiskDriveSerialNumber,
                        WmiManagement.SystemVolumeSerialNumber
                    };
                    computerId.AddRange(WmiManagement.MacAddresses);
                    int found = 0;
                    for (int i = 0; i < key.Keys.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(key.Keys[i]))
                        {
                            if (computerId.Any(k => k.EqualsNoCase(key.Keys[i])))
                                found++;
                        }
                    }
                    // At least 60% of the stored keys must match, e.g. 10 keys need 6 and 5 keys
                    // need 3. Empty entries count in the total but never match, and an empty list
                    // always passes.
                    if (found < key.Keys.Count * 0.6)
                        return false;
                    // The time stamp file is decrypted and encrypted with the same password as the
                    // license file.
                    if (CheckTimeLimit(key, decryptorTransform, SuiteProps.CreateCryptoTransform(password ?? DefaultPassword, true), out daysLeft))
                    {
                        m_cache[path] = key;
                        data = key.Data;
                        return true;
                    }
                    // A failed time check is cached as a key with no data and a one-second limit,
                    // so cached lookups report it as expired rather than unlimited.
                    key.Data = null;
                    key.TimeLimit = new TimeSpan(0, 0, 0, 1);
                    m_cache[path] = key;
                    return false;
                }
            }
            catch
            {
            }
            return false;
        }

        [SecuritySafeCritical]
        private static TimeSpan? GetTimeLeft(Key key)
        {
            if (key.TimeLimit == TimeSpan.Zero)
                return null;
            // Adds the same 12-hour margin that CheckTimeLimit allows for the clock. For example,
            // with a 10-day limit, 9 days after creation this gives 1.5 days. IsExpired does not
            // add it, so the value can still be positive when the key has expired.
            return key.TimeCreated + key.TimeLimit - DateTime.UtcNow + new TimeSpan(12, 0, 0);
        }

        [SecuritySafeCritical]
        private static bool IsExpired(Key key)
        {
            // A zero TimeLimit means the key never expires.
            return key.TimeLimit != TimeSpan.Zero && key.TimeCreated + key.TimeLimit <= DateTime.UtcNow;
        }

        [SecuritySafeCritical]
        private static bool CheckTimeLimit(Key key, ICryptoTransform decryptorTransform, ICryptoTransform encryptorTransform, out TimeSpan? daysLeft)
        {
            daysLeft = null;
            try
            {
                // Unlimited keys never touch the time stamp file.
                if (key.TimeLimit != TimeSpan.Zero)
                {
                    LastTime lastTime = new LastTime();
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LastTimeFileName);
                    // Fails if the stored time is more than 12 hours ahead of now, which means the
                    // clock was set back. A missing or unreadable stamp file is not a failure.
                    if (JsonTools.Load(lastTime, path, decryptorTransform) && lastTime.Time > DateTime.UtcNow + new TimeSpan(12, 0, 0))
                        return false;
                    // The stamp is rewritten on every uncached check of a limited key. If the save
                    // fails, the license is treated as invalid.
                    lastTime.Time = DateTime.UtcNow;
                    if (!JsonTools.Save(lastTime, path, encryptorTransform, JsonTools.Flags.WriteThrough))
                        return false;
                    File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);

                    daysLeft = GetTimeLeft(key);
                    return !IsExpired(key);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Collects and returns license keys, in other words, identification information, such as, list of MAC
        /// addresses, motherboard and hard drive serial numbers.
        /// </summary>
        /// <returns>license keys, identification information.</returns>
        [SecuritySafeCritical]
        public static IList<string> CreateKeys()
        {
            try
            {
                List<string> keys = new List<string>();
                // Leaves out empty values and the "none" and "empty" placeholders, so they never
                // become required keys.
                void _add(string s) { if (!string.IsNullOrEmpty(s) && !s.EqualsNoCase("none") && !s.EqualsNoCase("empty")) keys.Add(s); }
                _add(WmiManagement.SystemUUID);
                _add(WmiManagement.ProcessorId);
                _add(WmiManagement.BIOSSerialNumber);
                _add(WmiManagement.BaseboardSerialNumber);
                _add(WmiManagement.DiskDriveSerialNumber);
                _add(WmiManagement.SystemVolumeSerialNumber);
                // MAC addresses are added without that filtering.
                keys.AddRange(WmiManagement.MacAddresses);
                return keys;
            }
            catch
            {
            }
            // Returns null if any identification lookup throws.
            return null;
        }

        /// <summary>
        /// Loads and returns a list of allowed computer keys, i.e. computer hwardware sensitive identification data.
        /// </summary>
        /// <param name="path">Path to the file that contains list of keys.</param>
        /// <returns>List of allowed computer keys, i.e. computer hwardware sensitive identification data.</returns>
        [SecuritySafeCritical]
        public static IList<string> LoadKeys(string path)
        {
            try
            {
                List<string> keys = new List<string>();
                JsonTools.Load(keys, path);
                return keys;
            }
            catch
            {
            }
            // Returns null if loading throws.
            return null;
        }

        /// <summary>
        /// Converts a file name to a full path to that file in the default directory.
        /// </summary>
        /// <param name="path">path.</param>
        /// <returns>Combined path.</returns>
        public static string GetPath(string path)
        {
            // A bare file name is placed under the common application data folder. Any path that
            // has a directory part is returned unchanged.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(path)))
                return path;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
        }
    }
}
