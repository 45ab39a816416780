/*
 * Describes a disposable hardware entry: id and name, single and multiple hardware and audio
 * device ids, the DLL and class names, supported modules, string options and its IHardwareDevice.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IHardware : IDisposable
    {
        string Id { get;}

        string Name { get; }
        Guid? DeviceClass { get; } // wpd

        string HardwareId { get; }
        string[] HardwareIds { get; }
        string AudioDevice { get; }
        string[] AudioDevices { get; }
        string DllName { get; }

        /// <summary>
        /// Class in Dll for IHardwareDevice
        /// </summary>
        string ClassName { get; }

        IList<ModuleId> SupportedModules { get; }

        IHardwareDevice Device { get; } // Creates one instance of device
        IDictionary<string, string> Options { get; }
    }
}
