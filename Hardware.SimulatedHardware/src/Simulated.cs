/*
 * Simulated hardware device that always reports itself connected and simulated, accepts routing,
 * level and LED calls without effect, and answers a fixed maximum level. Open and Close toggle the
 * open flag and create or drop the VU meter dictionary. GetInterface hands out simulated
 * calibration objects, a sound monitor, an audiometer and an output control, creating each on
 * first request and caching it. For the audiometer and rem-hit device interfaces it returns the
 * device itself, and anything else goes to the base class.
 */
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.AudCore;
using Cores.RemHit;
using Hardware.CommonHardware;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections.Generic;

namespace Hardware.SimulatedHardware
{
  public class Simulated : BaseRoutedHardwareDevice, IAudHardwareDevice, IRemHardwareDevice, IRemHitHardwareDevice, IHitHardwareDevice
  {
    private bool m_isOpen;
    private Dictionary<InputType, double> m_vuMeterValues;
    private IAudiometerCalibrationStorage m_audCalibrationControl;
    private IRemHitCalibration m_remCalibration;
    private IHitCalibration m_hitCalibration;
    private IHardwareMonitor m_monitor;
    private IAudiometer m_audiometer;
    private IOutputControl m_outputControl;
    // The outputs of the simulated transducers: DD45 and IP30 on the two AC outputs, BC71 on BC, FF and FFAmp.
    private readonly OutputType[] m_outputs = { OutputType.AC1, OutputType.AC2, OutputType.BC, OutputType.FF, OutputType.FFAmp };

    public Simulated(IHardware hardware) : base(hardware) { }

    public override bool IsConnected { get; } = true;

    public override bool Open(bool quick)
    {
      // A second Open returns true without replacing the VU dictionary, so existing values
      // survive.
      if (m_isOpen)
        return true;
      m_isOpen = true;
      m_vuMeterValues = new Dictionary<InputType, double>();
      return true;
    }

    public override void Close()
    {
      m_isOpen = false;
      m_vuMeterValues = null;
      // Dropping these caches makes the next GetInterface build fresh objects; the HIT
      // calibration, audiometer and output control stay cached.
      m_audCalibrationControl = null;
      m_remCalibration = null;
      m_monitor = null;
    }

    public override bool IsOpen { get => m_isOpen; set => m_isOpen = value; }
    public override void SetLed(LedColors ledColor) { }

    public override void SetProbeLed(Earside side, LedColors ledColor) { }

    public override void SetLevel(OutputType outputType, double level) { }

    public override void SetRoutingValue(OutputType outputType, InputType signalType, double dampning) { }

    public override void ClearRoutingValues(OutputType outputType) { }

    public override bool MuteInput(OutputType outputType, InputType signalType, bool mute)
    {
      return true;
    }

    public override void Apply() { }

    /// <summary>
    /// Null before Open and after Close, empty right after Open.
    /// </summary>
    public override Dictionary<InputType, double> VuMeterValues => m_vuMeterValues;

    public override bool SetInputGain(InputType signalType, double gain)
    {
      return false;
    }

    public override bool IsSimulated { get; } = true;
    public override bool IsPatientResponsePushed { get; } = false;
    public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency = null)
    {
      // The same 125 for every output, signal and frequency.
      return 125;
    }

    public override T GetInterface<T>()
    {
      if(typeof(T) == typeof(IAudiometerCalibrationStorage))
      {
        // The storage is created with the hardware id, which it uses to name its calibration file.
        return (T)(m_audCalibrationControl = m_audCalibrationControl ?? new SimulatedAudCalibrationStorage(m_hardware.Id));
      }
      if (typeof(T) == typeof(IRemHitCalibration))
      {
        return (T)(m_remCalibration = m_remCalibration ?? new SimulatedRemCalibration());
      }
      if (typeof(T) == typeof(IHitCalibration))
      {
        return (T)(m_hitCalibration = m_hitCalibration ?? new SimulatedHitCalibrations());
      }

      if (typeof(T) == typeof(IHardwareMonitor))
      {
        return (T)(m_monitor = m_monitor ?? new SimulatedSoundMonitor());
      }

      if (typeof(T) == typeof(IAudHardwareDevice))
        return (T)(object) this;

      if (typeof(T) == typeof(IRemHitHardwareDevice))
        return (T)(object)this;

      if (typeof(T) == typeof(IAudiometer))
      {
        // The window handle is resolved from the service provider only when the audiometer is
        // first built.
        return (T)(m_audiometer = m_audiometer ?? new BaseAudiometer(m_hardware, SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle));
      }

      if (typeof(T) == typeof(IOutputControl) || typeof(T) == typeof(IPlaybackControl))
      {
        // IOutputControl and IPlaybackControl share this one cached OutputControl instance.
        return (T)(m_outputControl = m_outputControl ?? new OutputControl(m_hardware, SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle));
      }
      
      return base.GetInterface<T>();
    }

    public override System.Collections.Generic.IList<OutputType> Outputs => m_outputs;

    public override event Action<uint, string> DeviceError;

    public override bool GetInputGainRange(InputType inputType, ref double min, ref double max)
    {
      return false;
    }

    public System.Collections.Generic.IList<double> ProbeGains => null; 
    public System.Collections.Generic.IList<double> ReferenceGains => null;
    public GainHintType ProbeGainHint { get; set; }
  }
}
