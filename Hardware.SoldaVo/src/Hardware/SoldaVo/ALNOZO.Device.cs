// Stands in for device code not in the first commit. ALNOZO is a real device and its protocol
// (opening it over USB, writing levels, envelopes, routings and switches, reading VU levels and
// calibrated maximum levels) is not rebuilt: the device does not open here, the state the first
// commit's code keeps is held, and nothing is sent. The state fields are the ones ALNOZO.3.cs (an
// older copy, out of the build) declares.
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.SoldaVo
{
    public partial class ALNOZO
    {
        /// <summary>
        /// Routing bits of the device, with the values the older copy ALNOZO.cs writes as numbers.
        /// </summary>
        [Flags]
        internal enum Routings
        {
            TalkTalkMic = 0x01,
            ExtTalkMic = 0x02,
            TalkHead = 0x04,
            RemProbeRight = 0x08,
            RemProbeLeft = 0x10,
            Headphone = 0x20
        }

        /// <summary>
        /// High-pass filter switches of the REM inputs (values as in ALNOZO.cs).
        /// </summary>
        [Flags]
        internal enum AcInSwitches
        {
            RemloZed1L = 0x02,
            RemhiZed1R = 0x08,
            RemloZed2L = 0x40,
            RemhiZed2R = 0x80
        }

        /// <summary>
        /// Envelope bits: one per mixer line, 14 lines (ALNOZO.cs: 0x3fff).
        /// </summary>
        internal enum Envelopes
        {
            None = 0,
            All = 0x3fff
        }

        internal Dictionary<OutputPinType, ALNOZOMixerLine> m_mixerLines;
        internal Dictionary<OutputPinType, double> m_levels;
        internal List<OutputPinType> m_levelsThatNeedUpdate;
        internal Dictionary<OutputPinType, int> m_impedance;
        internal int m_acSwitches; // ac switches
        internal int m_acOutSwitches; // external routings
        internal int m_prevAcOutSwitches; // prev external routings
        internal int m_acOutputSuspended; // output buffers suspended flags
        internal int m_routings;
        internal int m_prevRoutings;
        internal int m_envelopes; // envelopes.
        internal int m_prevEnvelopes; // previous envelopes.
        internal AudiometerEpromStorage m_epromStorage; // eprom settings storage
        internal IRemHitCalibration m_remCalibration; // rem calibration info
        internal IHardwarePowerMonitor m_hardwarePowerMonitor = null;
        internal BaseHardwarePower m_hardwarePower;
        internal ALNOZOSoundMonitor m_monitor = null;
        internal IRemProbeStateMonitor m_remProbeStateMonitor = null;
        internal IProbeMonitor m_probeMonitor = null;
        internal IAudiometer m_audiometer;
        internal IList<OutputType> m_supportedOutputs;
        internal IOutputControl m_outputControl;
        internal IPlaybackControl m_playbackControl;
        internal IFftControl m_fftControl;
        internal bool m_useProbeLeds;
        internal Dictionary<InputType, double> m_vuLevels;

        public ALNOZO(IHardware hardware) : base(hardware, ProductType.AUD, ProductType.REM)
        {
            m_useProbeLeds = true;
            m_mixerLines = new Dictionary<OutputPinType, ALNOZOMixerLine>();
            m_levels = new Dictionary<OutputPinType, double>();
            m_levelsThatNeedUpdate = new List<OutputPinType>();
            m_impedance = new Dictionary<OutputPinType, int>();
            m_vuLevels = new Dictionary<InputType, double>();
            m_supportedOutputs = new List<OutputType>();
            m_hardwarePower = new HardwarePower(this);
            m_remProbeStateMonitor = new ALNOZORemProbeStateMonitor(this);
        }

        /// <summary>
        /// Finding and opening the device is device protocol: it is not found.
        /// </summary>
        public override bool Open(bool quickOpen)
        {
            m_isQuickOpen = quickOpen;
            return false;
        }

        public override Dictionary<InputType, double> VuMeterValues => m_vuLevels;

        /// <summary>
        /// Sends the queued levels and the routing, switch and envelope state.
        /// </summary>
        public override void Apply()
        {
            if (!IsOpen)
                return;
            lock (this)
            {
                m_levelsThatNeedUpdate.Clear();
                UpdateRoutings();
                UpdateAcOutputSwitches();
                UpdateEnvelopes(false);
            }
        }

        /// <summary>
        /// The calibrated maximum level is read from the device: none is known.
        /// </summary>
        public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency)
        {
            return 0.0;
        }

        /// <summary>
        /// Input gains are set on the device: not done here.
        /// </summary>
        public override bool SetInputGain(InputType inputType, double gain)
        {
            return false;
        }

        internal ALNOZOMixerLine GetMixerLine(OutputPinType pin)
        {
            m_mixerLines.TryGetValue(pin, out var line);
            return line;
        }

        internal static int GetEnvelopeBits(OutputPinType pin)
        {
            return 1 << ALNOZOMixerLine.LineIndex(pin);
        }

        internal int SetDampingAmp(OutputPinType outputType, double left, double right)
        {
            return 0;
        }

        internal double CalcHighPassFilterGain(OutputPinType outputType, int frequency)
        {
            return 0.0;
        }

        internal void UpdateEnvelopes(bool wait)
        {
            m_prevEnvelopes = m_envelopes;
        }

        internal void UpdateRoutings()
        {
            m_prevRoutings = m_routings;
        }

        internal void UpdateAcOutputSwitches()
        {
            m_prevAcOutSwitches = m_acOutSwitches;
        }

        private void ReleaseUnmanagedResources()
        {
        }
    }
}
