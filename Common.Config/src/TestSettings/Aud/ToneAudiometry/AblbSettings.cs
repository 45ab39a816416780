/*
 * Holds one pulse period value, which the settings view edits with a slider and which SetProperty
 * updates.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
  /// <summary>
  /// Ablb signal settings, editable only at Technician access level.
  /// </summary>
  public class AblbSettings : Settings
  {
    #region Fields [i.e. Backing Fields]
    /// <summary>
    /// The default of 1000 lies within the slider's 200 to 4000 range and on its 50 step.
    /// </summary>
    private int m_pulsePeriod = 1000;
    #endregion
    #region Properties [i.e. Implement Get, Set Methods]
    [Group(CommonGroups.SignalGroup)]
    [Label("Pulse Period")]
    [View(ViewType.Slider, 200, 4000, 50, false)]
    [AccessLevel(AccessLevel.Technician)]
    public int PulsePeriod
    {
      get { return m_pulsePeriod; }
      set { SetProperty(value, ref m_pulsePeriod); }
    }
    #endregion
  }
}
