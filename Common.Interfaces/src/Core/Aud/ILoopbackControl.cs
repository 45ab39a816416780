/*
 * Declares loopback control: device enumeration that can add a none entry, plus settable Device
 * and IsActive.
 */
using System.Collections.Generic;

namespace Common.Interfaces.Core.Aud
{
    public interface ILoopbackControl
    {
        IList<IStreamingDeviceInfo> EnumerateDevices(bool addNone = false);
        bool IsActive { get; set; }
        IStreamingDeviceInfo Device { get; set; }
    }
}
