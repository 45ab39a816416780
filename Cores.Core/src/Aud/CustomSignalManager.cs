using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The two custom signals (Custom1, Custom2) the audiometer plays from a file. Only a signal
    /// that has a file is offered.
    /// </summary>
    public class CustomSignalManager : ICustomSignalManager
    {
        private readonly CustomSignal[] m_signals = { new CustomSignal { Signal = SignalType.Custom1 }, new CustomSignal { Signal = SignalType.Custom2 } };

        public string GetFile(SignalType signal)
        {
            return m_signals.FirstOrDefault(s => s.Signal == signal)?.Path;
        }

        public double GetCalibrationOffset(SignalType signal)
        {
            return m_signals.FirstOrDefault(s => s.Signal == signal)?.CalibrationOffset ?? 0.0;
        }

        public IEnumerable<ICustomSignal> CustomSignals => m_signals.Where(s => s.Path != null);
    }
}
