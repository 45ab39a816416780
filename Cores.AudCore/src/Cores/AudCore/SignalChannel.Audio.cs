using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
  // The native chain and the equalization of a signal channel.
  internal partial class SignalChannel
  {
      // Builds the channel's chain: a filtered producer with the channel's gain filter
    internal unsafe void CreateAudio()
    {
      m_gainFilter = Module1.CreateGainFilter((CPixGainFilter*)Module1.@new((uint)sizeof(CPixGainFilter)), false);
      m_filteredProducer = Module1.CreateFilteredProducer((CPixFilteredProducer*)Module1.@new((uint)sizeof(CPixFilteredProducer)), false);
      Module1.ImplantProducerFilter(m_filteredProducer, (CPixAudioFilter*)m_gainFilter, true);
    }

      // Releases the chain; the filtered producer owns its gain filter
    internal unsafe void ReleaseAudio()
    {
      if (m_ownProducer && m_signalProducer != null)
        Module1.DeleteProducer(m_signalProducer, true);
      m_signalProducer = null;
      m_ownProducer = false;
      if (m_filteredProducer != null)
        Module1.DeleteProducer((CPixAudioProducer*)m_filteredProducer, true);
      m_filteredProducer = null;
      m_gainFilter = null;
    }

      // The speech equalization of the transducer of the first output, for the equalization type
      // of the channel, else of the audiometer
    protected override void UpdateTransducerEqualization()
    {
      var transducer = OutputChannel?.Transducer;
      var eqType = m_equalizerType ?? m_baseAudiometer.SpeechEqType;
      var equalization = (transducer != null && eqType.IsEnabled()) ? transducer.GetSpeechEqualization(eqType) : null;
      LoadEqualization(equalization, 0, false);
    }

      // Takes an equalization curve and hands it to the audio engine; false when the curve is the
      // one already loaded and not forced
    protected unsafe bool LoadEqualization(IEqualization equalization, int crossFadeTime, bool force)
    {
      if (!force && ReferenceEquals(equalization, m_equalization))
        return false;

      DeleteEqData();
      m_equalization = equalization;
      m_compressorData = equalization?.CompressorData;
      var points = equalization?.EqualizationPoints;
      if (points != null && points.Length != 0)
      {
        m_eqData = Module1.CreateEqData((CPixEqualizer.CEqData*)Module1.@new((uint)sizeof(CPixEqualizer.CEqData)));
        foreach (var point in points)
          NativeMethods.AddEqPoint(m_eqData, (int)point.Filter, point.Frequency, point.Level, point.Q ?? 1.0);
        var equalizer = m_baseAudiometer.EqualizerFilter;
        if (equalizer != null)
          Module1.InitEqualizer(equalizer, m_eqData, crossFadeTime, force);
      }
      return true;
    }

      // Releases the native equalization data
    protected unsafe void DeleteEqData()
    {
      if (m_eqData != null)
      {
        Module1.DeleteEqData(m_eqData);
        m_eqData = null;
      }
    }
  }
}
