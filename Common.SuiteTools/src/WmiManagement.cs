/*
 * Reads hardware and system identifiers through WMI queries, each property running its query again
 * on every read with nothing cached. Every query goes through Values, which collects the named
 * property of each result as trimmed text; Value takes the first of those. Any failure inside a
 * query is swallowed, so callers get null, an empty list or a zero total instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace Common.SuiteTools
{
    /// <summary>
    /// Reads the computer's identifying and hardware details through WMI. A value that cannot be
    /// read is null, PhysicalMemory is then 0 and a list is empty.
    /// </summary>
    public static class WmiManagement
    {
        public static string SystemUUID => Value("SELECT UUID FROM Win32_ComputerSystemProduct", "UUID");

        public static string SystemModel => Value("SELECT Model FROM Win32_ComputerSystem", "Model");

        public static string ProcessorId => Value("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");

        public static string ProcessorName => Value("SELECT Name FROM Win32_Processor", "Name");

        public static string BIOSSerialNumber => Value("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber");

        public static string BaseboardSerialNumber => Value("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");

        /// <summary>
        /// Only the drive with WMI index 0 is read here; DiskDriveSerialNumbers lists the serials
        /// of every drive.
        /// </summary>
        public static string DiskDriveSerialNumber => Value("SELECT SerialNumber FROM Win32_DiskDrive WHERE Index = 0", "SerialNumber");

        public static List<string> DiskDriveSerialNumbers => Values("SELECT SerialNumber FROM Win32_DiskDrive", "SerialNumber");

        public static string SystemVolumeSerialNumber
        {
            get
            {
                // The root of the system directory, such as C:\ for C:\Windows\System32, loses its
                // backslash to match the C: form of a logical disk's DeviceID.
                string drive = Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\');
                if (string.IsNullOrEmpty(drive))
                    return null;
                return Value($"SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = '{drive}'", "VolumeSerialNumber");
            }
        }

        public static List<string> MacAddresses =>
            Values("SELECT MACAddress FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE AND MACAddress IS NOT NULL", "MACAddress");

        /// <summary>
        /// Total installed memory in bytes.
        /// </summary>
        public static ulong PhysicalMemory
        {
            get
            {
                ulong total = 0;
                // Adds up the capacity of each memory module and skips any value that doesn't
                // parse; two modules of 8589934592 bytes give 17179869184.
                foreach (var capacity in Values("SELECT Capacity FROM Win32_PhysicalMemory", "Capacity"))
                {
                    if (ulong.TryParse(capacity, out var c))
                        total += c;
                }
                return total;
            }
        }

        /// <summary>
        /// Null when the query yields no non-blank value.
        /// </summary>
        private static string Value(string query, string property) => Values(query, property).FirstOrDefault();

        private static List<string> Values(string query, string property)
        {
            var values = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (var results = searcher.Get())
                {
                    foreach (ManagementBaseObject mo in results)
                    {
                        // A missing or blank value is skipped, so the list holds only non-empty
                        // trimmed strings.
                        string s = mo[property]?.ToString().Trim();
                        if (!string.IsNullOrEmpty(s))
                            values.Add(s);
                        mo.Dispose();
                    }
                }
            }
            catch (Exception)
            {
            }
            return values;
        }
    }
}
