// Stands in for device code not in the first commit: listening to the REM probe microphone on the
// device's monitor output. Switching it on the device is device protocol and is not rebuilt: the
// settings are kept and reported, nothing is sent.
using System.ComponentModel;
using Common.Interfaces.Hardware;

namespace Hardware.SoldaVo
{
    public class ProbeMonitor : IProbeMonitor
    {
        private readonly IHardwareDevice m_device;
        private bool m_isEnabled;
        private int m_level;

        public ProbeMonitor(IHardwareDevice device)
        {
            m_device = device;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                if (m_isEnabled == value)
                    return;
                m_isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        public int Level
        {
            get => m_level;
            set
            {
                if (m_level == value)
                    return;
                m_level = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Level)));
            }
        }
    }
}
