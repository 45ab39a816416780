// Stands in for device code not in the first commit: the audiometer calibration kept in the
// device's EPROM. Reading and writing the EPROM is device protocol and is not rebuilt: nothing
// loads or saves, calibrations added here are held in memory.
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;

namespace Hardware.SoldaVo
{
    internal unsafe class AudiometerEpromStorage : IAudiometerCalibrationStorage
    {
        private readonly List<ITransducerCalibration> m_calibrations = new List<ITransducerCalibration>();
        private readonly IHardware m_hardware;
        private readonly CModeSwitch* m_modeSwitch;
        private readonly int m_size;

        public AudiometerEpromStorage(IHardware hardware, CModeSwitch* modeSwitch, int size)
        {
            m_hardware = hardware;
            m_modeSwitch = modeSwitch;
            m_size = size;
        }

        public bool IsReadOnly => false;

        public ITransducerOutputMap OutputMap { get; set; }

        public IEnumerable<ITransducerCalibration> Calibrations => m_calibrations;

        public void Add(ITransducerCalibration calibration) => m_calibrations.Add(calibration);

        public void Remove(string transducerId) => m_calibrations.RemoveAll(c => c.TransducerId == transducerId);

        public bool Load() => false;

        public bool Save() => false;

        public void Clear() => m_calibrations.Clear();
    }
}
