/*
 * Stores tinnitus test options as change-notifying properties, each backed by a private field
 * whose initializer is its default. Attributes on each property give its label, editor kind,
 * allowed values and access level for a settings editor. InternalIsHiFiEnabled is worked out from
 * the active hardware on each read and is neither saved nor cloned. ShowHighFrequencies binds its
 * visibility to it by name.
 */
using Common.Config.Attributes;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud
{
  /// <summary>
  ///   Settings for Tinnitus advanced features
  /// </summary>
  public class TinnitusSettings : Settings
  {
    private int m_thresholdOffset = 10;
    private bool m_showOnAudiogram = true;
    private bool m_showHighFrequencies;
    private TinnitusType m_defaultTinnitusType = TinnitusType.CarrierNoise;
    private SignalType m_carrierNoiseSignalType = SignalType.ReferenceNoiseTinnitus;
    private SignalType m_carrierMmlSignalType = SignalType.ReferenceNoiseTinnitus;
    private double m_monitorSignalLevel = 80.0;
    private double m_toneToNoiseRatio = 0.5;

    [Label("ThresholdOffset")]
    [View(ViewType.Slider, 0, 40, 1, 5, false)]
    public int ThresholdOffset
    {
      get
      {
        return m_thresholdOffset;
      }

      set
      {
        SetProperty(value, ref m_thresholdOffset);
      }
    }

    [Label("Show High Frequencies")]
    [VisibilityBinding("InternalIsHiFiEnabled")]
    public bool ShowHighFrequencies
    {
      get
      {
        return m_showHighFrequencies;
      }

      set
      {
        SetProperty(value, ref m_showHighFrequencies);
      }
    }

    [Label("Show On Audiogram")]
    public bool ShowOnAudiogram
    {
      get
      {
        return m_showOnAudiogram;
      }

      set
      {
        SetProperty(value, ref m_showOnAudiogram);
      }
    }

    /// <summary>
    /// Each step of the chain may yield null: no hardware manager, no active hardware, no device,
    /// or no feature-control interface. Any null gives false, so high frequencies stay hidden when
    /// there is no capable hardware.
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    [CloneIgnore]
    public bool InternalIsHiFiEnabled =>
      SuiteProps
        .Resolve<IHardwareManager>()
        ?.GetActiveHardware()
        ?.Device
        ?.GetInterface<IFeatureControl>()
        ?.IsAllowed(AudFeature.HighFrequency) ?? false;

    /// <summary>
    /// None is excluded, so the editor cannot offer it as a default; the initial value is
    /// CarrierNoise.
    /// </summary>
    [Label("DefaultTinnitusType")]
    [ExcludedValues(TinnitusType.None)]
    public TinnitusType DefaultTinnitusType
    {
      get
      {
        return m_defaultTinnitusType;
      }

      set
      {
        SetProperty(value, ref m_defaultTinnitusType);
      }
    }
    
    /// <summary>
    /// Only the two reference-noise signal types are offered, and only at developer access. Both
    /// carriers start as ReferenceNoiseTinnitus.
    /// </summary>
    [Label("NoiseCarrier")]
    [AccessLevel(AccessLevel.Developer)]
    [AvailableValuesList(SignalType.ReferenceNoiseTinnitus, SignalType.ReferenceHFNoiseTinnitus)]
    public SignalType NoiseCarrierSignalType
    {
      get
      {
        return m_carrierNoiseSignalType;
      }

      set
      {
        SetProperty(value, ref m_carrierNoiseSignalType);
      }
    }

    [Label("MMLCarrier")]
    [AccessLevel(AccessLevel.Developer)]
    [AvailableValuesList(SignalType.ReferenceNoiseTinnitus, SignalType.ReferenceHFNoiseTinnitus)]
    public SignalType MmlCarrierSignalType
    {
      get
      {
        return m_carrierMmlSignalType;
      }

      set
      {
        SetProperty(value, ref m_carrierMmlSignalType);
      }
    }

    [Label("ToneToNoiseRatio")]
    [AccessLevel(AccessLevel.Developer)]
    [View(ViewType.Slider, 0.0, 1.0, 0.01, true)]
    [Format("{0:F2}")]
    public double ToneToNoiseRatio
    {
      get
      {
        return m_toneToNoiseRatio;
      }

      set
      {
        SetProperty(value, ref m_toneToNoiseRatio);
      }
    }

    /// <summary>
    /// Hidden from the editor. Unlike the other properties, its setter writes the field directly
    /// rather than going through SetProperty.
    /// </summary>
    [DoNotShow]
    public double MonitorSignalLevel
    {
      get
      {
        return m_monitorSignalLevel;
      }

      set
      {
        m_monitorSignalLevel = value;
      }
    }
  }
}
