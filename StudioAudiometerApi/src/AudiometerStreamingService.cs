/*
 * Extends the audiometer service with a streaming mode (exclusive or shared), information about
 * the streaming device and per-ear tables of level offsets. Offsets are worked out lazily. Update,
 * a successful SetTransducer and Activate only mark them stale, and GetLevelOffsets rebuilds them
 * only when they are stale and the underlying base-class audiometer is active. Device info is
 * copied once, the first time the active audiometer reports it. The streaming mode and the
 * underlying audiometer are base-class fields.
 */
using System.Collections.Generic;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace StudioAudiometerApi
{
    // internal: not in api/sdk

    internal class AudiometerStreamingService : AudiometerService, IAudiometerStreamingService
    {
        /// <summary>
        /// Stays true until a calculation pass runs while the audiometer is active.
        /// </summary>
        bool m_offsetNeedUpdate;
        /// <summary>
        /// Only Left and Right are keys; asking GetLevelOffsets for any other Earside throws
        /// KeyNotFoundException.
        /// </summary>
        readonly Dictionary<Earside, List<OffsetPoint>> m_offsets = new Dictionary<Earside, List<OffsetPoint>>() { { Earside.Left, new List<OffsetPoint>() }, { Earside.Right, new List<OffsetPoint>() } };
        /// <summary>
        /// Null until an active audiometer first reports device info; once set it is never
        /// replaced.
        /// </summary>
        StreamingDeviceInfo m_deviceInfo;

        public AudiometerStreamingService(IHardware hardware, IConfiguration configuration) : base(hardware, configuration)
        {
            // HERE implicit: SharedStreaming = false, i.e. Exclusive

            m_streamingMode = StreamingMode.Exclusive;
            // Fills the info only if the underlying audiometer is already active; otherwise
            // Activate tries again.
            SetInfo();
        }

        public bool SharedStreaming
        {
            get
            {
                return m_streamingMode == StreamingMode.Shared;
            }
            set
            {
                m_streamingMode = value ? StreamingMode.Shared : StreamingMode.Exclusive;
            }
        }

        public StreamingDeviceInfo StreamingDeviceInfo => m_deviceInfo;

        /// <summary>
        /// After the base activation, offsets are forced stale, and a first capture of device info
        /// is attempted.
        /// </summary>
        protected override void Activate()
        {
            base.Activate();

            // forced update because transducers are still same perhaps, but something other is different here
            m_offsetNeedUpdate = true;
            SetInfo();
        }

        void SetInfo()
        {
            // The first successful capture is kept; later calls leave it unchanged.
            if (m_deviceInfo == null)
            {
                if (m_audiometer?.IsActive == true)
                {
                    IStreamingDeviceInfo deviceInfo = m_audiometer.StreamingDeviceInfo;
                    if (deviceInfo != null)
                    {
                        m_deviceInfo = new StreamingDeviceInfo(
                        deviceInfo.DeviceName,
                        deviceInfo.DeviceId,
                        deviceInfo.DeviceGuid);
                    }
                }
            }
        }
        /// <summary>
        /// Only marks offsets stale; the work happens on the next GetLevelOffsets call.
        /// </summary>
        public void Update()
        {
            m_offsetNeedUpdate = true;
        }

        public override bool SetTransducer(OutputType outputType, IAudiometerTransducer transducer)
        {
            // A rejected transducer change keeps the current offsets valid.
            if (base.SetTransducer(outputType, transducer))
            {
                Update();
                return true;
            }

            return false;
        }

        public IList<OffsetPoint> GetLevelOffsets(Earside earside)
        {
            CalculateOffsets();

            // Returns the live list from the dictionary; a later recalculation clears and refills
            // this same list, so a caller holding it sees the new points.
            return m_offsets[earside];
        }
        void CalculateOffsets()
        {
            if (!m_offsetNeedUpdate)
            {
                return;
            }

            // Leaves the stale flag set, so the next GetLevelOffsets call retries.
            if (m_audiometer?.IsActive != true)
            {
                return; // try again when active maybe
            }

            // Update offsets (transducer or external furthermore per channel)

            var earsides = new Common.Interfaces.Enums.Earside[] { Common.Interfaces.Enums.Earside.Left, Common.Interfaces.Enums.Earside.Right };
            // Pairs each ear with a channel by position: Left uses channel 0 and Right uses
            // channel 1.
            int index = 0;
            foreach (var earside in earsides)
            {
                var transducer = m_audiometer.Channels[index]?.OutputChannel?.Transducer;
                if (transducer != null)
                {
                    var signalType = m_audiometer.Channels[index].SignalType;
                    // An ear with no transducer or an Undefined signal keeps its previous points,
                    // because its list is cleared only when it is rebuilt.
                    if (signalType != Common.Interfaces.Enums.SignalType.Undefined)
                    {
                        // ToApi casts the core Earside to the API Earside by numeric value to pick
                        // the dictionary key.
                        m_offsets[Converters.ToApi(earside)].Clear(); // remove previous after checking params (like signal)
                        LogDebug($"Streaming, Earside: {earside}, Signal: {signalType}, Transducer: {transducer.Id}");
                        foreach (var frequency in transducer.Frequencies)
                        {
                            double offset = m_audiometer.CalculateTargetOffset(m_audiometer.Channels[index], earside, transducer, frequency);
                            // The maximum level comes from the ear's own channel. The minimum is
                            // fixed at -10.
                            double maxsplatfreq = m_audiometer.Channels[index].GetMaxLevel(frequency, signalType);
                            // For example, 1000 Hz with a channel maximum of 120 gives the point
                            // (1000, offset, -10, 120).
                            var point = new OffsetPoint(frequency, offset, -10, maxsplatfreq);
                            m_offsets[Converters.ToApi(earside)].Add(point);
                        }
                    }
                }

                index++;
            }

            // Cleared even if both ears were skipped, so a later signal change is not picked up
            // until Update, SetTransducer or Activate marks offsets stale again.
            m_offsetNeedUpdate = false;
        }
    }
}
