/*
 * Builds a printable input/output graph from HIT sessions. Setting Sessions puts the left and
 * right HIT sessions into a two-slot array. Load, and every earside change, first makes a new
 * graph view model and content view, then runs UpdateCurves. UpdateCurves turns each InputOutput
 * data set of the included ears into curve view models, sizes the Y axis from their values, and
 * adds one legend item per curve. UpdateCurves returns early until Load has set Content and
 * HitSettings, so sessions set before Load only show once Load runs it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.InputOutput;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Hit;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Localization.Properties;

namespace Common.Print.ViewModels.Hit
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HitInputOutputGraphPrintElementViewModel : PrintElementEarsideViewModel, IHitDataViewModel
    {

        public const double HitDefaultWidth = 400.0;

        public const double HitDefaultHeight = 405.0;

        private ObservableCollection<LegendItemViewModel> m_hitPrintGraphLegendViewModels;

        private readonly TestId m_testId = TestId.InputOutput;
        /// <summary>
        /// Slot 0 holds the left HIT session and slot 1 the right, as the Sessions setter assigns
        /// them; a slot stays null when no matching session exists.
        /// </summary>
        private ISession[] m_hitSession = new ISession[2];
        /// <summary>
        /// Reset at the start of every UpdateCurves, so each rebuild starts from the pool's first
        /// colour.
        /// </summary>
        private readonly ColorPool m_colorPool = new ColorPool(2);
        private readonly IObservableCollection<IHitCurveViewModel> m_hitCurveViewModels = new ObservableCollection<IHitCurveViewModel>();
        private readonly IObservableCollection<IHitCurveViewModel> m_measurementCurves = new ObservableCollection<IHitCurveViewModel>();

        public IList<HitCurveType> CurveTypes { get; } = new List<HitCurveType>()
        {
            HitCurveType.Input,
        };

        public HitInputOutputGraphPrintElementViewModel()
        {
            Name = PrintModuleResources.HITInputOutputGraphHeader;
            GroupId = PrintElementGroupId.Hit;
            StatusText = Name;
        }

        public override double? DefaultWidth => HitDefaultWidth;

        public override double? DefaultHeight => HitDefaultHeight;

        /// <summary>
        /// The getter returns Input whatever is assigned, because the setter discards the value.
        /// </summary>
        public HitCurveType CurveType
        {
            get => HitCurveType.Input;
            set { }
        }

        public void ToggleCurveType()
        {
        }

        /// <summary>
        /// HitSettings and the legend collection must exist before UpdateCurves runs: it returns
        /// early without settings and clears the legend collection. The settings view is only
        /// created for on-screen use, not when printing.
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
                if (!printing)
                {
                    SettingsView = new PrintElementEarsideLeftRightSettingsView(this);
                }
                return true;
            }
            return false;
        }

        public IObservableCollection<IHitCurveViewModel> LiveHitCurves => m_hitCurveViewModels;

        public IObservableCollection<IHitCurveViewModel> VisibleHitCurves => m_measurementCurves;

        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateCurves();
        }

        /// <summary>
        /// Rebuilds the curves, the Y axis range and the legend from the stored sessions. Only ears
        /// that m_earside includes are read, taking slot 0 first and then slot 1.
        /// </summary>
        private void UpdateCurves()
        {
            if (Content == null || HitSettings == null)
                return;

            m_hitCurveViewModels.Clear();
            m_colorPool.Reset();
            HitPrintGraphLegendViewModels.Clear();

            for (int i = 0; i < 2; i++)
            {
                if(m_earside.Includes(i))
                {
                    var index = i;
                    var earside = EarsideExtensions.ToEarside(index);
                    var hitSession = m_hitSession[index];

                    // Only a data set with the InputOutput test id that is a
                    // HitDataSet<IHitCurveData> is used; an ear with no such set adds no curves.
                    if (hitSession?.FirstOrDefault(n => n.TestId == m_testId) is HitDataSet<IHitCurveData> hitSessionIn)
                    {
                        foreach (var hitCurveData in hitSessionIn)
                        {
                            // Each curve in an InputOutput set is expected to be
                            // InputOutputCurveData; any other type makes this cast throw.
                            var ioData = (InputOutputCurveData) hitCurveData;

                            // Falls back to quadratic interpolation when the general HIT settings,
                            // or their interpolation value, are null.
                            m_hitCurveViewModels.Add(new InputOutputCurveViewModel(ioData, earside,
                                HitSettings.GeneralHitSettings?.Interpolate ?? InterpolationMethod.Quadratic));
                            
                        }
                    }   
                }
            }

            // Set the min and max values of the graphs
            if (m_hitCurveViewModels.Count > 0)
            {
                // A curve with a null or empty Y array yields double.MaxValue here and
                // double.MinValue for the maximum, so it does not pull the range.
                var min = m_hitCurveViewModels.Min(n => (n.Y != null && n.Y.Length > 0) ? n.Y.Min() : double.MaxValue);
                var max = m_hitCurveViewModels.Max(n => (n.Y != null && n.Y.Length > 0) ? n.Y.Max() : double.MinValue);
                // Rounds to the nearest ten and adds a ten margin on each side. For example, min
                // 23 and max 87 give StartY 20 - 10 = 10 and RangeY 90 - 10 + 10 = 90, so the axis
                // runs from 10 to 100. For min 23 and max 40 the range would be 40, so it is
                // raised to the minimum of 70.
                GraphViewModel.StartY = (int)(Math.Round(min / 10.0) * 10 - 10);
                GraphViewModel.RangeY = (int)Math.Max(70,Math.Round(max / 10.0) * 10 - GraphViewModel.StartY+10);
            }
            

            foreach (var line in m_hitCurveViewModels)
            {
                HitPrintGraphLegendViewModels.Add(CreateLegendLine(line));
            }
        }

        private void UpdateGraphView()
        {
            // A new graph view model replaces the old one on each call. UpdateCurves must run
            // after this, or the StartY and RangeY it sets would land on the discarded instance.
            GraphViewModel = new InputOutputGraphViewModel(Earside.Both, this, true) { IsPrinting = true };
            Content = new PrintHitInputOutputGraphLegendView(this);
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
            // When the value is null, both slots keep their earlier sessions. A side with no HIT
            // session becomes null and then gets no curves.
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    m_hitSession[0] = Sessions.FirstOrDefault(n =>
                        n.ModuleId == ModuleId.Hit && n.Earside == Interfaces.Enums.Earside.Left);
                    m_hitSession[1] = Sessions.FirstOrDefault(n =>
                        n.ModuleId == ModuleId.Hit && n.Earside == Interfaces.Enums.Earside.Right);
                }

                UpdateCurves();
            }
        }

        public HitSettings HitSettings { get; private set; }


        [CloneIgnore]
        public InputOutputGraphViewModel GraphViewModel { get; private set; }


        public ObservableCollection<LegendItemViewModel> HitPrintGraphLegendViewModels
        {
            get => m_hitPrintGraphLegendViewModels;
            set => SetProperty(value, ref m_hitPrintGraphLegendViewModels);
        }

    }

}
