using System;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
    // The audio chain of a tinnitus signal and its levels. A tone and a noise producer each pass a
    // gain filter into the signal's mux; the mix is converted to the audiometer's format and passes
    // the per-ear gain and the pulse filter. The noise is shaped by the noise producer's IIR
    // filter around the frequency.
    public partial class TinnitusSignal
    {
        // The noise gain that keeps the noise level when its band is shaped, from the filter's
        // response.
        private double m_noiseRmsCorrection;

        public unsafe TinnitusSignal(BaseAudiometer audiometer, TinnitusControl tinControl)
        {
            m_audiometer = audiometer;
            m_tinControl = tinControl;
            m_levels = new double[2];
            m_externalLevelOffsets = new double[2];
            m_maxLevels = new double[2];
            m_noise = new ITinnitusSignal.NoiseShape[] { new ITinnitusSignal.NoiseShape(), new ITinnitusSignal.NoiseShape() };
            m_earside = Earside.Both;
            m_frequency = 1000.0;
            m_signalShape = ITinnitusSignal.SignalShapeType.ToneWithNoise;
            if (audiometer.HasAudioEngine)
            {
                CreateChain();
            }
            UpdateMaxLevels();
        }

        ~TinnitusSignal()
        {
            Dispose(false);
        }

        public IList<Point> Response
        {
            get
            {
                unsafe
                {
                    IList<Point> response = (m_filterResponse == null) ? new List<Point>() : BaseAudiometer.ReadResponse(BaseAudiometer.ResponseFrequencies, m_filterResponse);
                    GC.KeepAlive(this);
                    return response;
                }
            }
        }

        // The engine's sound type of the noise: the masking carrier for broadband noise, else the
        // noise carrier.
        private CPixSoundProducer.CSoundType PlaybackNoiseSignalType =>
            (CPixSoundProducer.CSoundType)(m_signalShape == ITinnitusSignal.SignalShapeType.Broadband ? m_maskingSignalType : m_noiseSignalType);

        // The output level the signal asks for: its level plus the offset from level to output.
        internal double GetCompensatedLevel(Earside earside)
        {
            return m_levels[(int)earside] + GetOffset(earside, m_frequency);
        }

        // Offset from signal level to output level: at the tone's frequency in the audio mode of the
        // test; broadband noise takes the control's largest offset over the transducer's
        // frequencies.
        private double GetOffset(Earside earside, double frequency)
        {
            if (m_signalShape == ITinnitusSignal.SignalShapeType.Broadband)
            {
                return m_tinControl.GetMaxOffset(earside);
            }
            return m_audiometer.CalculateTargetOffset(SignalChannel, earside, Transducer, (int)Math.Round(frequency), SignalType.Tone, m_tinControl.AudioMode);
        }

        // The highest signal level the ear's channel can output at the frequency.
        private double GetMaxChannelLevel(Earside earside, double frequency)
        {
            int freq = (int)Math.Round(frequency);
            return Channels[(int)earside].GetMaxLevel(freq, SignalType.Tone, AudioMode.Absolute) - GetOffset(earside, frequency);
        }

        // The louder of tone and noise plays at full gain, the other lower by the ratio; a noise-only
        // shape has no tone.
        private unsafe void SetToneToNoiseRatio(double ratio)
        {
            if (m_toneGainFilter == null)
            {
                return;
            }
            bool withTone = m_signalShape == ITinnitusSignal.SignalShapeType.ToneWithNoise;
            double toneGain = withTone ? Math.Min(0.0, ratio) : -120.0;
            double noiseGain = (withTone ? Math.Min(0.0, -ratio) : 0.0) + m_noiseRmsCorrection;
            NativeMethods.SetGainFilterGain(m_toneGainFilter, toneGain, 2);
            NativeMethods.SetGainFilterGain(m_noiseGainFilter, noiseGain, 2);
            GC.KeepAlive(this);
        }

        // Shapes the noise band around the frequency: per side a filter section at the band edge,
        // whose order gives the slope. Broadband noise is not shaped.
        private unsafe void SetFilters()
        {
            if (m_noiseProducer == null)
            {
                return;
            }
            NativeMethods.SetSoundFrequency(m_toneProducer, m_frequency);
            CBiQuadIIR* iir = IIR;
            if (m_signalShape == ITinnitusSignal.SignalShapeType.Broadband)
            {
                Module1.BypassBiQuad(iir);
            }
            else
            {
                for (int side = 0; side < 2; side++)
                {
                    // The bandwidth is in octaves: a side's edge lies half of it below or above.
                    double halfBand = m_noise[side].Bandwidth / 2.0;
                    double edge = m_frequency * Math.Pow(2.0, side == 0 ? -halfBand : halfBand);
                    Module1.ConfigureBiQuad(iir, side, edge, 0.7071, 0.0, AttenuationToOrder(m_noise[side].Slope));
                }
            }
            UpdateFilterResponseRMS();
            GC.KeepAlive(this);
        }

        // Evaluates the noise filter's response and corrects the noise gain by its power average,
        // so a narrower band plays at the same level.
        private unsafe void UpdateFilterResponseRMS()
        {
            if (m_noiseProducer == null)
            {
                return;
            }
            Module1.ClearOutputVector(m_filterResponse);
            double power = 0.0;
            int count = 0;
            if (m_signalShape != ITinnitusSignal.SignalShapeType.Broadband && Module1.AddNotch(IIR, m_responseFrequencies, m_filterResponse))
            {
                foreach (Point point in BaseAudiometer.ReadResponse(BaseAudiometer.ResponseFrequencies, m_filterResponse))
                {
                    power += Math.Pow(10.0, point.Y / 10.0);
                    count++;
                }
            }
            m_noiseRmsCorrection = (count == 0 || power <= 0.0) ? 0.0 : -10.0 * Math.Log10(power / count);
            SetToneToNoiseRatio();
        }

        private unsafe void CreateChain()
        {
            m_format = Module1.ConstructAudioFormat((CPixAudioFormat*)Module1.@new((uint)sizeof(CPixAudioFormat)));
            Module1.GetAudioFormat(m_audiometer.PixAudio, m_format);
            m_toneProducer = Module1.CreateSoundProducer((CPixSoundProducer*)Module1.@new((uint)sizeof(CPixSoundProducer)), (int)SignalType.Tone, m_format, (int)m_frequency);
            // 14 dB of headroom for the tone, given back in GetTotalGain.
            NativeMethods.SetProducerLevel(m_toneProducer, -14.0);
            m_noiseProducer = Module1.CreateSoundProducer((CPixSoundProducer*)Module1.@new((uint)sizeof(CPixSoundProducer)), (int)PlaybackNoiseSignalType, m_format, 0);
            m_toneGainFilter = Module1.CreateGainFilter((CPixGainFilter*)Module1.@new((uint)sizeof(CPixGainFilter)), false);
            m_noiseGainFilter = Module1.CreateGainFilter((CPixGainFilter*)Module1.@new((uint)sizeof(CPixGainFilter)), false);
            m_compressorFilter = Module1.CreateCompressorFilter((CPixCompressorFilter*)Module1.@new((uint)sizeof(CPixCompressorFilter)), 0.0, 1.0, false);
            m_toneFilteredProducer = Module1.CreateFilteredProducer((CPixFilteredProducer*)Module1.@new((uint)sizeof(CPixFilteredProducer)), null, (CPixAudioProducer*)m_toneProducer, (CPixAudioFilter*)m_toneGainFilter, true);
            m_noiseFilteredProducer = Module1.CreateFilteredProducer((CPixFilteredProducer*)Module1.@new((uint)sizeof(CPixFilteredProducer)), null, (CPixAudioProducer*)m_noiseProducer, (CPixAudioFilter*)m_noiseGainFilter, true);
            Module1.ImplantProducerFilter(m_noiseFilteredProducer, (CPixAudioFilter*)m_compressorFilter, true);
            m_tinnitusMux = (CTinnitusMux*)Module1.OpenMuxFile((CPixAudioMux*)Module1.@new((uint)sizeof(CTinnitusMux)), null, m_format);
            Module1.LatchMux((CPixAudioMux*)m_tinnitusMux, (CPixAudioProducer*)m_toneFilteredProducer, false);
            Module1.LatchMux((CPixAudioMux*)m_tinnitusMux, (CPixAudioProducer*)m_noiseFilteredProducer, false);
            m_resampleProducer = Module1.OpenConvertProducer((CPixConvertProducer*)Module1.@new((uint)sizeof(CPixConvertProducer)), (CPixAudioProducer*)m_tinnitusMux, m_format);
            m_gainFilter = Module1.CreateGainFilter((CPixGainFilter*)Module1.@new((uint)sizeof(CPixGainFilter)), false);
            m_pulseFilter = Module1.CreatePulseFilter((CPixPulseFilter*)Module1.@new((uint)sizeof(CPixPulseFilter)), 2, true, 0);
            m_filteredProducer = Module1.CreateFilteredProducer((CPixFilteredProducer*)Module1.@new((uint)sizeof(CPixFilteredProducer)), null, (CPixAudioProducer*)m_resampleProducer, (CPixAudioFilter*)m_gainFilter, true);
            Module1.ImplantProducerFilter(m_filteredProducer, (CPixAudioFilter*)m_pulseFilter, true);
            NativeMethods.SetGainFilterMute(m_gainFilter, !m_isPresented, 2);

            m_responseFrequencies = Module1.InitInputVector((std.ak*)Module1.@new((uint)sizeof(std.ak)));
            foreach (int frequency in BaseAudiometer.ResponseFrequencies)
            {
                int value = frequency;
                Module1.PushBackDouble(m_responseFrequencies, &value);
            }
            m_filterResponse = Module1.InitOutputVector((std.aj*)Module1.@new((uint)sizeof(std.aj)));
            SetRouting();
            SetFilters();
        }

        // Releases the chain; each filtered producer owns the filters implanted in it.
        private unsafe void Destroy()
        {
            if (m_filteredProducer != null)
            {
                Module1.DeleteProducer((CPixAudioProducer*)m_filteredProducer, true);
                m_filteredProducer = null;
                m_gainFilter = null;
                m_pulseFilter = null;
            }
            if (m_resampleProducer != null)
            {
                Module1.DeleteProducer((CPixAudioProducer*)m_resampleProducer, true);
                m_resampleProducer = null;
            }
            if (m_tinnitusMux != null)
            {
                Module1.CloseMuxFile((CPixAudioMux*)m_tinnitusMux);
                Module1.DeleteProducer((CPixAudioProducer*)m_tinnitusMux, true);
                m_tinnitusMux = null;
            }
            if (m_toneFilteredProducer != null)
            {
                Module1.DeleteProducer((CPixAudioProducer*)m_toneFilteredProducer, true);
                m_toneFilteredProducer = null;
                m_toneGainFilter = null;
            }
            if (m_noiseFilteredProducer != null)
            {
                Module1.DeleteProducer((CPixAudioProducer*)m_noiseFilteredProducer, true);
                m_noiseFilteredProducer = null;
                m_noiseGainFilter = null;
                m_compressorFilter = null;
            }
            if (m_toneProducer != null)
            {
                Module1.DeleteProducer((CPixAudioProducer*)m_toneProducer, true);
                m_toneProducer = null;
            }
            if (m_noiseProducer != null)
            {
                Module1.DeleteProducer((CPixAudioProducer*)m_noiseProducer, true);
                m_noiseProducer = null;
            }
            if (m_iirFilter != null)
            {
                Module1.DeleteIirFilter(m_iirFilter);
                m_iirFilter = null;
            }
            if (m_responseFrequencies != null)
            {
                Module1.ReleaseInputVector(m_responseFrequencies);
                Module1.delete(m_responseFrequencies, (uint)sizeof(std.ak));
                m_responseFrequencies = null;
            }
            if (m_filterResponse != null)
            {
                Module1.ReleaseOutputVector(m_filterResponse);
                Module1.delete(m_filterResponse, (uint)sizeof(std.aj));
                m_filterResponse = null;
            }
            if (m_format != null)
            {
                Module1.delete(m_format, (uint)sizeof(CPixAudioFormat));
                m_format = null;
            }
            GC.KeepAlive(this);
        }
    }
}
