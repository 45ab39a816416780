using System;
using Common.Interfaces.Core.Aud;

namespace Cores.AudCore;

// Switching loopback on and off, and keeping the audiometer from recording its own output.
public partial class LoopbackControl
{
    bool ILoopbackControl.IsActive
    {
        get => m_isActive;
        set
        {
            if (m_isActive != value)
            {
                m_isActive = value;
                if (value)
                {
                    CheckSelfDevice();
                }
                // The signal is reapplied so that the channels pick the loopback source up or drop it.
                m_audiometer.m_globalUpdateFlags |= SignalUpdateFlags.SignalType;
                m_audiometer.Update();
            }
            GC.KeepAlive(this);
        }
    }

    // A selected device that is this audiometer's own hardware is dropped.
    void CheckSelfDevice()
    {
        if (m_deviceInfo == null)
        {
            return;
        }
        var hardware = m_audiometer.Hardware;
        foreach (var id in hardware.HardwareIds ?? new[] { hardware.HardwareId })
        {
            if (m_deviceInfo.Match(id))
            {
                m_deviceInfo = null;
                break;
            }
        }
    }
}
