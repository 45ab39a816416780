/*
 * Holds one ear's cursor state for the Stenger view. It tracks level, whether testing is active
 * and whether the sound is audible, each raising a change notification through SetProperty.
 * Earside and PatientResponse come from the constructor and change without notification.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Aud.Stenger
{
  public class CursorViewModel : PropertyChangeHelper
  {

    private double m_level;

    private bool m_isTesting;
    private bool m_isAudible;

    public CursorViewModel(Earside earside, IPatientResponse patientResponse)
    {
      this.Earside = earside;
      this.PatientResponse = patientResponse;
    }

    public Earside Earside { get; set; }

    public IPatientResponse PatientResponse { get; set; }

    public double Level
    {
      get
      {
        return m_level;
      }
      set
      {
        this.SetProperty(value, ref m_level);
      }
    }

    public bool IsTesting
    {
      get
      {
        return m_isTesting;
      }
      set
      {
        this.SetProperty(value, ref m_isTesting);
      }
    }

    public bool IsSoundAudible
    {
      get
      {
        return m_isAudible;
      }
      set
      {
        this.SetProperty(value, ref m_isAudible);
      }
    }
  }
}
