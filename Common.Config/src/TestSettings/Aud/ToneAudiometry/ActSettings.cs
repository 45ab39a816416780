/*
 * Holds a single view option, ShowGrades, off by default and set through SetProperty like the
 * other settings classes.
 */
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
  public class ActSettings : Settings
  {
    #region Fields

    private bool m_showGrades;

    #endregion
    #region Properties

    [Group(CommonGroups.ViewGroup)]
    [Label("Show_Grades")]
    public bool ShowGrades
    {
      get { return m_showGrades; }
      set { SetProperty(value, ref m_showGrades); }
    }

    #endregion
  }
}
