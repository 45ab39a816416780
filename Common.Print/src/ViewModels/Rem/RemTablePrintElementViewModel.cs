/*
 * Shows REM results as a data table instead of a graph. UpdateCurves reruns the base build, then
 * filters the visible REM curves and merged targets by ear. It adds RECD curves from both REM
 * sessions and, when MPO is requested, MPO curves. It then hands all of these, with the
 * audiograms, to RemDataTableViewModel, whose containers become RemDataContainers. OnDropped picks
 * live speech map or REAR from the other elements on the page. The Y-axis start and gain flag
 * follow the selected curve type, as in the graph element.
 */
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Print.ViewModels.Standard;
using Common.Print.ViewModels.Structure;
using Common.Print.Views.Rem;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Rem
{
  [JsonObject(MemberSerialization.OptIn)]
  [Serializable]
  public class RemTablePrintElementViewModel : RemDataPrintElementViewModel, IRemDataViewModel
  {
    /// <summary>
    /// Starts empty and is replaced as a whole, not edited, by each UpdateCurves run.
    /// </summary>
    private IList<RemDataContainer> m_remDataContainers = new List<RemDataContainer>();

    public RemTablePrintElementViewModel()
      : base()
    {
      this.Name = PrintModuleResources.REMDataTableHeader;
    }

    public override double? DefaultHeight => 205.0;

    public override double? DefaultWidth => DefaultHalfPageWidth;

    public IList<RemDataContainer> RemDataContainers
    {
      get => this.m_remDataContainers;
      set => this.SetProperty<IList<RemDataContainer>>(value, ref this.m_remDataContainers, nameof (RemDataContainers));
    }

    protected override int DefaultLevelStart => !this.RemCurveType.IsGain() ? 20 : -20;

    protected override bool IsGainCurveType => this.RemCurveType.IsGain();

    /// <summary>
    /// Called when the table is dropped on a page. If any REM graph on the same page is a live
    /// speech element, the table switches to live speech data; otherwise, and with no cell, it uses
    /// the REAR, the default of its list.
    /// </summary>
    public override void OnDropped(PrintCellVM cellVm)
    {
      if (cellVm != null && cellVm.ParentPage.Cells.Any<PrintCellVM>(c => c.PrintElementVM is BaseRemPrintElementViewModel printElementVm && printElementVm.IsLsm))
        this.TestId = TestId.LiveSpeechMap;
      else
        this.TestId = TestId.REAR;
    }

    public override bool Load(bool printing) => base.Load(printing);

    public override object Clone()
    {
      // Constructs RemTablePrintElementViewModel directly rather than the runtime type.
      RemTablePrintElementViewModel clone = new RemTablePrintElementViewModel();
      this.CloneTo(clone);
      return clone;
    }

    protected override Control CreateSettingsView()
    {
      return new RemResultDataPointsPrintSettingsView(this);
    }

    protected override void UpdateGraphView()
    {
      // The content is the table view bound to this element, not a graph.
      this.Content = new RemResultDataPointsView(this);
    }

    protected override void UpdateCurves()
    {
      base.UpdateCurves();
      // As in the base, the curves are built once Load has set the content and the settings.
      if (this.Content == null || this.RemSettings == null)
        return;
      IList<IRemCurveViewModel> remCurves = new List<IRemCurveViewModel>();
      IList<ITargetCurveViewModel> targetCurves = new List<ITargetCurveViewModel>();
      Earside earside = this.Earside;
      // For a single ear, only that ear's curves and targets are kept. Any other value, such as
      // Both, uses the full lists, and the table is told to show both ears.
      switch (earside)
      {
        case Earside.Left:
        case Earside.Right:
          remCurves = Enumerable.ToList<IRemCurveViewModel>(Enumerable.Where<IRemCurveViewModel>(this.m_visibleRemCurves, e => e.Earside == this.Earside));
          targetCurves = Enumerable.ToList<ITargetCurveViewModel>(Enumerable.Where<ITargetCurveViewModel>(this.m_mergedTargets, e => e.Earside == this.Earside));
          break;
        default:
          remCurves = this.m_visibleRemCurves;
          targetCurves = this.m_mergedTargets;
          break;
      }
      // RECD curves are added as extra rows unless the table itself shows RECD. This list stays
      // null when there is no RECD data.
      IList<IRemCurveViewModel> remCurveViewModels = this.TestId != TestId.RECD ? this.CreateRecdCurves() : null;
      // MPO rows are added only when ShowMpo is true (null counts as false) and the test is not
      // MPO itself. They are requested for both ears and appended after any RECD rows.
      if (this.TestId != TestId.MPO && this.ShowMpo.GetValueOrDefault())
      {
        IList<IRemCurveViewModel> mpoCurves = this.CreateMpoCurves(Earside.Both);
        if (mpoCurves != null)
        {
          if (remCurveViewModels == null)
            remCurveViewModels = new List<IRemCurveViewModel>();
          remCurveViewModels.AddRange<IRemCurveViewModel>(mpoCurves);
        }
      }
      // The last argument is true only for Earside.Both, which matches the unfiltered lists chosen
      // above.
      RemDataTableViewModel dataTableViewModel = new RemDataTableViewModel(this.TestId, remCurves, targetCurves, this.m_audiogramCurveViewModels, remCurveViewModels, (List<int>) null, this.Earside == Earside.Both);
      this.RemDataContainers = dataTableViewModel.RemDataContainers;
    }

    /// <summary>
    /// This empty override disables the per-ear MPO update for the table; its MPO rows come from
    /// CreateMpoCurves inside UpdateCurves.
    /// </summary>
    protected override void UpdateMpoCurves(Earside earside)
    {
    }

    /// <summary>
    /// Returns null rather than an empty list when no ear has usable RECD data, and UpdateCurves
    /// checks that null before creating its own list.
    /// </summary>
    private IList<IRemCurveViewModel> CreateRecdCurves()
    {
      IList<IRemCurveViewModel> remCurveViewModelList = null;
      // The index selects the m_remSession slot, and ToEarside gives the ear passed to each curve
      // built from it.
      for (int index = 0; index < 2; ++index)
      {
        Earside earside = index.ToEarside();
        // A missing session yields null, which the is-pattern below skips. Only the first RECD
        // data set in each session is read.
        IDataSet dataSet = this.m_remSession[index]?.FirstOrDefault<IDataSet>(n => n.TestId == TestId.RECD);
        if (dataSet is IEnumerable curveDataList)
        {
          foreach (BaseRemCurveData baseRemCurveData in curveDataList)
          {
            // Only RecdCurveData with HaveRecd set becomes a row, and other curve data in the set
            // is skipped.
            if (baseRemCurveData is RecdCurveData recdCurveData && recdCurveData.HaveRecd)
            {
              RemCurveViewModel curveViewModel = this.CreateRemCurveViewModel(TestId.RECD, recdCurveData, earside, null);
              if (curveViewModel != null)
              {
                if (remCurveViewModelList == null)
                  remCurveViewModelList = new List<IRemCurveViewModel>();
                // Each RECD curve view model has its Color cleared before it is added.
                curveViewModel.Color = null;
                remCurveViewModelList.Add(curveViewModel);
              }
            }
          }
        }
      }
      return remCurveViewModelList;
    }
  }
}
