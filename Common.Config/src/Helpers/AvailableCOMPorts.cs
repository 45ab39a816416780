using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace Common.Config.Helpers
{
    /// <summary>
    /// Lists the machine's serial ports for settings that offer a port choice. The list is built
    /// once per instance by GetValues and cached in m_values, which both COMValues and Values read,
    /// so ports attached later do not appear until a new instance is made. Find and Contains match
    /// a stored setting against that list, loosely by the port inside parentheses unless strict
    /// matching is asked for.
    /// </summary>
    public class AvailableCOMPorts : Attributes.IAvailableValues
    {
        protected IList<string> m_values; 
        private readonly bool m_shortNames;

        public AvailableCOMPorts() { }

        public AvailableCOMPorts(bool shortNames)
        {
            m_shortNames = shortNames;
        }

        /// <summary>
        /// Returns null when no ports exist or enumeration throws. With shortNames it returns
        /// sorted raw names such as "COM3"; otherwise each name whose DeviceID matches a
        /// Win32_SerialPort entry is replaced by that entry's Caption. A failed WMI query or a
        /// failed per-port lookup leaves the short name in place.
        /// </summary>
        public IList<string> GetValues(bool shortNames)
        {
            string[] portNames = null;
            try
            {
                portNames = SerialPort.GetPortNames();
                if (portNames == null || portNames.Length == 0)
                    return null;
                Array.Sort(portNames);

                if (shortNames)
                    return portNames.Cast<string>().ToList();
            }
            catch
            {
                return null;
            }
            
            // Best fit to resolve Com port name
            try
            {
                using (var searcher = new ManagementObjectSearcher ("SELECT * FROM WIN32_SerialPort"))
                {
                    var ports = searcher.Get()?.Cast<ManagementBaseObject>();
                    if (ports != null)
                    {
                        for (var i = 0; i < portNames.Length; i++)
                        {
                            try
                            {
                                var port = ports.FirstOrDefault(p => p["DeviceID"].ToString() == portNames[i]);
                                if (port != null)
                                    portNames[i] = port["Caption"].ToString();
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return portNames?.Cast<string>().ToList();
        }

        /// <summary>
        /// A null result is never cached, because the ?? retries it, so with no ports every access
        /// enumerates the ports again.
        /// </summary>
        public IList<string> COMValues => m_values ?? (m_values = GetValues(m_shortNames));

        public virtual IEnumerable<object> Values => m_values ?? (m_values = GetValues(m_shortNames));

        public string Find(string portName, bool strict = false)
        {
            if (string.IsNullOrEmpty(portName) || Values == null || !Values.Any())
                return null;
            if (strict)
            {
                return  Values.FirstOrDefault(o => portName.Equals(o as string, StringComparison.OrdinalIgnoreCase)) as string;
            }
            
            // Takes the text between the first pair of parentheses. "USB Serial Port (COM3)"
            // splits into "USB Serial Port ", "COM3" and "", giving "COM3". "COM3" splits into one
            // part and is returned unchanged.
            string GetUncName(string compName)
            {
                try
                {
                    var strList = compName.Split('(', ')');
                    if (strList.Length >= 2)
                        return strList[1];
                    return compName;
                }
                catch
                {
                    return compName;
                }
            }
            // Non-strict matching compares those inner names ignoring case, so "com3" finds "USB
            // Serial Port (COM3)" and returns the stored caption, not the input.
            var inputNames = GetUncName(portName);
            foreach (var o in Values)
            {
                if (GetUncName(o as string).Equals(inputNames, StringComparison.OrdinalIgnoreCase))
                    return o as string;
            }
            return null;
        }

        public bool Contains(string portName, bool strict = false) => Find(portName, strict) != null;

        /// <summary>
        /// Reads COMValues, so the first call fills the shared cache.
        /// </summary>
        public bool Any()
        {
            var comValues = COMValues;
            return comValues != null && comValues.Any();
        }
    }
}
