/*
 * Adapts the WREM device to the shared hardware interfaces by mapping output and input types to
 * device pins and per-pin mixer lines. Routing and envelope state live in bit-set fields that
 * change under lock(this): SetRoutingValue and ClearRoutingValues keep m_routings in step with
 * each mixer line, and MuteOutputs edits m_envelopes. CloseEx zeroes both sets and passes them
 * through UpdateEnvelopes and UpdateRoutings before the base close. SetLevel records levels and
 * marks pins as pending instead of writing them at once. GetInterface creates helper objects on
 * first request and caches them in fields, and ReleaseDevice disposes the output and FFT controls
 * among them.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using Hardware.CommonHardware;
using Common.Interfaces.Configuration;
using Cores.Core.Aud;
using Cores.Core.Common;
using Cores.RemHit;

namespace Hardware.WREMHardware;

public partial class WREM : BtAvantHardwareDevice, IRemHardwareDevice, IBtRemHardwareDevice
{
	/// <summary>
	/// Mixer line for each output pin; CalcEnvelopeMask and the AccExt scan in SetRoutingValue walk
	/// its values.
	/// </summary>
	internal Dictionary<OutputPinType, WREMMixerLine> m_mixerLines;

	/// <summary>
	/// Latest level requested for each output pin; SetLevel overwrites the entry for a pin on each
	/// call.
	/// </summary>
	internal Dictionary<OutputPinType, double> m_levels;

	/// <summary>
	/// Pins whose level in m_levels is pending; SetLevel adds a pin at most once, so repeated calls
	/// for one pin leave a single entry.
	/// </summary>
	internal List<OutputPinType> m_levelsThatNeedUpdate;

	internal LedColors m_ledColor;

	/// <summary>
	/// Bit set of outputs that have at least one routed input: Phone 1, Aux 2, Fm 16.
	/// </summary>
	internal int m_routings;

	internal int m_prevRoutings;

	internal double m_prevMicGain;

	internal short[] m_probeStatus;

	/// <summary>
	/// Bit set holding one CHardwareDev.EnvelopeBit per open output pin; MuteOutputs sets and
	/// clears bits, and CloseEx zeroes it.
	/// </summary>
	internal int m_envelopes;

	internal int m_setEnvelopes;

	internal int m_prevEnvelopes;

	internal IRemHitCalibration? m_remCalibration;

	internal IHardwarePowerMonitor? m_hardwarePowerMonitor;

	internal IRemProbeStateMonitor? m_remProbeStateMonitor;

	internal IProbeMonitor? m_probeMonitor;

	internal IList<OutputType> m_supportedOutputs;

	internal IOutputControl? m_outputControl;

	internal IPlaybackControl? m_playbackControl;

	internal IFftControl? m_fftControl;

	internal bool m_useProbeLeds;

	/// <summary>
	/// GetInterface creates a ProbeMonitor only when this is at least 214.
	/// </summary>
	internal int m_firmwareVersion;

	internal GainPoint[]? m_referenceCaibrationCurve;

	/// <summary>
	/// ORs together the envelope bits of the mixer lines that have an actual signal. With no lines,
	/// or with no line carrying a signal, the result is 0.
	/// </summary>
	internal int CalcEnvelopeMask()
	{
		int num = 0;
		foreach (WREMMixerLine value in this.m_mixerLines.Values)
		{
			if (value.HaveActualSignal)
			{
				num |= CHardwareDev.EnvelopeBit(value.OutputType);
			}
		}
		GC.KeepAlive(this);
		return num;
	}

	public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency)
	{
		return this.GetMaxLevel(this.GetOutputPin(outputType));
	}

	/// <summary>
	/// Gives the maximum level of a pin after masking it with the same constant that
	/// SetRoutingValue uses. Phone gives 131, Fm gives 130 and Aux gives 100, and any other pin
	/// falls back to 131.
	/// </summary>
	internal double GetMaxLevel(OutputPinType outputType)
	{
		switch (outputType & (OutputPinType)(-1610612737))
		{
		case OutputPinType.Phone:
			return 131.0;
		case OutputPinType.Fm:
			return 130.0;
		case OutputPinType.Aux:
			return 100.0;
		default:
			return 131.0;
		}
	}

	internal void SetDampingAmp(OutputPinType outputType, double level)
	{
		this.SetDampingAmp(outputType, level, level);
	}

	/// <summary>
	/// Adds one line per ready probe, left (index 0) before right (index 1), and includes serial
	/// and charge only when they are present. For example, with only the left probe ready, serial
	/// 123 and charge 80, the result is "Left Probe:  s/n: 123 Charge: 80%\n". The result is null
	/// when there is no monitor or no probe is ready.
	/// </summary>
	internal string? GetProbeText()
	{
		string? text = null;
		if (this.m_remProbeStateMonitor != null)
		{
			for (int i = 0; i < 2; i++)
			{
				if (this.m_remProbeStateMonitor.IsReady((Earside)i))
				{
					string text2 = this.m_remProbeStateMonitor.GetSerial((Earside)i);
					int? batteryCharge = this.m_remProbeStateMonitor.GetBatteryCharge((Earside)i);
					string text3 = (batteryCharge.HasValue ? $" Charge: {batteryCharge}%" : string.Empty);
					string text4 = ((!string.IsNullOrEmpty(text2)) ? $" s/n: {text2}" : string.Empty);
					string text5 = ((i == 0) ? "Left" : "Right");
					text = string.Concat(text, $"{text5} Probe: {text4}{text3}\n");
				}
			}
		}
		GC.KeepAlive(this);
		return text;
	}

	protected override OutputPinType GetOutputPin(OutputType outputType)
	{
		return base.GetOutputPin(outputType);
	}

	/// <summary>
	/// If anything throws before flag becomes true, the finally calls base.Dispose(true) on the
	/// partly built object before the exception propagates.
	/// </summary>
	public WREM(IHardware hardware)
		: base(hardware, ProductType.WREM)
	{
		this.m_probeStatus = new short[2];
		this.m_useProbeLeds = true;
		bool flag = false;
		try
		{
			this.m_presetFeatures = 2;
			this.m_productDataAddress = 1024u;
			this.m_mixerLines = new Dictionary<OutputPinType, WREMMixerLine>();
			this.m_levelsThatNeedUpdate = new List<OutputPinType>();
			this.m_levels = new Dictionary<OutputPinType, double>();
			this.m_setEnvelopes = 0;
			this.m_envelopes = 0;
			this.m_prevEnvelopes = 4047;
			this.m_prevRoutings = 0;
			this.m_routings = 0;
			this.m_prevMicGain = 0.0;
			this.m_prevBtSwitches = 0;
			this.m_btSwitches = 0;
			// Only AudioOut and RemOut are reported through Outputs.
			List<OutputType> list = new List<OutputType>();
			this.m_supportedOutputs = list;
			list.Add(OutputType.AudioOut);
			this.m_supportedOutputs.Add(OutputType.RemOut);
			GC.KeepAlive(this);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Closes with shutdown, then disposes the cached output and FFT controls and nulls their
	/// fields, so a later GetInterface call would build new ones. The playback control, the
	/// monitors and the calibration are left as they are.
	/// </summary>
	private void ReleaseDevice()
	{
		this.CloseEx(shutdown: true);
		IOutputControl? outputControl = this.m_outputControl;
		if (outputControl != null)
		{
			((IDisposable)outputControl).Dispose();
			this.m_outputControl = null;
		}
		IFftControl? fftControl = this.m_fftControl;
		if (fftControl != null)
		{
			((IDisposable)fftControl).Dispose();
			this.m_fftControl = null;
		}
	}

	private void DestroyDevice()
	{
		this.ReleaseDevice();
	}

	public override void Close()
	{
		this.CloseEx(shutdown: false);
	}

	/// <summary>
	/// When the device is open and not quick-opened, this zeroes envelopes and routings and passes
	/// both on under the lock before the base close runs. When the device is not open, only the
	/// base close runs.
	/// </summary>
	public override void CloseEx([MarshalAs(UnmanagedType.U1)] bool shutdown)
	{
		if (base.IsOpen)
		{
			lock (this)
			{
				if (!this.m_isQuickOpen)
				{
					this.m_envelopes = 0;
					this.UpdateEnvelopes(false);
					this.m_routings = 0;
					this.UpdateRoutings();
				}
				base.CloseEx(shutdown);
			}
		}
		else
		{
			base.CloseEx(shutdown);
		}
	}

	/// <summary>
	/// Does nothing when the device is closed. Calling it twice for one output keeps the second
	/// level and a single pending entry.
	/// </summary>
	public override void SetLevel(OutputType outputType, double level)
	{
		if (base.IsOpen)
		{
			lock (this)
			{
				OutputPinType outputPin = this.GetOutputPin(outputType);
				this.m_levels[outputPin] = level;
				if (!this.m_levelsThatNeedUpdate.Contains(outputPin))
				{
					this.m_levelsThatNeedUpdate.Add(outputPin);
				}
			}
			GC.KeepAlive(this);
		}
	}

	public override void SetRoutingValue(OutputType outputType, InputType inputType, double value)
	{
		// A both-sides output is split into its left and right selectors, and a recursive call
		// handles each side.
		if (outputType.IsLikeBoth())
		{
			OutputType output = outputType.Output();
			this.SetRoutingValue(output | OutputType.LeftSelector, inputType, value);
			this.SetRoutingValue(output | OutputType.RightSelector, inputType, value);
			return;
		}
		OutputPinType outputPin = this.GetOutputPin(outputType);
		WREMMixerLine mixerLine = this.GetMixerLine(outputPin);
		if (mixerLine != null)
		{
			mixerLine.SetExternalDamping(this.GetInputPin(inputType), value);
			// The line's family bit (Phone 1, Fm 16, Aux 2, otherwise 0) is set while the line has
			// any routed input and cleared once it has none. For example, with routings at 3, the
			// Aux line losing its last input gives 3 & ~2 = 1.
			if (mixerLine.IsRoutedToAny)
			{
				int num = 0;
				OutputPinType outputPinType = outputPin & (OutputPinType)(-1610612737);
				num = outputPinType switch
				{
					OutputPinType.Phone => 1, 
					OutputPinType.Fm => 16, 
					OutputPinType.Aux => 2, 
					_ => 0, 
				};
				this.m_routings |= num;
			}
			else
			{
				int num = 0;
				OutputPinType outputPinType2 = outputPin & (OutputPinType)(-1610612737);
				num = outputPinType2 switch
				{
					OutputPinType.Phone => 1, 
					OutputPinType.Fm => 16, 
					OutputPinType.Aux => 2, 
					_ => 0, 
				};
				this.m_routings &= ~num;
			}
			// Checks every line, not only the one just changed. At the first line routed from any
			// AccExt input, this stops the BT close timer, ORs 5 into m_btSwitches and leaves the
			// loop.
			foreach (WREMMixerLine current in this.m_mixerLines.Values)
			{
				if (current.IsRoutedTo(InputPinType.AccExt1) || current.IsRoutedTo(InputPinType.AccExt2) || current.IsRoutedTo(InputPinType.AccExt3) || current.IsRoutedTo(InputPinType.AccExt4))
				{
					base.StopBTCloseTimer();
					this.m_btSwitches |= 5;
					break;
				}
			}
		}
	}

	public override void ClearRoutingValues(OutputType outputType)
	{
		if (outputType.IsLikeBoth())
		{
			OutputType output = outputType.Output();
			this.ClearRoutingValues(output | OutputType.LeftSelector);
			this.ClearRoutingValues(output | OutputType.RightSelector);
			return;
		}
		OutputPinType outputPin = this.GetOutputPin(outputType);
		WREMMixerLine mixerLine = this.GetMixerLine(outputPin);
		if (mixerLine != null)
		{
			// Mutes all external dampings of the line and clears its family bit from m_routings,
			// using the same bit values as SetRoutingValue.
			mixerLine.MuteExternalDampings();
			int num = 0;
			OutputPinType outputPinType = outputPin & (OutputPinType)(-1610612737);
			num = outputPinType switch
			{
				OutputPinType.Phone => 1, 
				OutputPinType.Fm => 16, 
				OutputPinType.Aux => 2, 
				_ => 0, 
			};
			this.m_routings &= ~num;
			GC.KeepAlive(this);
		}
	}

	public override void SetProbeLed(Earside side, LedColors ledColor)
	{
	}

	public override bool UseProbeLeds
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return this.m_useProbeLeds;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			this.m_useProbeLeds = value;
		}
	}

	/// <summary>
	/// A null list sets every envelope when unmuting and clears them all when muting. Otherwise
	/// each listed output's bit is set or cleared, and both-sides outputs are split into left and
	/// right. UpdateEnvelopes runs only when the mask changed, and the return value reports whether
	/// it did, so muting an already muted output returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public override bool MuteOutputs(IList<OutputType>? outputTypes, [MarshalAs(UnmanagedType.U1)] bool mute, [MarshalAs(UnmanagedType.U1)] bool wait)
	{
		if (!base.IsOpen)
		{
			return false;
		}
		lock (this)
		{
			// IsOpen is checked again inside the lock because the device can close between the
			// first check and taking the lock.
			if (!base.IsOpen)
			{
				return false;
			}
			int previousEnvelopes = this.m_envelopes;
			if (outputTypes == null)
			{
				Envelopes envelopes = mute ? Envelopes.None : Envelopes.All;
				this.m_envelopes = (ushort)envelopes;
			}
			else
			{
				foreach (OutputType item in outputTypes)
				{
					if (item.IsLikeBoth())
					{
						OutputType outputType = item.Output();
						if (!mute)
						{
							this.m_envelopes |= CHardwareDev.EnvelopeBit(this.GetOutputPin(outputType | OutputType.LeftSelector));
							this.m_envelopes |= CHardwareDev.EnvelopeBit(this.GetOutputPin(outputType | OutputType.RightSelector));
						}
						else
						{
							this.m_envelopes &= ~CHardwareDev.EnvelopeBit(this.GetOutputPin(outputType | OutputType.LeftSelector));
							this.m_envelopes &= ~CHardwareDev.EnvelopeBit(this.GetOutputPin(outputType | OutputType.RightSelector));
						}
					}
					else if (!mute)
					{
						this.m_envelopes |= CHardwareDev.EnvelopeBit(this.GetOutputPin(item));
					}
					else
					{
						this.m_envelopes &= ~CHardwareDev.EnvelopeBit(this.GetOutputPin(item));
					}
				}
			}
			bool changed = previousEnvelopes != this.m_envelopes;
			if (changed)
			{
				this.UpdateEnvelopes(wait);
			}
			return changed;
		}
	}

	/// <summary>
	/// Acts on the left line when the left selector bit is set and on the right line when the right
	/// bit is set, removing the other side's selector before looking up the pin. Returns true if
	/// either line's MuteInput returned true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public override bool MuteInput(OutputType outputType, InputType inputType, [MarshalAs(UnmanagedType.U1)] bool mute)
	{
		InputPinType inputPin = this.GetInputPin(inputType);
		bool flag = false;
		if ((outputType & OutputType.LeftSelector) != 0 && this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.RightSelector)).MuteInput(inputPin, mute))
		{
			flag = true;
		}
		if ((outputType & OutputType.RightSelector) != 0 && this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.LeftSelector)).MuteInput(inputPin, mute))
		{
			flag = true;
		}
		GC.KeepAlive(this);
		return flag;
	}

	public override Dictionary<InputType, double> VuMeterValues
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Only PhoneIn and ExtInput have a gain range, 0 to 30. Other inputs return false and leave
	/// min and max untouched.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public override bool GetInputGainRange(InputType inputType, ref double min, ref double max)
	{
		switch (inputType)
		{
		case InputType.PhoneIn:
		case InputType.ExtInput:
			min = 0.0;
			max = 30.0;
			return true;
		default:
			return false;
		}
	}

	public sealed override IList<OutputType> Outputs
	{
		get
		{
			return this.m_supportedOutputs;
		}
	}

	/// <summary>
	/// IAudHardwareDevice and IRemHitHardwareDevice return this device. Each other helper is
	/// created on its first request and cached, so later requests get the same object. Types not
	/// listed here go to the base class.
	/// </summary>
	public override unsafe T GetInterface<T>()
	{
		if (typeof(T) == typeof(IAudHardwareDevice))
		{
			GC.KeepAlive(this);
			return (T)(object)this;
		}
		if (typeof(T) == typeof(IRemHitHardwareDevice))
		{
			GC.KeepAlive(this);
			return (T)(object)this;
		}
		if (typeof(T) == typeof(IHardwarePowerMonitor))
		{
			if (this.m_hardwarePowerMonitor == null)
			{
				this.m_hardwarePowerMonitor = new Cores.Core.Common.HardwarePowerMonitor(new HardwarePower(this), 3);
			}
			return (T)(object)this.m_hardwarePowerMonitor;
		}
		if (typeof(T) == typeof(IPlaybackControl))
		{
			if (this.m_playbackControl == null)
			{
				IntPtr mainWindowHandle = SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle;
				this.m_playbackControl = new AudPlaybackControl(this.m_hardware, mainWindowHandle);
			}
			GC.KeepAlive(this);
			return (T)(object)this.m_playbackControl;
		}
		if (typeof(T) == typeof(IOutputControl))
		{
			if (this.m_outputControl == null)
			{
				IntPtr mainWindowHandle2 = SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle;
				this.m_outputControl = new OutputControl(this.m_hardware, mainWindowHandle2);
			}
			GC.KeepAlive(this);
			return (T)(object)this.m_outputControl;
		}
		if (typeof(T) == typeof(IFftControl))
		{
			if (this.m_fftControl == null)
			{
				// The FFT control gets the calibration from this same method, which may create the
				// calibration at that point.
				this.m_fftControl = new SoldaVo.ALNOZOFftControl(this.m_hardware, this.GetInterface<IRemHitCalibration>());
			}
			return (T)(object)this.m_fftControl;
		}
		// Both calibration interfaces share one cached ALNOZORemCalibration built on the probe
		// state monitor. It stays null while m_modeSwitch is null. The probe monitor also stays
		// null then, or while the firmware is below 214, and null is returned in those cases.
		if (!(typeof(T) == typeof(IRemCalibration)) && !(typeof(T) == typeof(IRemHitCalibration)))
		{
			if (typeof(T) == typeof(IRemProbeStateMonitor))
			{
				if (this.m_remProbeStateMonitor == null)
				{
					this.m_remProbeStateMonitor = new SoldaVo.ALNOZORemProbeStateMonitor(this);
				}
				return (T)(object)this.m_remProbeStateMonitor;
			}
			if (typeof(T) == typeof(IProbeMonitor))
			{
				if (this.m_firmwareVersion >= 214 && this.m_probeMonitor == null && this.m_modeSwitch != null)
				{
					this.m_probeMonitor = new ProbeMonitor(this);
				}
				return (T)(object)this.m_probeMonitor;
			}
			return base.GetInterface<T>();
		}
		if (this.m_remCalibration == null && this.m_modeSwitch != null)
		{
			this.m_remCalibration = new SoldaVo.ALNOZORemCalibration((SoldaVo.ALNOZORemProbeStateMonitor)(object)this.GetInterface<IRemProbeStateMonitor>());
		}
		return (T)(object)this.m_remCalibration;
	}

	/// <summary>
	/// Both paths release the device and then run the base Dispose with the same flag, even if
	/// releasing throws. The disposing path goes through DestroyDevice, which only calls
	/// ReleaseDevice.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.DestroyDevice();
				return;
			}
			finally
			{
				base.Dispose(true);
			}
		}
		try
		{
			this.ReleaseDevice();
		}
		finally
		{
			base.Dispose(false);
		}
	}
}
