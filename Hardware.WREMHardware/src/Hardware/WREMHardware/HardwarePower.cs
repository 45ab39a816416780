/*
 * Answers power queries for a WREM device. Each call first refreshes the readings with
 * UpdatePower, then reads one entry of the device's Power array, and gives false or null when the
 * refresh fails.
 */
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Hardware.WREMHardware;

#nullable enable
internal partial class HardwarePower : BaseHardwarePower
{
	/// <summary>
	/// Kept as WREM so that Power can be read without a cast.
	/// </summary>
	private WREM m_device;

	public HardwarePower(WREM device)
		: base(device)
	{
		this.m_device = device;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool IsConnected(PowerType power)
	{
		if (this.m_device.UpdatePower(this))
		{
			switch (power)
			{
			case PowerType.Battery:
				// Battery counts as connected on any successful refresh, with no voltage check.
				return true;
			case PowerType.Power:
			{
				double voltage = this.m_device.Power[2];
				// Entry 2 must be strictly above 2.0, so 2.5 passes and 2.0 fails.
				bool connected = voltage > 2.0;
				// KeepAlive keeps this instance reachable until the reading is taken.
				GC.KeepAlive(this);
				return connected;
			}
			case PowerType.Control:
			{
				double voltage = this.m_device.Power[0];
				// Entry 0 must exceed 10.0, so 12.0 passes and 9.5 fails.
				bool connected = voltage > 10.0;
				GC.KeepAlive(this);
				return connected;
			}
			}
		}
		GC.KeepAlive(this);
		return false;
	}

	/// <summary>
	/// Battery and Power both read entry 1, and Control reads entry 0. The result is null when the
	/// refresh fails or the type is not listed.
	/// </summary>
	public override double? GetVoltage(PowerType power)
	{
		if (this.m_device.UpdatePower(this))
		{
			switch (power)
			{
			case PowerType.Battery:
			case PowerType.Power:
			{
				double? result = this.m_device.Power[1];
				GC.KeepAlive(this);
				return result;
			}
			case PowerType.Control:
			{
				double? result = this.m_device.Power[0];
				GC.KeepAlive(this);
				return result;
			}
			}
		}
		GC.KeepAlive(this);
		return null;
	}
}
#nullable disable
