/*
 * Builds a printable battery-current graph, with a legend, for the left ear, the right ear or
 * both. Assigning Sessions picks the first Hit-module session for each ear into a two-slot array
 * and rebuilds the curves. Load reads HitSettings, creates the legend list, graph model and view,
 * then fills the curves. An earside change rebuilds the graph and the curves the same way. The
 * curve and legend lists are cleared and refilled on each rebuild rather than updated in place.
 */
using Common.Config.TestSettings.Hit;
using Common.Data;
using Common.Data.Hit.BatteryCurrent;
using Common.Data.Hit.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.BatteryCurrent;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Hit;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Print.ViewModels.Hit
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HitBatteryCurrentGraphPrintElementViewModel : PrintElementEarsideViewModel, IHitDataViewModel
    {
        public const double HitDefaultWidth = 400;
        public const double HitDefaultHeight = 430;
        private ObservableCollection<LegendItemViewModel> m_hitPrintGraphLegendViewModels;
        private readonly IObservableCollection<IHitCurveViewModel> m_targets = new ObservableCollection<IHitCurveViewModel>();
        private readonly TestId m_testId = TestId.BatteryCurrent;
        /// <summary>
        /// Slot 0 holds the left-ear session and slot 1 the right; UpdateCurves turns the loop
        /// index back into an Earside with ToEarside.
        /// </summary>
        private readonly ISession[] m_hitSession = new ISession[2];
        private readonly IObservableCollection<IHitCurveViewModel> m_hitCurveViewModels = new ObservableCollection<IHitCurveViewModel>();
        private readonly IObservableCollection<IHitCurveViewModel> m_measurementCurves = new ObservableCollection<IHitCurveViewModel>();

        public HitBatteryCurrentGraphPrintElementViewModel()
        {
            Name = PrintModuleResources.HITBatteryCurrentGraphHeader;
            GroupId = PrintElementGroupId.Hit;
            StatusText = Name;
        }

        public override double? DefaultWidth => HitDefaultWidth;

        public override double? DefaultHeight => HitDefaultHeight;

        /// <summary>
        /// Returns true only when a view was created, and attaches the settings view only when not
        /// printing.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            HitSettings = SettingsManager.GetSetting<HitSettings>();
            HitPrintGraphLegendViewModels = new ObservableCollection<LegendItemViewModel>();

            UpdateGraphView();
            UpdateCurves();

            if (Content != null)
            {
                if (printing == false)
                {
                    SettingsView = new PrintElementEarsideLeftRightSettingsView(this);
                }
                return true;
            }
            return false;
        }
        

        public IObservableCollection<IHitCurveViewModel> VisibleHitCurves => m_hitCurveViewModels;

        public IObservableCollection<IHitCurveViewModel> LiveHitCurves => m_measurementCurves;

        public IObservableCollection<IHitCurveViewModel> Targets => m_targets;

        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateCurves();
        }

        public HitSettings HitSettings { get; private set; }

        private void UpdateCurves()
        {
            // Sessions can be assigned before Load, while Content and HitSettings are still null,
            // so curves are first built when Load runs.
            if (Content == null || HitSettings == null)
            {
                return;
            }

            if (GraphViewModel != null)
            {
                GraphViewModel.MaxFrequency = HitSettings.MeasurementSettings.MaxFrequency;
            }

            m_hitCurveViewModels.Clear();

            HitPrintGraphLegendViewModels.Clear();
            // Both ear slots are visited, and m_earside.Includes keeps only the ears selected for
            // this element.
            for (int i = 0; i < 2; ++i)
            {
                if (m_earside.Includes(i))
                {
                    var index = i;
                    Earside earside = index.ToEarside();
                    ISession hitSession = m_hitSession[index];

                    // A missing session gives null here, and that ear adds no curves; otherwise
                    // the first data set for the battery-current test is used.
                    var probeSet = hitSession?.FirstOrDefault(n => n.TestId == m_testId);

                    if (probeSet is HitDataSet<IHitCurveData> hitProbeSet)
                    { 
                        foreach (IHitCurveData data in hitProbeSet)
                        {
                            // Every curve in the matched set is cast to BatteryCurrentCurveData,
                            // so a curve of another type throws InvalidCastException.
                            BatteryCurrentCurveData probeData2Curves = (BatteryCurrentCurveData)data;
                            m_hitCurveViewModels.Add(new BatteryCurrentCurveViewModel(probeData2Curves, earside, HitSettings.GeneralHitSettings.SmoothIndex));
                        }
                    }
                }
            }

            if (m_hitCurveViewModels.Count > 0)
            {
                // A curve with no Y samples counts as double.MinValue so it never wins the
                // maximum. Example: peaks 0.5 and 1.3 give maxY 1.3 and RangeY max(1, 1.5) = 1.5;
                // a single peak of 0.5 gives max(1, 0.7) = 1; all-empty curves leave RangeY at 1.
                var maxY = m_hitCurveViewModels.Max(n => n.Y != null && n.Y.Length > 0 ? n.Y.Max() : double.MinValue);
                GraphViewModel.RangeY = Math.Max(1, maxY + 0.2);
            }

            // Legend entries are added in curve order, so each legend line matches the curve at
            // the same position.
            foreach (var item in m_hitCurveViewModels)
            {
                HitPrintGraphLegendViewModels.Add(CreateLegendLine(item));
            }
        }

        /// <summary>
        /// Each call replaces the graph model and view with new ones, so UpdateCurves has to run
        /// afterwards to refill the curves and set the Y range on the new model.
        /// </summary>
        private void UpdateGraphView()
        {
            GraphViewModel = new BatteryCurrentGraphViewModel(Earside, this, null);
            GraphViewModel.IsIcon = true;
            GraphViewModel.IsPrinting = true;
            Content = new PrintHitGraphnLegendView(this);
        }

        public LegendItemViewModel CreateLegendLine(IHitCurveViewModel hitCurveViewModel)
        {
            return new LegendItemViewModel(hitCurveViewModel)
            {
                Description = hitCurveViewModel.Description,
                LineColor = hitCurveViewModel.Color.Value,
                Comment = hitCurveViewModel.Comment
            };
        }

        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            // When the new list is null, both slots keep their earlier sessions, and the curves
            // are rebuilt from those.
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    // If several Hit sessions exist for one ear, only the first one in the list is
                    // used.
                    m_hitSession[0] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Left);
                    m_hitSession[1] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Right);
                }
                UpdateCurves();
            }
        }

        public HitCurveType CurveType
        {
            get => HitCurveType.Default;
            set { }
        }

        public IList<HitCurveType> CurveTypes => null;
       
        public void ToggleCurveType()
        {
        }

        [CloneIgnore]
        public BatteryCurrentGraphViewModel GraphViewModel { get; private set; }

        public ObservableCollection<LegendItemViewModel> HitPrintGraphLegendViewModels
        {
            get => m_hitPrintGraphLegendViewModels;
            set => SetProperty(value, ref m_hitPrintGraphLegendViewModels);
        }
    }
}
