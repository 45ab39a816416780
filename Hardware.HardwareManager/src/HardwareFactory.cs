/*
 * Loads the assembly named by DllName, finds ClassName in it and constructs that type with the
 * hardware as the argument. It returns null when the type is missing or does not implement
 * IHardwareDevice.
 */
using System;
using System.Reflection;
using Common.Interfaces.Hardware;

namespace Hardware.HardwareManager
{
    public static class HardwareFactory
    {
        public static IHardwareDevice CreateHardwareDevice(string id, IHardware hardware)
        {
            var assembly = Assembly.Load(hardware.DllName);
            var type = assembly?.GetType(hardware.ClassName);
            if (type == null)
                return null;
            
            if (Activator.CreateInstance(type, hardware) is IHardwareDevice device)
                return device;
            return null;
        }
	}
}
