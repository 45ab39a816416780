/*
 * Feeds an audiometry curve into an Hls-mode EqualizationCalculator and recalculates when the
 * collection changes, when a point's property changes, or when the settings' simulation mode
 * changes the divisor. The AudiometryCurveData setter moves the subscriptions from the old curve
 * to the new one. IsSimulating and Update pass straight through to the calculator.
 */
using Common.Config.TestSettings.Simulators.Hls;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Modules.HlsMhaModule.Common;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Modules.HlsMhaModule.ViewModels.Hls
{
  internal class HlsEqualizationCalculator
  {
    private readonly EqualizationCalculator m_calculator;
    private AudiometryCurveData m_audiometryCurveData;
    private CollectionElementPropertyObserver<AudiometryDataPoint> m_collectionElementObserver;
    private readonly HlsSettings m_hlsSettings;

    public HlsEqualizationCalculator(IPlaybackControl playbackControl, Earside earside, HlsSettings hlsSettings)
    {
      m_hlsSettings = hlsSettings;
      m_hlsSettings.PropertyChanged += OnHlsSettingsPropertyChanged;
      
      // Setting Divisor here runs Recalculate, which only clears bands because simulation starts
      // off. The SetEqualizer call below is what sends the initial flat equalization.
      m_calculator = new EqualizationCalculator(EqMode.Hls, playbackControl, earside)
      {
        Divisor = m_hlsSettings.SimulationMode.HlsDivisor()
      };
      
      m_calculator.SetEqualizer();
    }

    public AudiometryCurveData AudiometryCurveData
    {
      get => m_audiometryCurveData;
      set
      {
        if (m_audiometryCurveData == value)
          return;

        // The old curve is unsubscribed and its element observer disposed, so a replaced curve no
        // longer triggers recalculation.
        if (m_audiometryCurveData != null)
        {
          m_audiometryCurveData.CollectionChanged -= OnAudiometryDataPointsCollectionChanged;
          m_collectionElementObserver.Dispose();
          m_collectionElementObserver = null;
        }

        m_audiometryCurveData = value;

        if (m_audiometryCurveData != null)
        {
          m_audiometryCurveData.CollectionChanged += OnAudiometryDataPointsCollectionChanged;
          m_collectionElementObserver = new CollectionElementPropertyObserver<AudiometryDataPoint>(m_audiometryCurveData, OnGainPointsCollectionChanged);
        }

        CalculateEqualizer();
      }
    }

    public bool IsSimulating
    {
      get => m_calculator.IsSimulating;
      set => m_calculator.IsSimulating = value;
    }

    public void Update()
    {
      m_calculator.SetEqualizer();
    }

    private void OnHlsSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Other settings properties are ignored, and the Divisor setter skips values that have not
      // changed.
      if (args.PropertyName == nameof(HlsSettings.SimulationMode))
      {
        m_calculator.Divisor = m_hlsSettings.SimulationMode.HlsDivisor();
      }
    }

    private void OnGainPointsCollectionChanged(object sender, PropertyChangedEventArgs args)
    {
      CalculateEqualizer();
    }

    private void OnAudiometryDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      CalculateEqualizer();
    }

    private void CalculateEqualizer()
    {
      // A missing or empty curve passes null, which clears the calculator's points instead of
      // reaching its empty-array case; when simulating, the flat equalization is sent.
      if (m_audiometryCurveData == null || m_audiometryCurveData.Count == 0)
      {
        m_calculator.Calculate(null);
        return;
      }

      // Each level becomes a gain of the opposite sign; for example, Level 40 gives Gain −40.
      var points = m_audiometryCurveData.Select(p => new GainPoint(p.Frequency, -p.Level)).ToArray();
      m_calculator.Calculate(points);
    }
  }
}
