/*
 * Declares property-change-raising monitor controls: an active switch and signal, masking and
 * talk-back channels. Each channel has an enable flag, a settable level and a read-only range
 * tuple, and the interface also exposes the signal ear side, the MonitorCaps and the
 * ISuspendUpdate members.
 */
using System;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IHardwareMonitor : INotifyPropertyChanged, ISuspendUpdate
    {
        MonitorCaps Capabilities { get; }

        bool IsActive { get; set; }

        bool IsSignalEnabled { get; set; }
        bool IsMaskingEnabled { get; set; }
        bool IsTalkBackEnabled { get; set; }

        double SignalLevel { get; set; }
        Tuple<double, double> SignalLevelRange { get; }
        double MaskingLevel { get; set; }
        Tuple<double, double> MaskingLevelRange { get; }

        double TalkBackLevel { get; set; }
        Tuple<double, double> TalkBackLevelRange { get; }
        Earside SignalSide { get; set; }
    }
}
