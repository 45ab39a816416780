using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;

namespace Interfaces.AudLibrary
{
    // The audio devices of the computer that can be streamed from, and their hardware ids.
    internal partial class StreamingDeviceInformation
    {
        private static unsafe CPixAudioDevices* s_devices;

        public virtual unsafe string HardwareId
        {
            get
            {
                // The "none" entry has no device and so no hardware.
                string ret = m_pixAudioDevice == null ? null : new string(PixAudLib.GetText(&m_pixAudioDevice->cHID));
                GC.KeepAlive(this);
                return ret;
            }
        }

        public virtual bool Match(string hardwareId)
        {
            return Match(hardwareId, HardwareId);
        }

        // A device matches a hardware id when its own id holds it, ignoring case: the hardware's
        // "USB\VID_0D8C&PID_0012" matches a device "USB\VID_0D8C&PID_0012&MI_00\7&2A8B".
        public static bool Match(string hardwareId, string deviceHardwareId)
        {
            return !string.IsNullOrEmpty(hardwareId) && deviceHardwareId != null &&
                   deviceHardwareId.IndexOf(hardwareId, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // The records stay owned by the one device list of the process, so the entries remain valid.
        public static unsafe IList<IStreamingDeviceInfo> Enumerate(bool addNone)
        {
            if (s_devices == null)
            {
                s_devices = Module1.CreateAudioDevices((CPixAudioDevices*)Module1.@new((uint)sizeof(CPixAudioDevices)));
            }
            var devices = new List<IStreamingDeviceInfo>();
            if (addNone)
            {
                devices.Add(new StreamingDeviceInformation(null));
            }
            int count = PixAudLib.GetDeviceCount(s_devices);
            for (int i = 0; i < count; i++)
            {
                devices.Add(new StreamingDeviceInformation(PixAudLib.GetDevice(s_devices, i)));
            }
            return devices;
        }
    }
}
