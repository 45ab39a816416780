// Stands in for device code not in the first commit. WREM is a real device and its protocol
// (opening it over USB, writing levels, envelopes, routings and switches) is not rebuilt: the device
// does not open here, the state the first commit's code keeps is held, and nothing is sent. The
// service fields are the ones WREMDevice.cs (an older copy, out of the build) declares.
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.WREMHardware
{
	public partial class WREM
	{
		/// <summary>
		/// Envelope bits: one per mixer line, the bits of the device's pin mask
		/// (Module1.OutputTypeToPinMask); all of them make 4047, the value m_prevEnvelopes starts at.
		/// </summary>
		internal enum Envelopes
		{
			NONE = 0,
			ALL = 0xFCF
		}

		internal IRemHitCalibration m_remCalibration;
		internal IHardwarePowerMonitor m_hardwarePowerMonitor;
		internal IRemProbeStateMonitor m_remProbeStateMonitor;
		internal IProbeMonitor m_probeMonitor;
		internal IOutputControl m_outputControl;
		internal IPlaybackControl m_playbackControl;
		internal IFftControl m_fftControl;
		internal bool m_useProbeLeds;

		/// <summary>
		/// Finding and opening the device is device protocol: it is not found.
		/// </summary>
		public override bool Open(bool quickOpen)
		{
			m_isQuickOpen = quickOpen;
			return false;
		}

		/// <summary>
		/// Sends the queued levels and the routing and envelope state.
		/// </summary>
		public override void Apply()
		{
			if (!IsOpen)
				return;
			lock (this)
			{
				m_levelsThatNeedUpdate.Clear();
				UpdateRoutings();
				UpdateEnvelopes(false);
			}
		}

		/// <summary>
		/// Input gains are set on the device: not done here.
		/// </summary>
		public override bool SetInputGain(InputType inputType, double gain)
		{
			return false;
		}

		internal WREMMixerLine GetMixerLine(OutputPinType pin)
		{
			m_mixerLines.TryGetValue(pin, out var line);
			return line;
		}

		internal static int OutputTypeToEnvelope(OutputPinType pin)
		{
			return Module1.OutputTypeToPinMask(pin);
		}

		internal int SetDampingAmp(OutputPinType outputType, double left, double right)
		{
			return 0;
		}

		internal void UpdateEnvelopes(bool wait)
		{
			m_prevEnvelopes = m_envelopes;
		}

		internal void UpdateRoutings()
		{
			m_prevRoutings = m_routings;
		}

		private void ReleaseNativeResources()
		{
		}
	}
}
