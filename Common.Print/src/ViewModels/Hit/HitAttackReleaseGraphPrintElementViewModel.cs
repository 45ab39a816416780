/*
 * Builds a printable Hit attack/release graph with a legend, showing curves for the left ear, the
 * right ear or both. Assigning Sessions stores the first left and right Hit sessions in a two-slot
 * array. Load fetches HitSettings and creates the graph view model and its content. Both paths
 * then call UpdateCurves, which rebuilds the curve view models, rescales the Y axis and rebuilds
 * the legend lines. UpdateCurves does nothing until both Content and HitSettings exist, so
 * sessions assigned before Load are only stored, and their curves appear once Load runs. A change
 * of ear side recreates the graph and content, then the curves.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.AttackRelease;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Print.ViewModels.Standard;
using Common.Data.Hit.AttackRelease;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Collections.Generic;
using System.Linq;
using Common.Print.Views.Standard;
using Common.Print.Views.Hit;
using Common.Config.TestSettings.Hit;
using Common.Print.Data.Enums;
using Newtonsoft.Json;
using Common.Data.Common;
using Common.Data.Hit.Common;
using System;
using System.ComponentModel;

namespace Common.Print.ViewModels.Hit
{
    /// <summary>
    /// Class for Hit AttackRelease Graph Print element view model.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class HitAttackReleaseGraphPrintElementViewModel : PrintElementEarsideViewModel, IAttackReleaseDataViewModel, INotifyPropertyChanged
    {
        public const double HitDefaultWidth = 400.0;
        public const double HitDefaultHeight = 405.0;
        /// <summary>
        /// Pool sized for two entries; it is reset at the start of every curve rebuild.
        /// </summary>
        private readonly ColorPool m_colorPool = new ColorPool(2);
        private ObservableCollection<LegendItemViewModel> m_hitPrintGraphLegendViewModels;
        /// <summary>
        /// Holds the curve view models for the included ears; it is cleared and refilled on each
        /// UpdateCurves call, so no curve survives from an earlier session or ear-side choice.
        /// </summary>
        private readonly IObservableCollection<AttackReleaseCurveViewModel> m_hitCurveViewModels = new ObservableCollection<AttackReleaseCurveViewModel>();
        
        public HitAttackReleaseGraphPrintElementViewModel()
        {
            Name = PrintModuleResources.HITAttackReleaseGraphHeader;
            GroupId = PrintElementGroupId.Hit;
            
            StatusText = Name;
        }
        
        private TestId m_testId = TestId.AttackRelease;

        /// <summary>
        /// Slot 0 holds the left-ear Hit session and slot 1 the right-ear one, as filled by the
        /// Sessions setter; either slot may be null.
        /// </summary>
        private ISession[] m_hitSession = new ISession[2];

        public override double? DefaultWidth => HitDefaultWidth;

        public override double? DefaultHeight => HitDefaultHeight;

        public override bool Load(bool printing)
        {
            // HitSettings and the legend collection must exist before UpdateCurves runs, because
            // it returns early while HitSettings is null and it clears the legend collection.
            base.Load(printing);
            HitSettings = SettingsManager.GetSetting<HitSettings>();
            HitPrintGraphLegendViewModels = new ObservableCollection<LegendItemViewModel>();
            // The graph view must come first, since it sets Content and GraphViewModel, which
            // UpdateCurves checks and rescales.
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

        public IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels => m_hitCurveViewModels;

        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateCurves();
        }

        private void UpdateGraphView()
        {
            // A new graph view model replaces the old one on every call, so its Y start and range
            // go back to their defaults until the following UpdateCurves sets them again.
            GraphViewModel = new AttackReleaseGraphViewModel(Earside.Both, this, true)
            {
                IsPrinting = true
            };

            Content = new PrintHitAttackReleaseGraphLegendView(this);
        }

        public HitSettings HitSettings { get; private set; }

        private void UpdateCurves()
        {
            if (Content == null || HitSettings == null)
            {
                return;
            }

            m_hitCurveViewModels.Clear();
            m_colorPool.Reset();
            HitPrintGraphLegendViewModels.Clear();

            for (int i = 0; i < 2; ++i)
            {
                // Skips an ear that the current ear-side selection does not cover; the loop index
                // matches the slots of m_hitSession.
                if (!m_earside.Includes(i))
                {
                    continue;
                }

                Earside earside = i.ToEarside();
                var session = m_hitSession[i];
                // Takes the first attack/release data set of that ear's session; a missing
                // session, a missing set or a set of another type gives null, and the ear is
                // skipped.
                var curveSets = session?.FirstOrDefault(n => n.TestId == m_testId) as HitDataSet<IHitCurveData>;

                if (curveSets == null)
                {
                    continue;
                }

                foreach (var curveData in curveSets)
                {
                    // Each item must be AttackReleaseCurveData, because the direct cast throws
                    // InvalidCastException otherwise.
                    var curve = (AttackReleaseCurveData)curveData;
                    var curveViewModel = new AttackReleaseCurveViewModel(curve, earside, ArCurveType.AttackRelease);
                    m_hitCurveViewModels.Add(curveViewModel);
                }
            }

            if (m_hitCurveViewModels.Count > 0)
            {
                // A curve with no attack points counts as 0 for both the maximum and the minimum,
                // which can pull the axis towards zero.
                double maxValue = m_hitCurveViewModels.Max(n => n.AttackPoints != null && n.AttackPoints.Count > 0 ? n.AttackPoints.Max(m => m.Y) : 0);
                double minValue = m_hitCurveViewModels.Min(n => n.AttackPoints != null && n.AttackPoints.Count > 0 ? n.AttackPoints.Min(m => m.Y) : 0);

                // Round the values.
                GraphViewModel.StartY = ((int)(Math.Round(minValue / 10.0) * 10.0)) - 10;
                // The start is the minimum rounded to the nearest ten, less 10, and the range
                // reaches the rounded maximum plus 10 but is never under 60; for example, min 43
                // and max 87 give StartY 40-10=30 and RangeY max(60, 90-30+10)=70, so the axis
                // spans 30 to 100. Math.Round rounds halves to even, so a value of 45 becomes 40.
                GraphViewModel.RangeY = (int)Math.Max(60, Math.Round(maxValue / 10.0) * 10.0 - (GraphViewModel.StartY) + 10);
            }

            foreach (var curveViewModel in m_hitCurveViewModels)
            {
                // Legend lines are built only after all curves exist, one per curve and in the
                // same order.
                HitPrintGraphLegendViewModels.Add(CreateLegendLine(curveViewModel));
            }
        }

        /// <summary>
        /// Copies the description, color and comment from the curve into a legend item that also
        /// keeps a reference to the curve itself.
        /// </summary>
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
            set
            {
                base.Sessions = value;

                // The slots are refreshed only for a non-null list; assigning null keeps the
                // sessions found earlier, and UpdateCurves still runs with them.
                if (Sessions != null)
                {
                    // Only the first Hit session for each ear is used; later sessions for the same
                    // ear are ignored.
                    m_hitSession[0] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Left);
                    m_hitSession[1] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Right);
                }
                UpdateCurves();
            }
        }

        public ObservableCollection<LegendItemViewModel> HitPrintGraphLegendViewModels
        {
            get => m_hitPrintGraphLegendViewModels;
            set => SetProperty(value, ref m_hitPrintGraphLegendViewModels);
        }

        [CloneIgnore]
        public AttackReleaseGraphViewModel GraphViewModel { get; private set; }
    }
}
