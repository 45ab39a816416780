/*
 * Mutes an ALNOZO device's AC outputs while a CAcMuter lives: the constructor saves the device's
 * previous switch mask, zeroes the switches, pushes them to the device and raises
 * m_acOutputSuspended; ReleaseMute, run by Dispose or the finalizer, undoes each step.
 */
using System;

internal partial class CAcMuter : IDisposable
{
    private int m_prevOutSwitches;
    private Hardware.SoldaVo.ALNOZO m_device;
    public CAcMuter(Hardware.SoldaVo.ALNOZO device)
        : this(device, true)
    {
    }

    public CAcMuter(Hardware.SoldaVo.ALNOZO device, bool mute)
    {
        m_device = device;
		// Mutes only when asked and the saved mask is positive; otherwise -1 marks that there is
		// nothing to restore.
		if(mute && m_device.m_prevAcOutSwitches > 0)
		{
			m_prevOutSwitches = m_device.m_prevAcOutSwitches;
			m_device.m_acOutSwitches = 0;
			m_device.UpdateAcOutputSwitches();
			
			++m_device.m_acOutputSuspended;
            Module1.Sleep(20);
		}
		else
		{
			m_prevOutSwitches = -1;
		}
    }
    
    ~CAcMuter()
    {
        ReleaseMute();
    }


    void ReleaseMute()
    {
        if (m_prevOutSwitches > 0)
        {
            --m_device.m_acOutputSuspended;
            m_device.m_acOutSwitches = m_prevOutSwitches;
            // Resetting to -1 makes any later ReleaseMute call do nothing.
            m_prevOutSwitches = -1;
            Module1.Sleep(700);
            m_device.UpdateAcOutputSwitches();
        }
    }

    protected virtual void Dispose(bool explicitDisposing)
    {
        if (explicitDisposing)
        {
            ReleaseMute();
        }
        else
        {
            ReleaseMute();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
