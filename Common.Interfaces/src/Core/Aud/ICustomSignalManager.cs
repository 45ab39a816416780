/*
 * Declares a per-SignalType lookup of a file and a calibration offset, plus the list of custom
 * signals.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ICustomSignalManager
    {
        string GetFile(SignalType signal);
        double GetCalibrationOffset(SignalType signal);
        IEnumerable<ICustomSignal> CustomSignals { get; }
    }
}
