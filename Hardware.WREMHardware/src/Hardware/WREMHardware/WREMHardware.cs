/*
 * Adapts a Bluetooth base hardware device into a two-probe measurement device with the two outputs
 * FFLeft and FFRight. Output levels, routing bits and envelope (mute) bits live in instance fields
 * and are changed under a lock on the instance; routing and envelope masks are sent to the device
 * through UpdateRoutings and UpdateEnvelopes. SetLevel only records a level and queues its pin,
 * while routing changes go through per-pin mixer lines whose state decides which bits of
 * m_routings are set. GetInterface returns either the instance itself or helper objects, most of
 * them created on first request and cached in fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.AudCore;
using Cores.Core.Common;
using Cores.RemHit;
using Seldavex.MvvmTools.Services;
using Hardware.SoldaVo;
using Hardware.CommonHardware;

namespace Hardware.WREMHardware
{
	public partial class WREM : BtAvantHardwareDevice, IBtRemHardwareDevice, IRemHardwareDevice
	{
		/// <summary>
		/// The signal type and frequency play no part: the limit depends only on the pin that the
		/// output type maps to.
		/// </summary>
		public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency)
		{
			return this.GetMaxLevel(this.GetOutputPin(outputType));
		}

		public WREM(IHardware hardware) : base(hardware, ProductType.WREM)
		{
			this.m_probeStatus = new short[2];
			this.m_useProbeLeds = true;
			// If any step below throws, the finally block sees constructed still false and
			// disposes the base part before the exception leaves the constructor.
			bool constructed = false;
			try
			{
				this.m_presetFeatures = 2;
				this.m_productDataAddress = 1024U;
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
				this.m_probeGainHint = GainHintType.Undefined;
				// Only these two entries are added, and Outputs returns this same list instance.
				List<OutputType> supportedOutputs = new List<OutputType>();
				this.m_supportedOutputs = supportedOutputs;
				supportedOutputs.Add(OutputType.FFLeft);
				this.m_supportedOutputs.Add(OutputType.FFRight);
				
				// The GC.KeepAlive calls in this class keep the instance reachable until that
				// point in the method.
				GC.KeepAlive(this);
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// ORs together the envelope bit of every mixer line that currently has an actual signal;
		/// with no mixer lines, or none with a signal, the result is 0.
		/// </summary>
		internal int CalcEnvelopeMask()
		{
			int mask = 0;
			foreach (WREMMixerLine wremmixerLine in this.m_mixerLines.Values)
			{
				if (wremmixerLine.HaveActualSignal)
				{
					mask |= WREM.OutputTypeToEnvelope(wremmixerLine.OutputType);
				}
			}
			GC.KeepAlive(this);
			return mask;
		}

		internal double GetMaxLevel(OutputPinType outputType)
		{
			// Both (the side bits) is stripped so left and right pins of one group share a limit; unknown
			// groups fall back to 131.
			switch (outputType & ~OutputPinType.Both)
			{
			case OutputPinType.FF:
				return 131.0;
			case OutputPinType.FFAmp:
				return 130.0;
			case OutputPinType.MonitorHeadset:
				return 100.0;
			default:
				return 131.0;
			}
		}

		/// <summary>
		/// The same level is passed for both values of the three-argument overload.
		/// </summary>
		internal void SetDampingAmp(OutputPinType outputType, double level)
		{
			this.SetDampingAmp(outputType, level, level);
		}

		/// <summary>
		/// Appends one line per ready probe, left (index 0) before right (index 1). Because
		/// appending to a null string yields just the appended text, the result stays null when the
		/// monitor was never created or no probe is ready. Example: a ready left probe with serial
		/// A1 and 80% charge gives "Left Probe:  s/n: A1 Charge: 80%\n", with two spaces because
		/// serialText begins with one.
		/// </summary>
		internal string GetProbeText()
		{
			string text = null;
			if (this.m_remProbeStateMonitor != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (this.m_remProbeStateMonitor.IsReady((Earside)i))
					{
						string serial = this.m_remProbeStateMonitor.GetSerial((Earside)i);
						int? batteryCharge = this.m_remProbeStateMonitor.GetBatteryCharge((Earside)i);
						string chargeText = (batteryCharge != null) ? string.Format(" Charge: {0}%", batteryCharge) : string.Empty;
						string serialText = (!string.IsNullOrEmpty(serial)) ? string.Format(" s/n: {0}", serial) : string.Empty;
						string sideText = (i == 0) ? "Left" : "Right";
						text += string.Format("{0} Probe: {1}{2}\n", sideText, serialText, chargeText);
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

		private void DisposeManaged()
		{
			this.ReleaseNativeResources();
		}

		/// <summary>
		/// With disposing true, the finally still runs base.Dispose(true) after DisposeManaged,
		/// despite the return. With disposing false, native resources are released and then
		/// base.Dispose(false) runs.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.DisposeManaged();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			try
			{
				this.ReleaseNativeResources();
			}
			finally
			{
				base.Dispose(false);
			}
		}

		public override HardwareCaps Capabilities
		{
			get
			{
				// Adds the overload-state flag to whatever the base device reports.
				return base.Capabilities | HardwareCaps.OVERLOAD_STATE;
			}
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// When the device is not open, this only delegates. Otherwise, unless the device was
		/// opened quickly, zero envelope and routing masks are pushed while the base device is
		/// still open. Mixer lines and levels are dropped only after the base close, and the gain
		/// hint becomes None, which the ProbeGainHint setter treats differently from every other
		/// value.
		/// </summary>
		public override void CloseEx([MarshalAs(UnmanagedType.U1)] bool shutdown)
		{
			if (!base.IsOpen)
			{
				base.CloseEx(shutdown);
				return;
			}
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
				this.m_mixerLines.Clear();
				this.m_levels.Clear();
				this.m_probeGainHint = GainHintType.None;
			}
		}

		/// <summary>
		/// Calls made while the device is closed are ignored. Each pin keeps only its latest level
		/// and appears at most once in the pending list, so repeated calls overwrite the value
		/// without adding duplicates.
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
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// An output like Both is split into a right call and then a left call on the same input.
		/// For a single side, nothing happens when no mixer line exists for the pin. After the
		/// damping is applied, the group's routing bit follows whether the line is still routed
		/// from any input.
		/// </summary>
		public override void SetRoutingValue(OutputType outputType, InputType inputType, double value)
		{
			if (outputType.IsLikeBoth())
			{
				outputType = outputType.Output();
				this.SetRoutingValue(outputType | OutputType.Right, inputType, value);
				this.SetRoutingValue(outputType | OutputType.Left, inputType, value);
				return;
			}
			OutputPinType outputPin = this.GetOutputPin(outputType);
			WREMMixerLine mixerLine = this.GetMixerLine(outputPin);
			if (mixerLine != null)
			{
				mixerLine.SetExternalDamping(this.GetInputPin(inputType), value);
				if (mixerLine.IsRoutedToAny)
				{
					// Each output group owns one routing bit: FF is bit 1, FFAmp is bit 16 and
					// MonitorHeadset is bit 2. The masks -2, -17 and -3 clear exactly that bit, e.g. -17 is
					// ~16.
					switch (outputPin & ~OutputPinType.Both)
					{
					case OutputPinType.FF:
						this.m_routings |= 1;
						break;
					case OutputPinType.FFAmp:
						this.m_routings |= 16;
						break;
					case OutputPinType.MonitorHeadset:
						this.m_routings |= 2;
						break;
					}
				}
				else
				{
					switch (outputPin & ~OutputPinType.Both)
					{
					case OutputPinType.FF:
						this.m_routings &= -2;
						break;
					case OutputPinType.FFAmp:
						this.m_routings &= -17;
						break;
					case OutputPinType.MonitorHeadset:
						this.m_routings &= -3;
						break;
					}
				}
				// If any mixer line is routed from a high-pass input, the BT close timer is
				// stopped and switch bits 1 and 4 (value 5) are set. These bits are only ever set
				// here, never cleared.
				foreach (WREMMixerLine wremmixerLine in this.m_mixerLines.Values)
				{
					if (wremmixerLine.IsRoutedTo(InputPinType.IN_LEFT_HIGH_PASS) || wremmixerLine.IsRoutedTo(InputPinType.IN_RIGHT_HIGH_PASS) || wremmixerLine.IsRoutedTo(InputPinType.OUT_LEFT_HIGH_PASS) || wremmixerLine.IsRoutedTo(InputPinType.OUT_RIGHT_HIGH_PASS))
					{
						base.StopBTCloseTimer();
						this.m_btSwitches |= 5;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Like SetRoutingValue, this splits Both-like outputs into right then left. It mutes every
		/// external damping on the line and clears the group's routing bit; m_routings is only
		/// changed here, not sent.
		/// </summary>
		public override void ClearRoutingValues(OutputType outputType)
		{
			if (outputType.IsLikeBoth())
			{
				outputType = outputType.Output();
				this.ClearRoutingValues(outputType | OutputType.Right);
				this.ClearRoutingValues(outputType | OutputType.Left);
				return;
			}
			OutputPinType outputPin = this.GetOutputPin(outputType);
			WREMMixerLine mixerLine = this.GetMixerLine(outputPin);
			if (mixerLine != null)
			{
				mixerLine.MuteExternalDampings();
				switch (outputPin & ~OutputPinType.Both)
				{
				case OutputPinType.FF:
					this.m_routings &= -2;
					break;
				case OutputPinType.FFAmp:
					this.m_routings &= -17;
					break;
				case OutputPinType.MonitorHeadset:
					this.m_routings &= -3;
					break;
				}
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
		/// IsOpen is tested again inside the lock because the device may close between the first
		/// test and taking the lock. A null list sets every envelope on (unmute) or none (mute).
		/// Otherwise each listed output sets its bit on unmute and clears it on mute.
		/// UpdateEnvelopes is called, and true returned, only when the mask actually changed.
		/// Example: unmuting an output whose bit is already set leaves the mask equal, so nothing
		/// is sent and the result is false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool MuteOutputs(IList<OutputType> outputTypes, [MarshalAs(UnmanagedType.U1)] bool mute, [MarshalAs(UnmanagedType.U1)] bool wait)
		{
			if (!base.IsOpen)
			{
				return false;
			}
			lock (this)
			{
				if (!base.IsOpen)
				{
					return false;
				}
				int previousEnvelopes = this.m_envelopes;
				if (outputTypes == null)
				{
					Envelopes newEnvelopes;
					if (mute)
					{
						newEnvelopes = Envelopes.NONE;
					}
					else
					{
						newEnvelopes = Envelopes.ALL;
					}
					this.m_envelopes = (ushort)newEnvelopes;
				}
				else
				{
					foreach (OutputType outputType in outputTypes)
					{
						if (outputType.IsLikeBoth())
						{
							OutputType bothOutput = outputType.Output();
							if (!mute)
							{
								this.m_envelopes |= WREM.OutputTypeToEnvelope(this.GetOutputPin(bothOutput | OutputType.Right));
								this.m_envelopes |= WREM.OutputTypeToEnvelope(this.GetOutputPin(bothOutput | OutputType.Left));
							}
							else
							{
								this.m_envelopes &= ~WREM.OutputTypeToEnvelope(this.GetOutputPin(bothOutput | OutputType.Right));
								this.m_envelopes &= ~WREM.OutputTypeToEnvelope(this.GetOutputPin(bothOutput | OutputType.Left));
							}
						}
						else if (!mute)
						{
							this.m_envelopes |= WREM.OutputTypeToEnvelope(this.GetOutputPin(outputType));
						}
						else
						{
							this.m_envelopes &= ~WREM.OutputTypeToEnvelope(this.GetOutputPin(outputType));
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
		/// Each of the Right and Left flags selects one mixer line, with the other side's flag
		/// removed before the pin lookup. The line's MuteInput is called before the || so both
		/// lines are always called, and the result is true if either reports true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool MuteInput(OutputType outputType, InputType inputType, [MarshalAs(UnmanagedType.U1)] bool mute)
		{
			InputPinType inputPin = this.GetInputPin(inputType);
			bool muted = false;
			if ((outputType & OutputType.Right) != OutputType.Undefined)
			{
				WREMMixerLine rightMixerLine = this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.Left));
				if (rightMixerLine != null)
				{
					muted = (rightMixerLine.MuteInput(inputPin, mute) || muted);
				}
			}
			if ((outputType & OutputType.Left) != OutputType.Undefined)
			{
				WREMMixerLine leftMixerLine = this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.Right));
				if (leftMixerLine != null)
				{
					muted = (leftMixerLine.MuteInput(inputPin, mute) || muted);
				}
			}
			GC.KeepAlive(this);
			return muted;
		}

		public override Dictionary<InputType, double> VuMeterValues
		{
			get
			{
				return null;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetInputGainRange(InputType inputType, ref double min, ref double max)
		{
			// The non-short-circuit | evaluates both comparisons. Only AUX and HAMMED_FOOT report
			// a range, 0 to 30; every other input returns false and leaves min and max unchanged.
			if (inputType == InputType.AUX | inputType == InputType.HAMMED_FOOT)
			{
				min = 0.0;
				max = 30.0;
				return true;
			}
			return false;
		}

		public sealed override IList<OutputType> Outputs
		{
			get
			{
				return this.m_supportedOutputs;
			}
		}

		public virtual int CoreNumber
		{
			get
			{
				return 2;
			}
		}

		/// <summary>
		/// Two probes match the two sides walked by GetProbeText and the length of m_probeStatus.
		/// </summary>
		public virtual int ProbeNumber
		{
			get
			{
				return 2;
			}
		}

		public virtual IList<double> ProbeGains
		{
			get
			{
				return null;
			}
		}

		public virtual IList<double> ReferenceGains
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// None is ignored. Any other value switches the hint to UNHIDE only on the first such set;
		/// while the hint is already UNHIDE, later sets do nothing. The probe gain is sent only
		/// when an FFT control already exists.
		/// </summary>
		public virtual GainHintType ProbeGainHint
		{
			get
			{
				return this.m_probeGainHint;
			}
			set
			{
				if (value != GainHintType.None && this.m_probeGainHint != GainHintType.UNHIDE)
				{
					this.m_probeGainHint = GainHintType.UNHIDE;
					if (this.m_fftControl != null)
					{
						((ALNOZORemProbeStateMonitor)this.m_remProbeStateMonitor).SetProbeGain(false, 2, 15);
					}
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// Types are tested in order. IAudHardwareDevice and IRemHitHardwareDevice return the
		/// instance itself, and the helpers are cached after first creation. IFftControl first
		/// requests IRemHitCalibration, which can create the calibration and the probe-state
		/// monitor as a side effect. IFirmwareUpdate is not cached: each request calls NeedUpdate
		/// again. Unmatched types go to the base class.
		/// </summary>
		public override unsafe T GetInterface<T>()
		{
			if (typeof(T) == typeof(IAudHardwareDevice))
			{
				GC.KeepAlive(this);
				return (T)((object)this);
			}
			if (typeof(T) == typeof(IRemHitHardwareDevice))
			{
				GC.KeepAlive(this);
				return (T)((object)this);
			}
			
			if (typeof(T) == typeof(IHardwarePowerMonitor))
			{
				if (this.m_hardwarePowerMonitor == null)
				{
					this.m_hardwarePowerMonitor = new HardwarePowerMonitor(new HardwarePower(this), 3);
				}
				return (T)((object)this.m_hardwarePowerMonitor);
			}
			if (typeof(T) == typeof(IPlaybackControl))
			{
				if (this.m_playbackControl == null)
				{
					IntPtr mainWindowHandle = SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle;
					this.m_playbackControl = new AudPlaybackControl(this.m_hardware, mainWindowHandle, false);
				}
				GC.KeepAlive(this);
				return (T)((object)this.m_playbackControl);
			}
			if (typeof(T) == typeof(IOutputControl))
			{
				if (this.m_outputControl == null)
				{
					IntPtr mainWindowHandle = SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle;
					this.m_outputControl = new OutputControl(this.m_hardware, mainWindowHandle);
				}
				GC.KeepAlive(this);
				return (T)((object)this.m_outputControl);
			}
			if (typeof(T) == typeof(IFftControl))
			{
				if (this.m_fftControl == null)
				{
					this.m_fftControl = new ALNOZOFftControl(this.m_hardware, this.GetInterface<IRemHitCalibration>());
				}
				return (T)((object)this.m_fftControl);
			}
			// Both IRemCalibration and IRemHitCalibration fall through these negated checks to the
			// shared calibration code at the end.
			if (typeof(T) != typeof(IRemCalibration))
			{
				if (typeof(T) != typeof(IRemHitCalibration))
				{
					if (typeof(T) == typeof(IRemProbeStateMonitor))
					{
						if (this.m_remProbeStateMonitor == null)
						{
							this.m_remProbeStateMonitor = new ALNOZORemProbeStateMonitor(this);
						}
						GC.KeepAlive(this);
						return (T)((object)this.m_remProbeStateMonitor);
					}
					if (typeof(T) == typeof(IProbeMonitor))
					{
						// A new probe monitor is created only when the firmware version is at
						// least 214 and a mode switch exists; otherwise the cached field is
						// returned, which may be null.
						if (FirmwareUpdate.FirmwareVersion >= 214 && this.m_probeMonitor == null && this.m_modeSwitch != null)
						{
							this.m_probeMonitor = new ProbeMonitor(this);
						}
						return (T)((object)this.m_probeMonitor);
					}
					if (typeof(T) != typeof(IFirmwareUpdate))
					{
						return base.GetInterface<T>();
					}
					FirmwareUpdate firmware = FirmwareUpdate.NeedUpdate(this.m_hardware, this.m_configuration);
					GC.KeepAlive(this);
					return (T)((object)firmware);
				}
			}
			// The calibration is created only when a mode switch exists, and it reuses the
			// probe-state monitor returned by GetInterface. Without a mode switch, the current
			// field is returned as it stands, possibly null.
			if (this.m_remCalibration == null && this.m_modeSwitch != null)
			{
				IRemProbeStateMonitor probeStateMonitor = this.GetInterface<IRemProbeStateMonitor>();
				this.m_remCalibration = new ALNOZORemCalibration((ALNOZORemProbeStateMonitor)probeStateMonitor);
			}
			return (T)((object)this.m_remCalibration);
		}

		/// <summary>
		/// Mixer lines keyed by output pin; emptied on close.
		/// </summary>
		private Dictionary<OutputPinType, WREMMixerLine> m_mixerLines;

		private int m_prevRoutings;

		/// <summary>
		/// Routing bits per output group: 1 for FF, 2 for MonitorHeadset and 16 for FFAmp.
		/// </summary>
		private int m_routings;

		private Dictionary<OutputPinType, double> m_levels;

		/// <summary>
		/// Pins whose level in m_levels was set since they were queued; each pin appears at most
		/// once.
		/// </summary>
		private List<OutputPinType> m_levelsThatNeedUpdate;

		private int m_setEnvelopes;

		private int m_prevEnvelopes;

		/// <summary>
		/// Envelope bits from OutputTypeToEnvelope: a set bit marks an unmuted output, and a
		/// cleared bit a muted one.
		/// </summary>
		private int m_envelopes;

		private List<OutputType> m_supportedOutputs;

		private double m_prevMicGain;

		/// <summary>
		/// One entry per probe side.
		/// </summary>
		private short[] m_probeStatus;
	}
}
