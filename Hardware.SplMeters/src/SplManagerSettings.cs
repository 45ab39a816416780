/*
 * Settings object holding which SPL meter is selected by name; setting the name raises a property
 * change that SplMeterManager listens for, and Clone copies only that name.
 */
using Common.Config;
using Common.Config.Attributes;
using Common.Interfaces.Hardware;

namespace Hardware.SplMeters
{
  public class SplManagerSettings : RootSettings
  {
    private string m_selectedSplMeterName;

    [View(ViewType.SplMeterName)]
    [Label("SplMeter_Desc")]
    [AvailableValuesResolver(null, "Hardware.SplMeters.SplMeterManager", "SplMeterManager.dll", false)]
    public string SelectedSplMeterName
    {
      get => m_selectedSplMeterName;
      set => SetProperty(value, ref m_selectedSplMeterName);
    }

    public override object Clone()
    {
      return new SplManagerSettings
      {
        SelectedSplMeterName = SelectedSplMeterName
      };
    }
  }
}
