/*
 * Prints the live speech map graph with its legend for one ear, always in SPL units.
 * UpdateGraphView builds a printing RemGraphViewModel from the element's ear, REM and audiometry
 * settings and level range, then wraps this element in the graph-and-legend view. The settings
 * view is the LSM-specific one. Clone instantiates the runtime type, so subclasses such as the MPO
 * variant clone to their own type.
 */
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Rem;
using Seldavex.MvvmTools;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Rem
{
  [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
  public class LsmPrintElementViewModel : BaseRemPrintElementViewModel, IRemDataViewModel
  {
    public LsmPrintElementViewModel()
      : base(true)
    {
      this.Name = Localization.Properties.PrintModuleResources.REMLsmGraphAndLegendHeader;
      // The test id is fixed to live speech map at construction, and base(true) passes LSM support
      // down.
      this.m_testId = TestId.LiveSpeechMap;
      this.UseShowMpo = true;
    }

    public override double? DefaultWidth => DefaultHalfPageWidth;

    public override double? DefaultHeight => 540.0;

    /// <summary>
    /// LSM never reports a gain type, so the Y axis always starts at 20 instead of switching to
    /// -20.
    /// </summary>
    protected override int DefaultLevelStart => 20;

    protected override bool IsGainCurveType => false;

    protected override void UpdateGraphView()
    {
      this.RemGraphViewModel = new RemGraphViewModel(this.Earside, this, null, null, this.RemSettings, this.AudSettings, true)
      {
        IsPrinting = true,
        CurveTypeUnits = RemCurveType.Spl,
        StartY = this.DefaultLevelStart,
        RangeY = this.DefaultLevelRange,
        SpeechBananaTransform = this.m_speechBananaTransform
      };
      this.Content = new PrintRemGraphnLegendView(this);
    }

    protected override Control CreateSettingsView()
    {
      return new LsmGraphPrintSettingsView(this);
    }

    public override bool Load(bool printing)
    {
      return base.Load(printing);
    }

    public override object Clone()
    {
      LsmPrintElementViewModel clone = (LsmPrintElementViewModel) System.Activator.CreateInstance(this.GetType());
      this.CloneTo(clone);
      return clone;
    }
  }
}
