/*
 * Describes the measurement chain: analyzer resolution and frequency range, settling, measuring
 * and averaging periods, an LTAS window, reference-microphone checking and which microphone to
 * use. Each property wraps a protected field holding its default and writes through SetProperty.
 * Attributes group the properties for an editor and set slider ranges, formats and access levels.
 * The microphone choice is gated by IsUseMicrophoneAvailable, which inspects the selected module
 * and the active hardware on every read, so UseMicrophone can only change while a device with more
 * than one matching microphone is present.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Common
{
  /// <summary>
  ///   The settings of the measurement chain
  /// </summary>
  public class MeasurementSettings : Settings
  {
    /// <summary>
    /// Field initializers are the defaults. The Default attributes on SpeechMeasuringPeriod,
    /// LtasWindow and RmsAveragingTime repeat 15, 30 and 0.35, so keep both in step when editing
    /// either.
    /// </summary>
    protected int m_octaveBands = 3;
    protected int m_maxFrequency = 8000;
    protected double m_rmsAveragingTime = 0.35;
    protected double m_immediateAveragingPeriod = 1.0;
    protected double m_noiseSettlingPeriod = 1.0;
    protected double m_speechSettlingPeriod = 1.0;
    protected double m_noiseMeasuringPeriod = 3.0;
    protected double m_speechMeasuringPeriod = 15.0;
    protected double m_ltasWindow = 30.0;
    protected bool m_detectReferenceMicrophone = true;
    protected Earside? m_useMicrophone;
    protected bool m_ditherEmptyBins = true;

    /// <summary>
    /// Only these band counts are offered, as radio buttons at technician access; the default is 3.
    /// </summary>
    [Group("Analyzer_Group")]
    [AvailableValuesList(3, 6, 12, 24, 48)]
    [View(ViewType.ListRadioButton)]
    [Label("OctaveBands_Desc")]
    [AccessLevel(AccessLevel.Technician, false)]
    public int OctaveBands
    {
      get
      {
        return m_octaveBands;
      }

      set
      {
        SetProperty(value, ref m_octaveBands);
      }
    }

    [Group("Analyzer_Group")]
    [AvailableValuesList(8000, 12500)]
    [View(ViewType.ListRadioButton)]
    [Label("FrequencyRange_Desc")]
    [AccessLevel(AccessLevel.Manager, false)]
    public int MaxFrequency
    {
      get
      {
        return m_maxFrequency;
      }

      set
      {
        SetProperty(value, ref m_maxFrequency);
      }
    }

    [Group("Analyzer_Group")]
    [AccessLevel(AccessLevel.Developer, false)]
    public bool DitherEmptyBins
    {
      get
      {
        return m_ditherEmptyBins;
      }

      set
      {
        SetProperty(value, ref m_ditherEmptyBins);
      }
    }

    /// <summary>
    /// Json.NET calls this by naming convention before writing DitherEmptyBins, so the value is
    /// saved only when it is false. When the value is absent on load, the field keeps its
    /// initializer of true.
    /// </summary>
    public bool ShouldSerializeDitherEmptyBins()
    {
      return !m_ditherEmptyBins;
    }

    [Group("Measurement_Group")]
    [View(ViewType.Slider, 0.0, 15.0, 0.5, true)]
    [Format("{0:F1}")]
    [Label("NoiseSettlingPeriod_Desc")]
    [AccessLevel(AccessLevel.Developer, false)]
    public double NoiseSettlingPeriod
    {
      get
      {
        return m_noiseSettlingPeriod;
      }

      set
      {
        SetProperty(value, ref m_noiseSettlingPeriod);
      }
    }

    [Group("Measurement_Group")]
    [View(ViewType.Slider, 0.0, 30.0, 0.5, true)]
    [Format("{0:F1}")]
    [Label("NoiseMeasuringPeriod_Desc")]
    [AccessLevel(AccessLevel.Technician, false)]
    public double NoiseMeasuringPeriod
    {
      get
      {
        return m_noiseMeasuringPeriod;
      }

      set
      {
        SetProperty(value, ref m_noiseMeasuringPeriod);
      }
    }

    [Group("Measurement_Group")]
    [View(ViewType.Slider, 0.0, 15.0, 0.5, true)]
    [Format("{0:F1}")]
    [Label("SpeechSettlingPeriod_Desc")]
    [AccessLevel(AccessLevel.Developer, false)]
    public double SpeechSettlingPeriod
    {
      get
      {
        return m_speechSettlingPeriod;
      }

      set
      {
        SetProperty(value, ref m_speechSettlingPeriod);
      }
    }

    [Group("Measurement_Group")]
    [View(ViewType.Slider, 3.0, 60.0, true)]
    [Format("{0:F0}")]
    [Label("SpeechMeasuringPeriod_Desc")]
    [AccessLevel(AccessLevel.Technician, false)]
    [Default(15)]
    public double SpeechMeasuringPeriod
    {
      get
      {
        return m_speechMeasuringPeriod;
      }

      set
      {
        SetProperty(value, ref m_speechMeasuringPeriod);
      }
    }

    [Group("Measurement_Group")]
    [View(ViewType.Slider, 3.0, 120.0, true)]
    [Format("{0:F0}")]
    [Label("LtasWindow_Desc")]
    [AccessLevel(AccessLevel.Technician, false)]
    [Default(30)]
    public double LtasWindow
    {
      get
      {
        return m_ltasWindow;
      }

      set
      {
        SetProperty(value, ref m_ltasWindow);
      }
    }

    [Group("Measurement_Group")]
    [View(ViewType.Slider, 0.0, 3.0, 0.05, true)]
    [Format("{0:F2}")]
    [Label("RMS Averaging Time (s)")]
    [AccessLevel(AccessLevel.Developer, false)]
    [Default(0.35)]
    public double RmsAveragingTime
    {
      get
      {
        return m_rmsAveragingTime;
      }

      set
      {
        SetProperty(value, ref m_rmsAveragingTime);
      }
    }

    [Group("Measurement_Group")]
    [View(ViewType.Slider, 0, 3.0, 0.1, true)]
    [Format("{0:F1}")]
    [Label("Immediate Averaging Time (s)")]
    [AccessLevel(AccessLevel.Developer, false)]
    public double ImmediateAveragingPeriod
    {
      get
      {
        return m_immediateAveragingPeriod;
      }

      set
      {
        SetProperty(value, ref m_immediateAveragingPeriod);
      }
    }

    [Group("Measurement_Group")]
    [Label("Detect Bad Reference Microphone")]
    [AccessLevel(AccessLevel.Technician, false)]
    public bool DetectReferenceMicrophone
    {
      get
      {
        return m_detectReferenceMicrophone;
      }

      set
      {
        SetProperty(value, ref m_detectReferenceMicrophone);
      }
    }

    /// <summary>
    /// The editor's visibility and enabled state both bind to IsUseMicrophoneAvailable by name. The
    /// value starts as null, which is distinct from Earside.None offered in the list.
    /// </summary>
    [Group("Measurement_Group")]
    [Label("UseMicrophone")]
    [View(ViewType.ComboBox)]
    [AvailableValuesList(Earside.None, Earside.Left, Earside.Right)]
    [VisibilityBinding("IsUseMicrophoneAvailable")]
    [EnabledBinding("IsUseMicrophoneAvailable")]
    public Earside? UseMicrophone
    {
      get
      {
        return m_useMicrophone;
      }

      // When no multi-microphone device is available the assignment is dropped without notice. The
      // stored value stays as it was, including a value being read back from saved settings.
      set
      {
        if (IsUseMicrophoneAvailable)
        {
          SetProperty(value, ref m_useMicrophone);
        }
      }
    }

    /// <summary>
    /// Recomputed on each read from the service locators. JsonIgnore and CloneIgnore keep this
    /// hardware-dependent flag out of saved and copied settings.
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    [CloneIgnore]
    public bool IsUseMicrophoneAvailable
    {
      get
      {
        var hardware = SuiteProps.Resolve<IHardwareManager>()?.GetActiveHardware()?.Device;
        var moduleController = SeldavexServiceProvider.ResolveOrDefault<IModuleController>();
        // With a module selected, the module's HardwareNeeded() result decides which microphone
        // count matters. For example, Rem with RemMicrophoneNumber 2 gives true and 1 gives false.
        // A device that is not an IRemHardwareDevice makes the lifted comparison null > 1, which
        // is false. Any other module falls through to false.
        if (moduleController?.SelectedModule != null)
        {
          if (moduleController.SelectedModule.ModuleId.HardwareNeeded() == ModuleId.Rem)
          {
            return (hardware as IRemHardwareDevice)?.RemMicrophoneNumber > 1;
          }

          if (moduleController.SelectedModule.ModuleId.HardwareNeeded() == ModuleId.Hit)
          {
            return (hardware as IHitHardwareDevice)?.HitMicrophoneNumber > 1;
          }
        }
        else
        {
          // If the device is Rem or Hit, we have no choice and we just have to take the first algorhytm available
          if (hardware is IHitHardwareDevice i)
          {
            // Without a selected module the device type alone decides. Hit is tested before Rem,
            // so a device implementing both is judged by its Hit microphone count.
            return i?.HitMicrophoneNumber > 1;
          }

          if (hardware is IRemHardwareDevice r)
          {
            return r?.RemMicrophoneNumber > 1;
          }
        }

        // Reached when the selected module needs neither Rem nor Hit hardware. It is also reached
        // when no module is selected and the device is neither kind or is absent.
        return false;
      }
    }
  }
}
