/*
 * Describes one device loaded from JSON: its identity, its candidate hardware and audio IDs, the
 * assembly and class that implement it, the modules it supports and its options. The device object
 * is built lazily through HardwareFactory the first time Device is read, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Common.Config.Suite;
using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;
using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Collections;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Hardware.HardwareManager
{
	public class Hardware : IHardware
	{
        #region Properties

        public string Id { get; set; }
		public string Name { get; set; }
        public Guid? DeviceClass { get; set; }
        private string m_hardwareId;
		public string HardwareId
		{
			get
			{
				// When the array form is set, its first entry takes precedence over the value
				// stored through the setter.
				if (HardwareIds != null)
					return HardwareIds[0];
				return m_hardwareId;
			}
			set => m_hardwareId = value;
		}

		public string[] HardwareIds { get; set; }

		private string m_audioDevice;
		public string AudioDevice
		{
			get
			{
				// The same precedence applies here: the first entry of AudioDevices wins over the
				// single stored value.
				if (AudioDevices != null)
					return AudioDevices[0];
				return m_audioDevice;
			}
			set => m_audioDevice = value;
		}

		public string[] AudioDevices { get; set; }
		public bool NoAudioInput { get; set; }
		public bool IsConnected => m_device?.IsOpen == true;
		private IHardwareDevice m_device;

		public IHardwareDevice Device
		{
			get 
			{
				// The device is created once, and only when Id is set; if the factory returns
				// null, creation is tried again on every later read.
				if (m_device == null && Id != null)
                    m_device = HardwareFactory.CreateHardwareDevice(Id, this);
				return m_device;
			}
		}

		public string DllName { get; set; }
		public string ClassName { get; set; }
        public IList<ModuleId> SupportedModules { get; } = new List<ModuleId>();
        public IDictionary<string, string> Options { get; set; }

		public override string ToString() => Name;
        public void Dispose() => m_device?.Dispose();
        #endregion
    }
}
