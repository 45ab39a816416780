/*
 * Declares a disposable environmental sensor that reports which readings it supplies through
 * flags, along with its name, serial and calibration time. It also exposes nullable temperature,
 * humidity and pressure values, an Update call and its settings.
 */
using System;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Bit flags: a sensor reporting temperature and pressure is Temperature | Pressure = 5, and
    /// Default (0) sets no bit.
    /// </summary>
    [Flags]
    public enum EnvSensorType
    {
        Default = 0,
        Temperature = 1,
        Humidity = 2,
        Pressure = 4
    }
    public interface IEnvSensor : IDisposable
    {
        string Name { get; }
        EnvSensorType Flags { get; }

        // Sensor data / state
        string Serial { get; }
        DateTime? CalibrationTime { get; }

        double? Temperature { get; } // Temperature
        double? Humidity { get; } // Ambient relative humidity
        double? Pressure { get; } // Atmospheric pressure
        void Update();
        ISettings Settings { get; }
    }
}
