/*
 * Exposes the battery simulator of a hearing aid under test through a bindable pill control.
 * Switching IsActive on asks the simulator to detect the pill; switching it off resets PillType to
 * Undefined. Voltage and current calls pass straight through to the simulator. Without a simulator
 * they return Undefined, false or 0.
 */
using System;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// The battery pill of a hearing aid under test, powered by the device's battery simulator.
    /// Activating it detects the pill in place.
    /// </summary>
    public class BatteryPillControl : PropertyChangeHelper, IHitBatteryPill, IDisposable
    {
        private IBatterySimulator m_batterySimulator;
        private BatteryPillType m_pillType;
        private bool m_isActive;

        public BatteryPillControl(IBatterySimulator batterySimulator)
        {
            m_batterySimulator = batterySimulator;
        }

        public IBatterySimulator BatterySimulator
        {
            get => m_batterySimulator;
            // Swapping the simulator does not re-detect; PillType keeps its last value until
            // Detect or a change of IsActive.
            set => SetProperty(value, ref m_batterySimulator);
        }

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting true twice
                // detects only once.
                if (!SetProperty(value, ref m_isActive))
                    return;
                if (m_isActive)
                    Detect();
                else
                    PillType = BatteryPillType.Undefined;
            }
        }

        public BatteryPillType PillType
        {
            get => m_pillType;
            private set => SetProperty(value, ref m_pillType);
        }

        public BatteryPillType Detect()
        {
            // The result is both stored in PillType, which notifies when changed, and returned.
            return PillType = m_batterySimulator?.Detect() ?? BatteryPillType.Undefined;
        }

        public bool SetVoltage(double voltage)
        {
            return m_batterySimulator?.SetVoltage(voltage) ?? false;
        }

        public double GetCurrent()
        {
            return m_batterySimulator?.GetCurrent() ?? 0.0;
        }

        public void Dispose()
        {
            // Turning IsActive off resets PillType to Undefined; the simulator itself is left
            // alone.
            IsActive = false;
        }
    }
}
