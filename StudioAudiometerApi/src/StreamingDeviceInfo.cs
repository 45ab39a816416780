/*
 * Snapshot of the streaming device's name, id and GUID. Setters and constructors are internal, so
 * callers can read it but not change it. The streaming service fills it once from the core's
 * device info.
 */
using System;
using Common.Interfaces.Core.Common;

namespace StudioAudiometerApi
{
    public class StreamingDeviceInfo
    {
        internal StreamingDeviceInfo() { }

        internal StreamingDeviceInfo(string name, string id, Guid guid)
        {
            DeviceName = name;
            DeviceId = id;
            DeviceGuid = guid;
        }

        public string DeviceName { get; internal set; }
        public string DeviceId { get; internal set; }
        public Guid DeviceGuid { get; internal set; }
    }
}
