/*
 * Holds a tinnitus signal's managed state (per-ear levels, external offsets and maximum levels,
 * per-ear noise shapes, frequency, pulse time and signal shape) and pushes changes into a chain of
 * native audio objects reached through raw pointers. Most setters compare against the stored value
 * and return early, so native calls happen only on real changes. Per-ear gains come from
 * GetTotalGain, which sums 14 dB of tone headroom for non-broadband shapes, the external offset,
 * the requested level and a frequency offset, minus a compensated level; the result goes to the
 * shared gain filter at the ear's index. Update suspension, output muting and channel lookup are
 * delegated to the owning audiometer, and GC.KeepAlive keeps this object reachable until native
 * calls return.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Common.Interfaces.Core;

namespace Cores.AudCore
{
    public partial class TinnitusSignal : ITinnitusSignal
    {
        /// <summary>
        /// Owning audiometer; suspension, output muting and the channel list all come from it.
        /// </summary>
        private BaseAudiometer m_audiometer;
        /// <summary>
        /// Supplies the upper frequency clamp and the per-ear level refresh run before each gain
        /// update.
        /// </summary>
        private TinnitusControl m_tinControl;
        private bool m_isActive;
        private Earside m_earside;
        private double m_frequency;

        /// <summary>
        /// Per-ear arrays are indexed by (int)Earside, with index 0 for left and 1 for right, as
        /// SetFilterGains passes them.
        /// </summary>
        private double[] m_levels;
        /// <summary>
        /// Added into each ear's total gain; written only through SetExternalLevelOffset.
        /// </summary>
        private double[] m_externalLevelOffsets;
        private double m_toneToNoiseRatio;
        private bool m_muteNoise;
        private bool m_isPresented;
        private int m_pulseTime;
        /// <summary>
        /// Per-ear ceiling from UpdateMaxLevels, already reduced by the tone headroom.
        /// </summary>
        private double[] m_maxLevels;
        /// <summary>
        /// One shape per ear, written through the side mask in SetNoise.
        /// </summary>
        private ITinnitusSignal.NoiseShape[] m_noise;
        /// <summary>
        /// Pointers into the native audio graph; IsPresented, PulseTime and the signal-type setters
        /// skip their native call while the pointer they use is null.
        /// </summary>
        private unsafe CPixAudioFormat* m_format;
        private unsafe CTinnitusMux* m_tinnitusMux;
        private unsafe CPixSoundProducer* m_toneProducer;
        private unsafe CPixConvertProducer* m_resampleProducer;
        private unsafe CPixSoundProducer* m_noiseProducer;
        private unsafe CPixFilteredProducer* m_toneFilteredProducer;
        private unsafe CPixFilteredProducer* m_noiseFilteredProducer;
        private unsafe CPixCompressorFilter* m_compressorFilter;
        private unsafe CPixFilteredProducer* m_filteredProducer;
        private unsafe CPixGainFilter* m_toneGainFilter;
        private unsafe CPixGainFilter* m_noiseGainFilter;
        /// <summary>
        /// Holds one gain per ear, set with index 0 or 1 from GetTotalGain.
        /// </summary>
        private unsafe CPixGainFilter* m_gainFilter;
        private unsafe CPixPulseFilter* m_pulseFilter;
        private unsafe CIIRFilter* m_iirFilter;
        private unsafe std.ak* m_responseFrequencies;
        private unsafe std.aj* m_filterResponse;
        private ITinnitusSignal.SignalShapeType m_signalShape;
        private SignalType m_noiseSignalType;
        private SignalType m_maskingSignalType;
        private int m_showMode;

        /// <summary>
        /// Both cleanup paths end in Destroy.
        /// </summary>
        private void FinalCleanup()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            Destroy();
        }

        /// <summary>
        /// Exposes the filtered producer as the base producer type, as the output of the chain.
        /// </summary>
        public unsafe CPixAudioProducer* GetProducer() 
        {
            return (CPixAudioProducer*)m_filteredProducer;
        }

        /// <summary>
        /// Suspension is held by the audiometer, so it is shared with anything else using that
        /// audiometer.
        /// </summary>
        public virtual void SuspendUpdate()
        {
            m_audiometer.SuspendUpdate();
            GC.KeepAlive(this);
        }

        public void ResumeUpdate()
        {
            ResumeUpdate(true);
        }

        /// <summary>
        /// The flag is handed to the audiometer unchanged; the parameterless overload passes true.
        /// </summary>
        public virtual void ResumeUpdate([MarshalAs(UnmanagedType.U1)] bool doUpdate)
        {
            m_audiometer.ResumeUpdate(doUpdate);
            GC.KeepAlive(this);
        }

        public virtual bool IsUpdateSuspended
        {
            [return : MarshalAs(UnmanagedType.U1)]
            get {
                bool suspended = m_audiometer.IsUpdateSuspended;
                GC.KeepAlive(this);
                return suspended;
            }
        }

        public virtual Earside Earside
        {
            get {
                return m_earside;
            }
            set {
                // Only a real change reroutes, because SetRouting rewrites every mux input.
                if (m_earside != value)
                {
                    m_earside = value;
                    SetRouting();
                }
            }
        }

        public virtual double Frequency
        {
            get {
                return m_frequency;
            }
            set {
                // Clamps to [125, MaxFrequency]: 100 becomes 125, and anything above MaxFrequency
                // becomes MaxFrequency. Values below 125 skip the upper check.
                if (value < 125.0)
                {
                    value = 125.0;
                }
                else
                {
                    if (value > m_tinControl.MaxFrequency)
                    {
                        value = m_tinControl.MaxFrequency;
                    }
                }
                // Max levels depend on frequency, so they are recomputed before filters are set;
                // this can also lower stored levels.
                if (m_frequency != value)
                {
                    m_frequency = value;
                    UpdateMaxLevels();
                    SetFilters();
                }
            }
        }

        public int ActualFrequency
        {
            get {
                int frequency;
                // Broadband has no single frequency and reports 0; otherwise the value is rounded
                // half away from zero, so 1000.5 becomes 1001.
                if (m_signalShape == ITinnitusSignal.SignalShapeType.Broadband)
                {
                    frequency = 0;
                }
                else
                {
                    frequency = (int)Math.Round(Frequency, MidpointRounding.AwayFromZero);
                }
                GC.KeepAlive(this);
                return frequency;
            }
        }

        public virtual double Level
        {
            get {
                return GetLevel(m_earside);
            }
            set {
                SetLevel(m_earside, value);
            }
        }

        public virtual double GetLevel(Earside earside)
        {
            double result;
            // For Both and above, the louder of the two ears is returned.
            if (earside >= Earside.Both)
            {
                double left = m_levels[0];
                double right = m_levels[1];
                if (left > right)
                {
                    result = left;
                }
                else
                {
                    result = right;
                }
            }
            else
            {
                result = m_levels[(int)earside];
            }
            return result;
        }

        public virtual void SetLevel(Earside earside, double level)
        {
            // Both and above write the same level to both ears. No check against m_maxLevels
            // happens here; only UpdateMaxLevels lowers stored levels.
            if (earside >= Earside.Both)
            {
                double[] levels = m_levels;
                if (levels[0] == level && levels[1] == level)
                {
                    return;
                }
                levels[0] = level;
                levels[1] = level;
            }
            else
            {
                if (GetLevel(earside) == level)
                {
                    return;
                }
                m_levels[(int)earside] = level;
            }
            // Passing the requested side lets UpdateLevels refresh only the ears it includes.
            UpdateLevels(earside);
        }

        /// <summary>
        /// Already lowered by the 14 dB tone headroom for non-broadband shapes.
        /// </summary>
        public virtual double GetMaxLevel(Earside earside)
        {
            return m_maxLevels[(int)earside];
        }

        public virtual double ToneToNoiseRatio
        {
            get {
                return m_toneToNoiseRatio;
            }
            set {
                if (value != m_toneToNoiseRatio)
                {
                    m_toneToNoiseRatio = value;
                    // Only a changed ratio is forwarded to the overload taking a value.
                    SetToneToNoiseRatio(value);
                }
            }
        }

        public virtual unsafe bool IsPresented
        {
            [return : MarshalAs(UnmanagedType.U1)]
            get {
                return m_isPresented;
            }
            [param : MarshalAs(UnmanagedType.U1)]
            set {
                // Mute is the inverse of presentation, so setting false mutes the gain filter.
                if (m_isPresented != value)
                {
                    m_isPresented = value;
                    CPixGainFilter* gainFilter = m_gainFilter;
                    if (gainFilter != null)
                    {
                        NativeMethods.SetGainFilterMute(gainFilter, !value, 2);
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public virtual unsafe int PulseTime
        {
            get {
                return m_pulseTime;
            }
            set {
                if (m_pulseTime != value)
                {
                    m_pulseTime = value;
                    CPixPulseFilter* pulseFilter = m_pulseFilter;
                    if (pulseFilter != null)
                    {
                        // Both timing arguments receive the same value.
                        NativeMethods.SetPulseTimes(pulseFilter, value, value);
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public virtual void SetNoise(ITinnitusSignal.NoiseShape noise, int side)
        {
            // side + 1 acts as a bit mask where bit 1 selects index 0 and bit 2 selects index 1:
            // side 0 gives mask 1 (left only), side 1 gives mask 2 (right only), side 2 gives mask
            // 3 (both).
            int i = 0;
            int sideMask = side + 1;
            do
            {
                int next = i + 1;
                if ((sideMask & next) != 0)
                {
                    m_noise[i] = noise;
                }
                i = next;
            }
            while (i < 2);
            // Filters are rebuilt on every call, even when the stored shapes did not change.
            SetFilters();
        }

        public virtual ITinnitusSignal.NoiseShape GetNoise(int side)
        {
            return m_noise[side];
        }

        public virtual unsafe ITinnitusSignal.SignalShapeType SignalShape
        {
            get {
                return m_signalShape;
            }
            set {
                // Without a noise producer only the field changes. Otherwise outputs are muted and
                // the channel level is zeroed while the producer, max levels, compressor, filter
                // response and filters are reconfigured inside a suspension. Outputs are unmuted
                // only after both ears' gains are reapplied.
                if (m_signalShape != value)
                {
                    m_signalShape = value;
                    if (m_noiseProducer != null)
                    {
                        m_audiometer.MuteOutputs(true);
                        this.SignalChannel.Level = 0.0;
                        SuspendUpdate();
                        CPixSoundProducer* noiseProducer = m_noiseProducer;
                        CPixSoundProducer.CSoundType soundType = this.PlaybackNoiseSignalType;
                        NativeMethods.SetSoundType(noiseProducer, (int)soundType);
                        // Must precede UpdateLevels, because the headroom subtracted here depends
                        // on the new shape.
                        UpdateMaxLevels();
                        CPixCompressorFilter* compressorFilter = m_compressorFilter;
                        // The compressor runs only for non-broadband shapes.
                        bool compress = m_signalShape != ITinnitusSignal.SignalShapeType.Broadband;
                        NativeMethods.SetCompressorEnabled(compressorFilter, compress);
                        UpdateFilterResponseRMS();
                        SetFilters();
                        // Both ears are refreshed because GetTotalGain adds 14 dB only for
                        // non-broadband shapes.
                        UpdateLevels(Earside.Both);
                        m_audiometer.MuteOutputs(false);
                        ResumeUpdate(true);
                    }
                }
            }
        }

        public virtual unsafe SignalType NoiseSignalType
        {
            get {
                return m_noiseSignalType;
            }
            set {
                if (m_noiseSignalType != value)
                {
                    m_noiseSignalType = value;
                    CPixSoundProducer* toneProducer;
                    CPixSoundProducer* noiseProducer = m_noiseProducer;
                    // The noise producer's sound type follows this setter only outside broadband,
                    // while MaskingSignalType updates it only for broadband.
                    if (noiseProducer != null && m_signalShape != ITinnitusSignal.SignalShapeType.Broadband)
                    {
                        CPixSoundProducer.CSoundType soundType = this.PlaybackNoiseSignalType;
                        NativeMethods.SetSoundType(noiseProducer, (int)soundType);
                    }
                    toneProducer = m_toneProducer;
                    if (toneProducer != null)
                    {
                        // Resets the tone level to -14, the same 14 dB used as tone headroom in
                        // GetTotalGain.
                        NativeMethods.SetProducerLevel(toneProducer, -14.0);
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public virtual unsafe SignalType MaskingSignalType
        {
            get {
                return m_maskingSignalType;
            }
            set {
                if (m_maskingSignalType != value)
                {
                    m_maskingSignalType = value;
                    CPixSoundProducer* noiseProducer = m_noiseProducer;
                    if (noiseProducer != null)
                    {
                        ITinnitusSignal.SignalShapeType signalShape = m_signalShape;
                        if (signalShape == ITinnitusSignal.SignalShapeType.Broadband)
                        {
                            CPixSoundProducer.CSoundType soundType = this.PlaybackNoiseSignalType;
                            NativeMethods.SetSoundType(noiseProducer, (int)soundType);
                        }
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public virtual double OrderToAttenuation(int order)
        {
            // 6 dB per order, so order 3 gives 18.
            return order * 6;
        }

        public virtual int AttenuationToOrder(double attenuation)
        {
            // Inverse of OrderToAttenuation with rounding half away from zero: 15 / 6 = 2.5, which
            // becomes 3.
            int order = (int)Math.Round(attenuation / 6.0, MidpointRounding.AwayFromZero);
            GC.KeepAlive(this);
            return order;
        }

        private IList<ISignalChannel> Channels
        {
            get {
                IList<ISignalChannel> channels = m_audiometer.Channels;
                GC.KeepAlive(this);
                return channels;
            }
        }

        private ISignalChannel SignalChannel
        {
            get {
                // Channel 0 is treated as the signal channel.
                ISignalChannel channel = m_audiometer.Channels[0];
                GC.KeepAlive(this);
                return channel;
            }
        }

        private ITransducer Transducer
        {
            get {
                ITransducer transducer = this.SignalChannel.OutputChannel.Transducer;
                GC.KeepAlive(this);
                return transducer;
            }
        }

        private unsafe CBiQuadIIR* IIR
        {
            get {
                CBiQuadIIR* iir = NativeMethods.GetProducerIIR(m_noiseProducer);
                GC.KeepAlive(this);
                return iir;
            }
        }

        internal double GetExternalLevelOffset(Earside earside)
        {
            int index;
            // Both and any later value fall back to index 0, so they share the left slot.
            if (earside <= Earside.Right)
            {
                index = (int)earside;
            }
            else
            {
                index = 0;
            }
            return m_externalLevelOffsets[index];
        }

        internal unsafe void SetExternalLevelOffset(Earside earside, double offset)
        {
            int index;
            if (earside <= Earside.Right)
            {
                index = (int)earside;
            }
            else
            {
                index = 0;
            }
            double[] offsets = m_externalLevelOffsets;
            if (offsets[index] != offset)
            {
                // The store uses the clamped index.
                offsets[index] = offset;
                CPixGainFilter* gainFilter = m_gainFilter;
                // Gain is recomputed only for the clamped ear, so a Both offset updates only
                // channel 0.
                double gain = this.GetTotalGain((Earside)index);
                NativeMethods.SetGainFilterGain(gainFilter, gain, index);
                GC.KeepAlive(this);
            }
        }

        internal void UpdateMaxLevels()
        {
            // For each ear, the max channel level at the current frequency is reduced by 14 for
            // non-broadband shapes, and the stored level is lowered to that ceiling. For example,
            // with a max of 100 and a tone shape the ceiling is 86, so a level of 90 becomes 86.
            // No gain is pushed to the native filter here.
            int i = 0;
            do
            {
                double maxChannelLevel = this.GetMaxChannelLevel((Earside)i, m_frequency);
                m_maxLevels[i] = maxChannelLevel;
                double[] maxLevels = m_maxLevels;
                double maxLevel = maxLevels[i];
                int toneHeadroom;
                if (m_signalShape != ITinnitusSignal.SignalShapeType.Broadband)
                {
                    toneHeadroom = 14;
                }
                else
                {
                    toneHeadroom = 0;
                }
                maxLevels[i] = maxLevel - toneHeadroom;
                double[] levels = m_levels;
                double level = levels[i];
                double limit = m_maxLevels[i];
                if (level > limit)
                {
                    levels[i] = limit;
                }
                i++;
            }
            while (i < 2);
        }

        private double GetTotalGain(Earside earside)
        {
            int toneHeadroom = 0;
            double externalOffset = m_externalLevelOffsets[(int)earside];
            double level = m_levels[(int)earside];
            double offset = this.GetOffset(earside, m_frequency);
            double compensatedLevel = GetCompensatedLevel(earside);
            ITinnitusSignal.SignalShapeType signalShape = m_signalShape;
            if (signalShape != ITinnitusSignal.SignalShapeType.Broadband)
            {
                toneHeadroom = 14;
            }
            // Example for a tone shape: external 2, level 60, offset 5 and compensated 10 give 14
            // + 2 + 60 + 5 - 10 = 71.
            return toneHeadroom + externalOffset + level + offset - compensatedLevel;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches run Cleanup, so explicit disposal and finalization release the same
            // resources.
            if (disposing)
            {
                Cleanup();
            }
            else
            {
                Cleanup();
            }
        }

        private unsafe void SetRouting()
        {
            CTinnitusMux* mux = m_tinnitusMux;
            // A null mux means no routing yet; otherwise every input goes to the current ear, the
            // input count is re-read on each pass, and zero inputs does nothing.
            if (mux != null)
            {
                int i = 0;
                if (0 < NativeMethods.GetMuxInputCount((CPixAudioMux*)mux))
                {
                    do
                    {
                        NativeMethods.SetMuxRoute((CPixAudioMux*)m_tinnitusMux, i, (int)m_earside, -1);
                        i++;
                    }
                    while (i < NativeMethods.GetMuxInputCount((CPixAudioMux*)m_tinnitusMux));
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Pushes both ears' totals to channels 0 and 1 whichever ear changed.
        /// </summary>
        private unsafe void SetFilterGains()
        {
            double rightGain;
            CPixGainFilter* leftFilter = m_gainFilter;
            double leftGain = this.GetTotalGain(Earside.Left);
            NativeMethods.SetGainFilterGain(leftFilter, leftGain, 0);
            CPixGainFilter* rightFilter = m_gainFilter;
            rightGain = this.GetTotalGain(Earside.Right);
            NativeMethods.SetGainFilterGain(rightFilter, rightGain, 1);
            GC.KeepAlive(this);
        }

        private void SetToneToNoiseRatio()
        {
            SetToneToNoiseRatio(m_toneToNoiseRatio);
        }

        private unsafe void UpdateLevels(Earside requestedSide)
        {
            // Without an output channel nothing is pushed, and the stored levels stay as set.
            if (this.SignalChannel.OutputChannel == null)
            {
                GC.KeepAlive(this);
                return;
            }

            // The suspension scope wraps the loop and is disposed on exit, including when an
            // exception is thrown.
            using (var suspend = new global::Common.Interfaces.Core.Common.SuspendUpdate(this))
            {
                {
                    Earside earside = Earside.Left;
                    double gain;
                    do
                    {
                        // Both refreshes left then right; Left or Right refreshes only that ear.
                        if (EarsideExtensions.Includes(requestedSide, earside))
                        {
                            // The control's refresh runs before the ear's gain is computed and
                            // applied.
                            m_tinControl.UpdateLevels(earside);
                            CPixGainFilter* gainFilter = m_gainFilter;
                            gain = this.GetTotalGain(earside);
                            NativeMethods.SetGainFilterGain(gainFilter, gain, (int)earside);
                        }
                        earside++;
                    }
                    while (earside <= Earside.Right);
                }
            }
            GC.KeepAlive(this);
        }

        public void Dispose()
        {
            // Follows the dispose pattern: clean up, then suppress the finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
