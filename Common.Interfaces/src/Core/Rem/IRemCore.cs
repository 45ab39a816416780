/*
 * REM core adding speaker calibration, output hardware, MPO control and probe state monitoring to
 * the shared RemHit core, with change notification.
 */
using System.ComponentModel;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.Rem
{
    /// <summary>
    /// Represent REM core
    /// </summary>
    public interface IRemCore : IRemHitCore, INotifyPropertyChanged
    {
        ISpeakerCalibrationManager SpeakerCalibrationManager { get; }
        IHardware OutputHardware { set; get; }
        IMpoControl MpoControl { get; }
        IRemProbeStateMonitor ProbeStateMonitor { get; }
    }
}
