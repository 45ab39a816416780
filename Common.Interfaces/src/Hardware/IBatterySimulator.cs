/*
 * Declares a disposable device that detects a BatteryPillType, sets voltage and impedance, and
 * reads current.
 */
using System;
using Common.Interfaces.Core.Hit;

namespace Common.Interfaces.Hardware
{
    public interface IBatterySimulator : IDisposable
    {
        BatteryPillType Detect();
        bool SetVoltage(double voltage);
        double GetCurrent();
        bool SetImpedance(double impedance);
    }
}
