using System.IO;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Cores.Core.RemHit;
using Seldavex.MvvmTools.Services;

namespace Cores.Core.Rem
{
    /// <summary>
    /// The REM core: the measuring core with the free-field speaker calibrations, the probe
    /// state monitor of the device, its probe tube calibrator and its MPO control.
    /// </summary>
    public class RemCore : RemHitCore, IRemCore
    {
        /// <summary>File of the speaker calibrations, in the common settings folder.</summary>
        public const string SpeakerCalibrationsFile = "SpeakerCalibrations.json";

        private GeneralRemSettings m_generalRemSettings;
        private ISpeakerCalibrationManager m_speakerCalibrationManager;
        private IHardware m_outputHardware;
        private MpoControl m_mpoControl;

        public RemCore(int coreNumber)
            : base(coreNumber)
        {
        }

        public GeneralRemSettings GeneralRemSettings { get => m_generalRemSettings; set => SetProperty(value, ref m_generalRemSettings); }

        public ISpeakerCalibrationManager SpeakerCalibrationManager => m_speakerCalibrationManager ??= new SpeakerCalibrationManager(
            Path.Combine(SeldavexServiceProvider.ResolveOrDefault<IConfiguration>()?.CommonSettingsPath ?? string.Empty, SpeakerCalibrationsFile));

        public IMpoControl MpoControl => m_mpoControl ??= new MpoControl(this);

        /// <summary>
        /// Hardware that plays the test signal, when another device than the measuring one does;
        /// null plays on the measuring hardware.
        /// </summary>
        public IHardware OutputHardware
        {
            get => m_outputHardware ?? m_hardware;
            set
            {
                if (!SetProperty(value, ref m_outputHardware))
                    return;
                if (TestSignal != null)
                    TestSignal.Hardware = SignalHardware;
            }
        }

        protected override IHardware SignalHardware => OutputHardware;

        protected override IProbeResponseCalibrator CreateProbeResponseCalibrator() => new RemProbeResponseCalibrator(this);

        public IRemProbeStateMonitor ProbeStateMonitor => m_hardware?.Device?.GetInterface<IRemProbeStateMonitor>();
    }
}
