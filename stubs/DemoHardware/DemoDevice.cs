// Stand-in for a measuring device (audiometer, REM and HIT unit); no device is rebuilt. The demo
// device is no simulated device and runs in demo mode: for Aud it offers what the simulated device
// (Hardware.SimulatedHardware) offers, the audiometer, here with the tinnitus capability, and its transducers, whose
// calibrations it keeps (DemoCalibration.cs: in the file Calibration\Cache\Demo.cal under the
// configuration's data path), and for REM, LSM and HIT an output control and an FFT control. What
// the output control's speaker plays is what the device's microphones hear: its level spread over
// the analysis bands, nothing else.
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Hardware.SimulatedHardware;

namespace Hardware.DemoHardware
{
  public class DemoDevice : Simulated
  {
    private DemoOutputControl m_output;
    private DemoFftControl m_fft;
    private DemoCalibrationStorage m_calibrations;

    public DemoDevice(IHardware hardware) : base(hardware) { }

    public override bool IsSimulated => false;

    public override bool IsDemoMode => true;

    // The audiometer of the measuring device plays tinnitus signals.
    public override HardwareCaps Capabilities => base.Capabilities | HardwareCaps.AudiometerTinnitus;

    public override void Close()
    {
      m_calibrations = null;
      base.Close();
    }

    public override T GetInterface<T>()
    {
      if (typeof(T) == typeof(IAudiometerCalibrationStorage))
        return (T)(object)(m_calibrations = m_calibrations ?? new DemoCalibrationStorage(m_hardware.Id));
      if (typeof(T) == typeof(IOutputControl) || typeof(T) == typeof(IPlaybackControl))
        return (T)(object)(m_output = m_output ?? new DemoOutputControl(this));
      if (typeof(T) == typeof(IFftControl))
        return (T)(object)(m_fft = m_fft ?? new DemoFftControl(m_hardware, GetInterface<IOutputControl>() as DemoOutputControl));
      return base.GetInterface<T>();
    }
  }
}
