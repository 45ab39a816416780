namespace Cores.RemHit
{
	using System;

	using Common.Interfaces.Enums;

	using msclr;

	public abstract partial class BaseFftReader
	{
		/// <summary>
		/// Sets the probe input gain of this ear on the device and restarts the ranging times, so
		/// RangeGain waits before the next step. m_nextGainUpStep is the distance to the next higher
		/// entry of the gain list (0 at its top).
		/// </summary>
		protected virtual void SetProbeGain(double gain)
		{
			using (new @lock(this))
			{
				if (m_gain[1] == gain)
					return;

				m_device.SetInputGain(m_earside == Earside.Right ? InputType.TubeRight : InputType.TubeLeft, gain);
				m_gain[1] = gain;

				var gains = m_remHitDevice?.ProbeGains;
				int index = gains != null ? gains.IndexOf(gain) : -1;
				m_nextGainUpStep = (index >= 0 && index < gains.Count - 1) ? gains[index + 1] - gain : 0.0;

				m_gainSwitchingTime = DateTime.Now;
				m_gainRangeUpTime = m_gainSwitchingTime;
			}
		}
	}
}
