using System;
using System.ComponentModel;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.AudCore;

// Activation and the mux that mixes the tinnitus signals for the audiometer's signal channel.
public unsafe partial class TinnitusControl
{
    public virtual void Activate(bool softReset)
    {
        if (!m_isActive)
        {
            m_isActive = true;
            // Tinnitus signals are matched in absolute levels; Deactivate restores the audio mode
            // in use before.
            m_audioMode = m_audiometer.AudioMode;
            m_audiometer.AudioMode = AudioMode.Absolute;
            // A soft reset kept the mux; a new one is built when the audio engine runs.
            if (m_muxProducer == null && m_audiometer.HasAudioEngine)
            {
                fixed (char* name = "Tinnitus")
                {
                    m_muxProducer = Module1.OpenMuxFile((CPixAudioMux*)Module1.@new((uint)sizeof(CTinnitusMux)), name);
                }
            }
            // The mix is stereo: the signal channel reads both inputs, one per ear.
            SignalChannel.InputChannel = 2;
            m_signalPropertyChangeHandler = OnSignalPropertyChanged;
            ((INotifyPropertyChanged)SignalChannel).PropertyChanged += m_signalPropertyChangeHandler;
            CalculateOffsets();
            UpdateSignals();
        }

        GC.KeepAlive(this);
    }

    // The audio mode of the test, in which the signals' levels are given.
    internal AudioMode AudioMode => m_audioMode;

    void MuxProducer_Destroy(CPixAudioMux* muxProducer)
    {
        Module1.CloseMuxFile(muxProducer);
        Module1.DeleteProducer((CPixAudioProducer*)muxProducer, true);
        m_muxProducer = null;
    }

    void UpdateSignals()
    {
        if (!m_isActive)
        {
            return;
        }

        // Every signal's producer is latched into the mux anew, then the levels follow the new
        // set of signals.
        if (m_muxProducer != null)
        {
            Module1.OpenMuxSession(m_muxProducer, 0, 0, 0);
            foreach (ITinnitusSignal signal in m_signals)
            {
                CPixAudioProducer* producer = ((TinnitusSignal)signal).GetProducer();
                if (producer != null)
                {
                    Module1.LatchMux(m_muxProducer, producer, false);
                }
            }
            Module1.CloseMuxSession(m_muxProducer);
        }

        UpdateLevels(Earside.Both);
        GC.KeepAlive(this);
    }
}
