/*
 * Abstract base for printed REM graph elements. It adds a legend and a session lookup on top of
 * RemDataPrintElementViewModel. Setting Sessions picks the audiometry session and one REM session
 * per ear, then rebuilds the curves. UpdateLegend turns the visible REM curves and the merged
 * targets for the element's ear into legend rows. Load makes sure the legend exists and builds the
 * subclass's settings view only when not printing. CloneTo copies the test ids, audiograms and
 * curve lists into another element of this family.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Common.Print.ViewModels.Rem
{
  [JsonObject(MemberSerialization.OptIn)]
  [Serializable]
  public abstract class BaseRemPrintElementViewModel : RemDataPrintElementViewModel, IRemDataViewModel
  {
    /// <summary>
    /// Backing field for LegendLines, which stays null until Load or UpdateLegend assigns a
    /// collection.
    /// </summary>
    protected ObservableCollection<LegendItemViewModel> m_legendLines;

    public BaseRemPrintElementViewModel(bool? supportLsm = null)
      : base(supportLsm)
    {
    }

    public override double? DefaultWidth => DefaultHalfPageWidth;

    public override double? DefaultHeight => 540.0;

    public override bool Load(bool printing)
    {
      base.Load(printing);
      // The collection is created only when it is missing, so a legend filled before Load is kept.
      if (this.LegendLines == null)
        this.LegendLines = new ObservableCollection<LegendItemViewModel>();
      // Printing skips the settings view, and an existing view is reused rather than rebuilt.
      if (!printing && this.SettingsView == null)
        this.SettingsView = this.CreateSettingsView();
      return true;
    }

    public ObservableCollection<LegendItemViewModel> LegendLines
    {
      get => this.m_legendLines;
      set => this.SetProperty<ObservableCollection<LegendItemViewModel>>(value, ref this.m_legendLines, nameof (LegendLines));
    }

    protected override void UpdateLegend()
    {
      if (this.LegendLines == null)
        this.LegendLines = new ObservableCollection<LegendItemViewModel>();
      // The legend is rebuilt from scratch on each call: one row per visible REM curve, then at
      // most one target row.
      this.LegendLines.Clear();
      foreach (IRemCurveViewModel visibleRemCurve in this.m_visibleRemCurves)
        this.LegendLines.Add(new RemLegendItemViewModel(visibleRemCurve));
      // With no merged targets, the legend holds only the REM curve rows.
      if (this.m_mergedTargets == null)
        return;
      // All merged targets for this element's ear share one legend row; if none match, that row
      // gets an empty list.
      this.LegendLines.Add(new TargetLegendItemViewModel(this.m_mergedTargets.Where<ITargetCurveViewModel>(t => t.Earside == this.Earside).ToList<ITargetCurveViewModel>()));
    }

    [CloneIgnore]
    public override IList<ISession> Sessions
    {
      get => base.Sessions;
      set
      {
        base.Sessions = value;
        // A null Sessions leaves the previously found sessions in place, but UpdateCurves still
        // runs.
        if (this.Sessions != null)
        {
          this.m_audSession = this.Sessions.FirstOrDefault<ISession>(n => n.ModuleId == ModuleId.Aud);
          // Slot 0 holds the left-ear REM session and slot 1 the right. Only the first match per
          // ear is used, and a slot becomes null when no match exists.
          this.m_remSession[0] = this.Sessions.FirstOrDefault<ISession>(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Left);
          this.m_remSession[1] = this.Sessions.FirstOrDefault<ISession>(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Right);
        }
        this.UpdateCurves();
      }
    }

    protected override void CloneTo(PrintElementViewModel clone)
    {
      base.CloneTo(clone);
      // A clone of any other type receives only the base copy.
      if (!(clone is BaseRemPrintElementViewModel remPrintElementViewModel))
        return;
      remPrintElementViewModel.TestId = this.TestId;
      // AddRange appends to the clone's lists, so anything its constructor already put there is
      // kept alongside the copied items.
      remPrintElementViewModel.TestIds.AddRange(this.TestIds);
      remPrintElementViewModel.Audiograms.AddRange<AudiogramCurveViewModel>(this.m_audiogramCurveViewModels);
      remPrintElementViewModel.VisibleRemCurves.AddRange<IRemCurveViewModel>(this.m_visibleRemCurves);
      if (this.LiveRemCurves == null)
        return;
      remPrintElementViewModel.LiveRemCurves.AddRange<IRemCurveViewModel>(this.LiveRemCurves);
    }
  }
}
