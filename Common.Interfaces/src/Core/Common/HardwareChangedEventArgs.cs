/*
 * Carries the details of a hardware change for one module: identity strings, an optional
 * calibration time and an untyped data payload. One constructor reads Id, Name and Serial from an
 * IHardware object and keeps that object. The other takes the strings directly and leaves Hardware
 * null.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;

namespace Common.Interfaces.Core.Common
{
    public class HardwareChangedEventArgs
    {
        /// <summary>
        /// hardware must not be null, because Id and Name are read from it. A null Device gives a
        /// null Serial, and CalibrationTime stays null.
        /// </summary>
        public HardwareChangedEventArgs(ModuleId moduleId, IHardware hardware, object data)
        {
            ModuleId = moduleId;
            Hardware = hardware;
            Data = data;

            Id = hardware.Id;
            Name = hardware.Name;
            Serial = hardware.Device?.Serial;
        }
        public HardwareChangedEventArgs(ModuleId moduleId, string id, string name, string serial, DateTime? calibrationTime = null, object data = null)
        {
            ModuleId = moduleId;

            Id = id;
            Name = name;
            Serial = serial;
            CalibrationTime = calibrationTime;

            Data = data;
        }

        public ModuleId ModuleId { get; set; }

        public IHardware Hardware { get; set; }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Serial { get; set; }
        public DateTime? CalibrationTime { get; set; }

        public object Data { get; set; }
    }
}
