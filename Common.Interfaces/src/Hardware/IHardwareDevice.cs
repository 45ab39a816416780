/*
 * Declares a disposable device handle that callers open and close, with a quick mode that defaults
 * to false. Through it they read capabilities, serials, outputs, per-input VU meter values and
 * level latency, set the LED, get text, and fetch further feature interfaces through
 * GetInterface<T>. InvokeDeviceError takes the same code and message pair that the DeviceError
 * event carries, and both parameters are optional.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Bit flags combined with |: a streaming device without audio input reports Streaming |
    /// NoAudioInput = 3.
    /// </summary>
    [Flags]
    public enum HardwareCaps
    {
        Undefined = 0,
        Streaming = 1,
        NoAudioInput = 2,
        SlowOutputMute = 4,
        InstanceMethods = 8,
        OVERLOAD_STATE = 16,
        AudiometerTinnitus = 32
    }

    public interface IHardwareDevice : IDisposable
    {
        HardwareCaps Capabilities { get;}
        IHardware Hardware { get; }
        bool IsConnected { get; } // reserved for Wave

        bool Open(bool quickOpen = false);
        void Close();
        bool IsOpen { get; }

        string Serial { get; } // Hardware serial
        object DeviceData { get; } // Hardware device info
        string LongSerial { get; } // long serial 

        void SetLed(LedColors ledColor);

        bool IsSimulated { get; }
        bool IsDemoMode { get; }
        IList<OutputType> Outputs { get; }
        

        Dictionary<InputType, double> VuMeterValues { get; }
        event Action<uint, string> DeviceError;
        void InvokeDeviceError(uint code = 0, string message = null);

        double LevelLatency { get; } // ms

        string GetText(bool longFormat = true);
        
        T GetInterface<T>();
    }
}
