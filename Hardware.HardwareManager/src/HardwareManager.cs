/*
 * Holds the catalogue of known hardware and decides which device each module should use. The
 * constructor reads the descriptor state, adds every *.hw file in that folder to the device list,
 * and then filters the list into the observable available collection by module compatibility and
 * live connection. Each module's choice is kept in a selection map. GetHardware combines that map,
 * the settings defaults, auto-assignment and the available collection to pick a device. CD-ROM
 * availability is detected once and cached in a static field.
 */
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Hardware.HardwareManager
{
	public class HardwareManager : PropertyChangeHelper, IHardwareManager
    {
        private const string HardwareDescriptorFile = "Hardware.dat";
        /// <summary>
        /// Holds every device read from the .hw files, connected or not; UpdateAvailableDevices
        /// filters this list.
        /// </summary>
        private readonly List<IHardware> m_devices = new List<IHardware>();
        /// <summary>
        /// The same instance is kept for the object's lifetime and is updated in place, so bound
        /// views see individual adds and removes.
        /// </summary>
        private readonly IObservableCollection<IHardware> m_availableDevices = new AsyncObservableCollection<IHardware>();
        private readonly IDictionary<ModuleId, IHardware> m_selectedDevices = new Dictionary<ModuleId, IHardware>();
		/// <summary>
		/// Stays null when the path constructor is called directly. GetHardware then falls back to
		/// the first suitable available device, and GetDefaultHardware returns null.
		/// </summary>
		private readonly Common.Config.Suite.HardwareSettings m_hardwareSettings;
        /// <summary>
        /// Static, so one detection result is shared by all instances.
        /// </summary>
        private static bool? m_isCdRomAvailable;

        #region Constructors

        public HardwareManager(string hardwareDescriptorDir, params ModuleId[] modules)
        {
			SeldavexServiceProvider.Register<IHardwareManager>(this);

            // The custom converter makes IHardware values deserialize as Hardware and makes string
            // dictionaries case-insensitive.
            JsonTools.Load(this, Path.Combine(hardwareDescriptorDir, HardwareDescriptorFile), JsonTools.Flags.Strict, new JsonHardwareConverter()); 
            // Get device definitions

			try
			{
				// A file that fails to load is skipped, but any exception ends the whole scan
				// silently and keeps the devices already added.
				var hardwareDefFiles = Directory.EnumerateFiles(hardwareDescriptorDir, "*.hw");
                foreach (var file in hardwareDefFiles)
                {
                    var hardwareList = new List<IHardware>();
                    var success = JsonTools.Load(hardwareList, file, JsonTools.Flags.Strict, new JsonHardwareConverter());
                    if (success)
                    {
                        hardwareList.ForEach(d =>
                        {
                            m_devices.Add(d);
                        });
                    }
                }
			}
			catch
			{
				// ignore
			}

            // Probing reads each device's Device property, so the implementing assemblies are
            // loaded during construction.
            UpdateAvailableDevices(modules);
        }

		/// <summary>
		/// The path constructor runs first, so the initial UpdateAvailableDevices happens before
		/// the settings are read.
		/// </summary>
		public HardwareManager(IConfiguration configuration, params ModuleId[] modules) : this(configuration.ProtectedDataPath, modules)
		{
			m_hardwareSettings = configuration.SettingsManager.GetSetting<Common.Config.Suite.HardwareSettings>();
        }

        #endregion

        #region Properties

        public List<IHardware> Devices => m_devices;

        public IObservableCollection<IHardware> AvailableDevices => m_availableDevices;

        #endregion

        #region Members

        /// <summary>
        /// Merges connected, module-compatible devices into the existing collection instead of
        /// replacing it, and a null or empty modules argument accepts every device. For example,
        /// with modules {A}, a device supporting {B, C} is skipped, while one supporting {A, B} is
        /// kept if its device reports connected.
        /// </summary>
        public void UpdateAvailableDevices(params ModuleId[] modules)
		{
			// Get available devices (plugged in)
			var newDevices = new List<IHardware>();
			foreach (var hw in m_devices)
			{
				// is this device compatible with the supported modules?
				if (modules != null && modules.Length > 0 && !modules.Intersect(hw.SupportedModules).Any())
					continue;

				// If a probe throws, the error is logged under the device name and the device
				// counts as unavailable.
				try
				{
					if (hw.Device != null && hw.Device.IsConnected)
						newDevices.Add(hw);
				}
				catch (Exception ex)
				{
					ErrorLogger.Log("HardwareManager_" + hw.Name, ex.ToString());
				}
			}

            // Remove devices we no longer have
            var devicesChanged = m_availableDevices.RemoveAll(d => newDevices.All(n => n != d)) > 0;

            // Add new devices
            foreach (var device in newDevices)
            {
                // Comparison is by reference, so a device that is still connected stays in place
                // and only new objects are appended.
                if (m_availableDevices.All(d => d != device))
                {
                    m_availableDevices.Add(device);
                    devicesChanged = true;
                }
            }

            // The notification fires at most once per call, and only if something was removed or
            // added.
            if (devicesChanged)
                OnPropertyChanged(nameof(AvailableDevices));
        }

        /// <summary>
        /// Select a device for a module
        /// </summary>
        /// <param name="moduleId">Module</param>
        /// <param name="hardware">Hardware to select, or null to remove assigned device</param>
        /// <returns>True if selection changed</returns>
        public bool SelectHardware(ModuleId moduleId, IHardware hardware)
        {
            // A change is reported when the module has no entry or a different object is given.
            // Passing null for a module with no entry also returns true, even though nothing is
            // stored.
            if (!m_selectedDevices.TryGetValue(moduleId, out var currentDevice) || currentDevice != hardware)
            {
                if (hardware == null)
                {
                    m_selectedDevices.Remove(moduleId);
                }
                else
                {
                    m_selectedDevices[moduleId] = hardware;
                }

                return true;
            }

            return false;
        }

        public IHardware GetSelectedHardware(ModuleId moduleId)
        {
            // Check our list
            if (!m_selectedDevices.TryGetValue(moduleId, out var hardware))
            {
                // nothing selected
                return null;
            }

            return hardware;
        }

        /// <summary>
        /// What hardware do we want to use for a given Module? 
        /// 
        /// Two sources for this info:
        ///   1. m_selectedDevices (user selected or defaulted)
        ///   2. Preferences (user selected or defaulted)
        ///
        /// </summary>
        public IHardware GetHardware(ModuleId moduleId, bool allowSimulated = true)
        {
            // Order of choice: take the selection map entry, dropping it if it is simulated and
            // simulation is not allowed; otherwise take the settings default. If that device is
            // simulated and auto-assign is on, the first suitable available device is preferred.
            // Otherwise the chosen device is returned only if it is in AvailableDevices, and every
            // remaining case falls through to the final search.
            if (m_hardwareSettings != null)
            {
                // first look for user-selected hardware
                IHardware hardware = null;
                if (m_selectedDevices.TryGetValue(moduleId, out hardware))
                {
                    // A stored null is treated like no selection.
                    if (hardware != null)
                        if (!allowSimulated && hardware.Device.IsSimulated)
                            hardware = null;
                }

                if (hardware == null)
                {
                    // go to the preferences for a default hardware object for the given moduleId
                    hardware = m_hardwareSettings.GetDefaultHardware(moduleId);
                }
                if (hardware?.Device != null)
                {
                    // look for a simulated device first
                    if (hardware.Device.IsSimulated && m_hardwareSettings.AutoAssignHardware)
                    {
                        // Matches SupportedModules against the value HardwareNeeded() yields for
                        // the module, not against the module itself.
                        var hardwareDevice = AvailableDevices.FirstOrDefault(hw => hw.SupportedModules.Contains(moduleId.HardwareNeeded()));
                        if (hardwareDevice?.Device != null && (allowSimulated || !hardwareDevice.Device.IsSimulated))
                            return hardwareDevice;
                    }

                    // next look for one already connected
                    if ((allowSimulated || !hardware.Device.IsSimulated) && AvailableDevices.Any(hw => hw == hardware))
                        return hardware;
                }
            }

            // Returns null when no available device matches.
            return AvailableDevices.FirstOrDefault(hw => 
                hw.SupportedModules.Contains(moduleId.HardwareNeeded())
                && (allowSimulated || !hw.Device.IsSimulated)
            );
        }

		public IHardware GetDefaultHardware(ModuleId moduleId)
		{
			if (m_hardwareSettings != null)
			{
				var defaultHw = m_hardwareSettings.GetDefaultHardware(moduleId);
				if (defaultHw != null)
				{
					// The default is returned only if that same object is currently available.
					return AvailableDevices.FirstOrDefault(hw => hw == defaultHw);
				}
			}

			return null;
		}

        public IHardware GetActiveHardware()
        {
            return AvailableDevices.FirstOrDefault(hw => hw.Device.IsOpen);
        }

        public bool IsCdRomAvailable
		{
			get
			{
				// The first read runs detection; later reads return the cached value even if
				// drives or policies change.
				return m_isCdRomAvailable != null
					? (bool) m_isCdRomAvailable
					: (bool) (m_isCdRomAvailable = DetectCdRom());
			}
		}

		/// <summary>
		/// Returns false when no optical drive exists, when this device-class policy key has
		/// Deny_Read set to 1, or when the cdrom service Start value is 4.
		/// </summary>
		private static bool DetectCdRom()
		{
			// no cdrom in the system
			if (!DriveInfo.GetDrives().Any(n => n.DriveType == DriveType.CDRom))
				return false;

			// usb/removable media storage blocks access to the drive
			using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var key = baseKey.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows\RemovableStorageDevices\{53f56308-b6bf-11d0-94f2-00a0c91efb8b}"))
			{
				// A missing key or a non-integer value leaves access allowed; only an integer 1
				// denies it.
				if (key != null)
					if (key.GetValue("Deny_Read") is int value)
						if (value == 1)
							return false;
			}

            // same for cdrom drive

            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\services\cdrom"))
            {
                if (key?.GetValue("Start") is int value)
                    if (value == 4)
                        return false;
            }

            return true;
		}

        #endregion
	}

	/// <summary>
	/// The constructor's loads use this converter so that interface-typed members can be built.
	/// IHardware becomes Hardware, and string dictionaries ignore key case, which lets Options be
	/// looked up in any case.
	/// </summary>
	internal class JsonHardwareConverter : JsonConverter
    {
	    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	    {
			serializer.Serialize(writer, value);
	    }

	    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (objectType == typeof(IHardware))
				return serializer.Deserialize<Hardware>(reader);
			if (objectType == typeof(IDictionary<string, string>))
			{
				var d = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
				serializer.Populate(reader, d);
				return d;
			}
			throw new ArgumentException(objectType + " not supported");
		}

		public override bool CanConvert(Type objectType)
		{
			return typeof(IHardware) == objectType || typeof(IDictionary<string, string>) == objectType;
		}
	}
}
