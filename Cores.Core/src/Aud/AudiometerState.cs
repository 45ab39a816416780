using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The settings of every signal channel of an audiometer, taken when made, so a test that
    /// borrows the audiometer can hand it back as it was.
    /// </summary>
    public class AudiometerState
    {
        private readonly List<ChannelState> m_channels;

        public AudiometerState(IAudiometer audiometer)
        {
            m_channels = audiometer.Channels.Select(c => new ChannelState(c)).ToList();
        }

        /// <summary>
        /// Sets each channel back. With <paramref name="keepSignalOff"/> (a live microphone is
        /// routed) no channel is presented again, so the restore does not open the microphone to
        /// the patient.
        /// </summary>
        public void Restore(IAudiometer audiometer, bool keepSignalOff)
        {
            using (new SuspendUpdate(audiometer))
            {
                for (int i = 0; i < m_channels.Count && i < audiometer.Channels.Count; i++)
                    m_channels[i].Restore(audiometer.Channels[i], keepSignalOff);
            }
        }

        private class ChannelState
        {
            private readonly SignalType m_signalType;
            private readonly IList<IOutputChannel> m_outputChannels;
            private readonly int m_frequency;
            private readonly double m_level;
            private readonly PulseType m_pulseType;
            private readonly bool m_isSignalPresented;

            public ChannelState(ISignalChannel channel)
            {
                m_signalType = channel.SignalType;
                m_outputChannels = channel.OutputChannels?.Select(o => (IOutputChannel)o.Clone()).ToList() ?? new List<IOutputChannel>();
                m_frequency = channel.Frequency;
                m_level = channel.Level;
                m_pulseType = channel.PulseType;
                m_isSignalPresented = channel.IsSignalPresented;
            }

            public void Restore(ISignalChannel channel, bool keepSignalOff)
            {
                channel.IsSignalPresented = false;
                channel.SignalType = m_signalType;
                channel.OutputChannels.Clear();
                foreach (var output in m_outputChannels)
                    channel.OutputChannels.Add(output);
                channel.Frequency = m_frequency;
                channel.PulseType = m_pulseType;
                channel.Level = m_level;
                channel.IsSignalPresented = m_isSignalPresented && !keepSignalOff;
            }
        }
    }
}
