/*
 * Adds routing on top of the base device: subclasses route inputs to outputs with damping, mute
 * inputs, set levels and input gains, report maximum levels and apply settings, while a settable
 * frequency defaults to 1000.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    public unsafe abstract class BaseRoutedHardwareDevice : BaseHardwareDevice, IRoutedHardwareDevice
    {
		/// <summary>
		/// Read and written only through Frequency, with no range check on assignment.
		/// </summary>
		protected int m_frequency = 1000;

		public abstract void SetRoutingValue(OutputType outputType, InputType inputType, double dampning);
		public abstract void ClearRoutingValues(OutputType outputType);
		public abstract bool MuteInput(OutputType outputType, InputType inputType, [MarshalAs(UnmanagedType.U1)] bool mute);

		public abstract void SetLevel(OutputType outputType, double level);
		public abstract bool GetInputGainRange(InputType inputType, ref double min, ref double max);
		public abstract bool SetInputGain(InputType inputType, double gain);
		public abstract double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency);
		public abstract void Apply();

		/// <summary>
		/// Chains to the base so the configuration is resolved before the hardware is stored.
		/// </summary>
		public BaseRoutedHardwareDevice(IHardware hardware) : base(hardware) { }

		public BaseRoutedHardwareDevice() { }

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool MuteOutputs(IList<OutputType> outputTypes, [MarshalAs(UnmanagedType.U1)] bool mute, [MarshalAs(UnmanagedType.U1)] bool wait)
		{
			// The base mutes nothing and returns false; subclasses override it to mute.
			return false;
		}

		public virtual int Frequency { get { return m_frequency; } set { m_frequency = value; } }
	}
}
