/*
 * Battery pill: detect its type, set a voltage with a success flag, and read the current.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitBatteryPill : INotifyPropertyChanged
    {
        BatteryPillType Detect();
        BatteryPillType PillType { get; }
        bool SetVoltage(double voltage);
        double GetCurrent();
    }
}
