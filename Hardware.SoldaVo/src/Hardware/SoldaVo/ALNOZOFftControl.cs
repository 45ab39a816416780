// Stands in for device code not in the first commit: the FFT core of the ALNOZO device, which
// reads the REM microphones through the device. The device's audio capture is not rebuilt: the core
// does not activate, offers no measurements and measures nothing; its settings are kept.
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.SoldaVo
{
    public class ALNOZOFftControl : IFftControl
    {
        private readonly IHardware m_hardware;
        private readonly IRemHitCalibration m_calibration;
        private readonly double[] m_probeGains = new double[2];

        public ALNOZOFftControl(IHardware hardware, IRemHitCalibration calibration)
        {
            m_hardware = hardware;
            m_calibration = calibration;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int MinFrequency { get; set; }
        public int MaxFrequency { get; set; }
        public int OctaveDivider { get; set; }
        public bool FillEmptyBins { get; set; }
        public int TransformsPerSecond { get; set; }
        public int Channel { get; set; }
        public Dispatcher Dispatcher { get; set; }
        public double Latency => 0.0;

        public int CoreNumber => 2;
        public IMeasurement[] Measurement { get; } = new IMeasurement[0];
        public IRmsStreamMeasurement[] RmsStreamMeasurement { get; } = new IRmsStreamMeasurement[0];
        public ISampleStreamControl SampleStreamControl => null;
        public MicrophoneSystem MicrophoneSystem => default(MicrophoneSystem);
        public IHardware Hardware => m_hardware;

        public GainControlMode ProbeGainControlMode { get; set; }
        public GainControlMode ReferenceGainControlMode { get; set; }

        /// <summary>
        /// Capture needs the device: false.
        /// </summary>
        public bool Activate() => false;

        public void Deactivate()
        {
        }

        public void Start(Earside earside = Earside.Both)
        {
        }

        public void Stop()
        {
        }

        public bool IsRunning => false;

        public void SetProbeGain(int channel, double gain) => m_probeGains[channel] = gain;

        public double GetProbeGain(int channel) => m_probeGains[channel];

        public void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ = 1.0, bool isQ = false)
        {
        }

        public void Dispose()
        {
        }
    }
}
