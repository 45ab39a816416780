/*
 * Prints a standard REM graph with legend, whose units and Y-axis start follow the selected REM
 * curve type. UpdateGraphView passes that curve type into a printing RemGraphViewModel and shows
 * it in the graph-and-legend view.
 */
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Rem;
using Seldavex.MvvmTools;
using Newtonsoft.Json;
using System;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Rem
{
  [JsonObject(MemberSerialization.OptIn)]
  [Serializable]
  public class RemPrintElementViewModel : BaseRemPrintElementViewModel, IRemDataViewModel
  {
    public RemPrintElementViewModel()
      : base(false)
    {
      this.Name = Localization.Properties.PrintModuleResources.REMGraphAndLegendHeader;
    }

    public override double? DefaultWidth => DefaultHalfPageWidth;

    public override double? DefaultHeight => 540.0;

    /// <summary>
    /// For example, a gain curve type gives StartY -20, and any other type, such as SPL, gives 20.
    /// </summary>
    protected override int DefaultLevelStart => !this.RemCurveType.IsGain() ? 20 : -20;

    protected override bool IsGainCurveType => this.RemCurveType.IsGain();

    protected override void UpdateGraphView()
    {
      this.RemGraphViewModel = new RemGraphViewModel(this.Earside, this, null, null, this.RemSettings, this.AudSettings, true)
      {
        IsPrinting = true,
        CurveTypeUnits = this.RemCurveType,
        StartY = this.DefaultLevelStart,
        RangeY = this.DefaultLevelRange,
        SpeechBananaTransform = this.m_speechBananaTransform
      };
      this.Content = new PrintRemGraphnLegendView(this);
    }

    protected override Control CreateSettingsView() => new RemGraphPrintSettngsView(this);

    public override object Clone()
    {
      // Activator creates the runtime type, so RemMpoPrintElementViewModel clones stay MPO
      // elements; every subclass needs a public parameterless constructor.
      RemPrintElementViewModel clone = (RemPrintElementViewModel) Activator.CreateInstance(this.GetType());
      this.CloneTo(clone);
      return clone;
    }
  }
}
