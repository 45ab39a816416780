/*
 * Runs a percentile measurement on live speech peaks and keeps the results as per-ear curve data
 * in the session. Activate creates a PercentileProcessor and subscribes to RemCore peak data and
 * to settings changes. When a run starts, OnCreateCurveData opens a fresh curve for each started
 * ear. OnPeakDataAvailable then feeds every peak batch into the processor and copies the computed
 * percentiles into that ear's open curve. OnStopped stamps and releases the open curves, and
 * Deactivate undoes the subscriptions and disposes the processor. Visible curves, legends and
 * graphs are wrapped per ear, and only one curve per ear is shown at a time.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cores.Core.Rem;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Data.Rem.Common;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization;
using Common.Localization.Properties;
using Common.SettingsUi;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Icons;
using Modules.BaseModule.ViewModels.Common;
using Common.TargetCalculator;
using Common.ElvaNia.Module.ViewModels.Percentile;
using Modules.LsmModule.Views.Percentile;
using Modules.LsmModule.Views.Percentile.Sidepanels;
using Modules.LsmModule.ViewModels.LiveSpeechMap;
using Modules.RemModule.ViewModels.RemCommon;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Data.Common;

namespace Modules.LsmModule.ViewModels.Percentile
{
    internal class PercentileTestViewModel : BaseLsmTestViewModel, IPercentileDataViewModel
    {
        private CastObservableCollection<IRemCurveViewModel, PercentileCurveViewModel> m_castedVisibleCurves;
        private PercentileProcessor m_percentileProcessor;
        private readonly PercentileSettings m_percentileSettings;
        private CollectionElementPropertyObserver<IRemCurveViewModel> m_curveObserver;

        /// <summary>
        /// Holds the curves being filled during a run, one slot per ear from earside.Index(); a
        /// null slot means peaks are still processed but written nowhere.
        /// </summary>
        private readonly PercentileCurveData[] m_dataCurve = new PercentileCurveData[2];
        /// <summary>
        /// Slot 0 backs the left legend property and slot 1 the right, both filled by
        /// CreateLegendViewModels.
        /// </summary>
        private readonly IObservableCollection<RemLegendViewModel>[] m_legendViewModels = new IObservableCollection<RemLegendViewModel>[2];
        private PercentileCurveType m_pctCurveType = PercentileCurveType.Pts;

        public PercentileTestViewModel(LsmViewModel lsmViewModel)
            : base(lsmViewModel, TestId.Percentiles)
        {
            m_percentileSettings = m_lsmSettings.PercentileSettings;

            // The defaults are written into the settings object itself, so later reads of
            // Percentiles and the processor both see these four values.
            if (m_percentileSettings.Percentiles.Count == 0)
            {
                m_percentileSettings.Percentiles.Add(30);
                m_percentileSettings.Percentiles.Add(65);
                m_percentileSettings.Percentiles.Add(80);
                m_percentileSettings.Percentiles.Add(90);
            }
        }

        public override RemCurveType CurveType { get { return RemCurveType.Peaks; } }

        protected override FittingCurveType FittingCurveType
        {
            // The Peaks curve type is converted using TestId.Rem, not this test's own id.
            get { return CurveType.ToFittingCurveType(TestId.Rem); }
        }

        protected override void CreateLegendViewModels()
        {
            // Each ear gets a chain: filter the visible curves to that ear, wrap each as a
            // PercentileLegendViewModel, then expose the result as RemLegendViewModel. The cast
            // inside the converter requires every visible curve to be a PercentileCurveViewModel.
            for (var i = 0; i < 2; i++)
            {
                var earside = i.ToEarside();
                m_legendViewModels[i] = new CastObservableCollection<PercentileLegendViewModel, RemLegendViewModel>(
                    new ConverterObservableCollection<IRemCurveViewModel, PercentileLegendViewModel>(
                    new FilteredObservableCollection<IRemCurveViewModel>(VisibleRemCurves,
                                                                         n => n.Earside == earside),
                                                                         model => new PercentileLegendViewModel(
                                                                                  (PercentileCurveViewModel) model,
                                                                                  DeleteCurveCommand)));
            }
        }

        protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            // Built on the first call only, so both ears' graphs share one cast view over the same
            // visible curves.
            if (m_castedVisibleCurves == null)
                m_castedVisibleCurves = new CastObservableCollection<IRemCurveViewModel, PercentileCurveViewModel>(m_visibleRemCurves);
            var percentileGraphViewModel = new PercentileGraphViewModel(earside, this, m_remViewModel.RemSettings,
                                                                         LsmSettings, m_remViewModel.AudSettings,
                                                                         EarsideController)
                                            {
                                                CurveTypeUnits = RemCurveType.Peaks,
                                                MaxFrequency = m_remViewModel.RemSettings.MeasurementSettings.MaxFrequency,
                                                StartY = 20, RangeY = 120
                                            };

            return percentileGraphViewModel;
        }

        private void OnPercentileSettingsPropertyChanged(
            // ReSharper disable once UnusedParameter.Local
            object sender, PropertyChangedEventArgs args)
        {
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (args.PropertyName)
            {
                // The processor takes the new list, Reset clears its accumulated data, and both
                // open curves are dropped. Those curves were created with a copy of the old list,
                // so later peaks are no longer written into them until a new curve is created.
                case "Percentiles":
                    if (m_percentileProcessor != null)
                    {
                        m_percentileProcessor.Percentages = m_percentileSettings.Percentiles;
                    }
                    Reset();
                    m_dataCurve[0] = m_dataCurve[1] = null;
                    break;

                case "ShowLowestLevel":
                    // The cast assumes every visible curve is a percentile curve view model.
                    foreach (var curve in VisibleRemCurves.Cast<PercentileCurveViewModel>())
                    {
                        curve.ShowLowestPart = m_percentileSettings.ShowLowestLevel;
                    }
                    break;

                case "TestTime":
                    // Keeps the core's measurement time in step with the setting while the test is
                    // active.
                    RemCore.MeasurementTime = m_percentileSettings.TestTime;
                    break;
            }
        }

        private void OnPercentileCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsShown")
            {
                var pctViewModel = (PercentileCurveViewModel)sender;
                // When a curve becomes shown, every other visible curve on the same ear is hidden.
                // Hiding one raises IsShown again, but it arrives here with IsShown false and does
                // nothing, so no cascade follows.
                if (pctViewModel.IsShown)
                {
                    foreach (var viewModel in VisibleRemCurves)
                    {
                        if (viewModel != pctViewModel && pctViewModel.Earside == viewModel.Earside)
                        {
                            viewModel.IsShown = false;
                        }
                    }
                }
            }
        }

        public override void Reset(bool softReset = false)
        {
            // A soft reset leaves the processor's accumulated data untouched; the null check
            // covers calls before Activate or after Deactivate.
            if (!softReset)
            {
                m_percentileProcessor?.Reset(Earside.Both);
            }
        }

        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (args.PropertyName)
            {
                case "ProcessState":
                    foreach (var viewModel in VisibleRemCurves.Cast<PercentileCurveViewModel>())
                    {
                        viewModel.IsStabilizing = LevelRegulator.ProcessState.IsStabilizing();
                    }
                    break;
            }
        }

        private void OnPeakDataAvailable(Earside earside, ProbePoint[] points)
        {
            // Peak events that arrive while no run is active are dropped entirely, including from
            // the processor.
            if (!IsRunning)
                return;

            var index = earside.Index();
            // Data is accumulated even when this ear has no open curve, for example after a
            // percentile change has cleared the slot.
            m_percentileProcessor.Process(earside, points);
            if (m_dataCurve[index] == null)
                return;
            var pctPoints = m_dataCurve[index].Points;

            // The curve's points are passed by ref, so GetPercentiles may replace the array. The
            // curve is updated and notified only when it reports true.
            if(m_percentileProcessor.GetPercentiles(earside, ref pctPoints))
            {
                m_dataCurve[index].Points = pctPoints;
                m_dataCurve[index].NotifyPointsUpdated();
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive) return;
            // A new processor is built on each activation, from the current percentile list, for
            // both ears.
            m_percentileProcessor = new PercentileProcessor(m_percentileSettings.Percentiles, Earside.Both, true);

            RemCore.OnPeakData += OnPeakDataAvailable;
            RemCore.TestSignal.SignalType = SignalType;
            RemCore.ProcessStableData = true;
            RemCore.MeasurementTime = m_percentileSettings.TestTime;
            UpdateTargets();

            // Removing before adding keeps the handler from being attached twice if the settings
            // object still holds it.
            m_percentileSettings.PropertyChanged -= OnPercentileSettingsPropertyChanged;
            m_percentileSettings.PropertyChanged += OnPercentileSettingsPropertyChanged;

            m_curveObserver = new CollectionElementPropertyObserver<IRemCurveViewModel>(VisibleRemCurves, OnPercentileCurveViewModelPropertyChanged);

            // The base activation runs last, after the processor, core settings and subscriptions
            // are in place.
            base.Activate(loadDefaults);
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive) return;

            // The run is stopped before the peak handler is detached and the processor disposed.
            Stop();

            RemCore.OnPeakData -= OnPeakDataAvailable;
            // Clearing these core values to null, rather than to a setting, applies only while
            // this test is not active.
            RemCore.ProcessStableData = null;
            RemCore.MeasurementTime = null;

            m_percentileSettings.PropertyChanged -= OnPercentileSettingsPropertyChanged;

            m_curveObserver?.Dispose();
            m_curveObserver = null;

            // Nulling the processor makes Reset and the Percentiles handler skip it through their
            // null checks.
            m_percentileProcessor?.Dispose();
            m_percentileProcessor = null;

            base.Deactivate(resetTest);
        }

        protected override bool CanShowMSSTarget { get { return true; } }

        protected override void CreateSidePanels()
        {
            // The control panel is added once, but the first panel is made active on every call.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(
                    new BaseSidePanel(new ControlsIcon(),
                                      new PercentileControls(this)));
            }

            ActiveSidePanel = SidePanels.FirstOrDefault();
        }

        protected override IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside)
        {
            // Each PercentileCurveData in the ear's data set becomes a view model carrying the
            // current curve type and the ShowLowestLevel setting at creation time.
            return new ConverterObservableCollection<PercentileCurveData, IRemCurveViewModel>(
                            GetDataSet(earside),
                            n => new PercentileCurveViewModel(n, earside,
                                                              InterpolationMethod, base.GeneralRemSettings.SmoothIndex,
                                                              m_pctCurveType)
                                 {
                                     ShowLowestPart = m_percentileSettings.ShowLowestLevel
                                 });
        }

        private PercentileDataSet GetDataSet(Earside earside)
        {
            var session = GetSession(earside);
            if (session == null)
                return null;
            // Looking the set up has a side effect: when the session holds no PercentileDataSet
            // for this test, an empty one is created and added. An entry with this TestId but
            // another type is not matched, so a new set is added beside it.
            var dataSet = session.FirstOrDefault(n => n.TestId == TestId) as PercentileDataSet;

            if (dataSet == null)
            {
                dataSet = new PercentileDataSet();
                session.Add(dataSet);
            }

            return dataSet;
        }

        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            if (remCurveViewModel != null && CanDeleteCurve(remCurveViewModel))
            {
                DeleteCurve<PercentileDataSet, PercentileCurveData>(remCurveViewModel, true);
            }
        }

        public IObservableCollection<PercentileCurveViewModel> PercentileCurves { get { return m_castedVisibleCurves;} }

        public PercentileGraphViewModel PercentileGraphViewModelLeft
        {
            get { return (PercentileGraphViewModel)m_remGraphViewModel[0]; }
        }

        public PercentileGraphViewModel PercentileGraphViewModelRight
        {
            get { return (PercentileGraphViewModel)m_remGraphViewModel[1]; }
        }

        protected override void OnCreateCurveData()
        {
            var start = RemCore.ActiveRunningEarside;
            for (var i = 0; i < 2; i++)
            {
                var earside = i.ToEarside();
                // Only ears that are part of the running side and enabled get a curve. For
                // example, if the run is on the left ear alone, only slot 0 is filled and slot 1
                // keeps its previous value.
                if (start.Includes(earside) &&
                    IsEarsideEnabled(earside))
                {
                    m_dataCurve[i] = new PercentileCurveData
                    {
                        Percentiles =
                            m_percentileSettings.Percentiles.ToArray()
                    };

                    SetCurveDataConditions(m_dataCurve[i], earside);
                    // The curve is stored in the slot even when no session exists, so peaks still
                    // update it without it being added to a data set.
                    GetDataSet(earside)?.Add(m_dataCurve[i]);
                }
            }
        }

        public override bool Start(Earside earside, bool autoStop)
        {
            // Auto-stop is turned off for microphone signals: Start(earside, true) with a
            // microphone signal passes false.
            return StartLsm(earside, autoStop && !SignalType.IsMicrophone());
        }

        protected override void OnStarted(bool autoStop)
        {
            foreach (var viewModel in VisibleRemCurves.Cast<PercentileCurveViewModel>())
            {
                // Hides every curve other than the two being filled, keeping the one-shown-per-ear
                // rule in favour of the new run.
                if ((viewModel.CurveData != m_dataCurve[0]) && (viewModel.CurveData != m_dataCurve[1]))
                {
                    viewModel.IsShown = false;
                }
            }

            // Clears the processor so the percentiles reflect only this run's peaks.
            Reset();
            base.OnStarted(autoStop);
        }

        protected override bool CanSave(Earside earside)
        {
            return false;
        }

        protected override void OnStopped(bool saveData)
        {
            if (saveData)
            {
                for (var i = 0; i < 2; ++i)
                {
                    // For microphone signals the reference level is stored in the open curve's
                    // conditions.
                    if (m_dataCurve[i]?.Conditions != null && SignalType.IsMicrophone())
                    {
                        m_dataCurve[i].Conditions.SignalLevel = GetRefLevel(i.ToEarside());
                    }
                    if (GetSession(i.ToEarside()) is ISessionData)
                    {
                        // The session's Group is set to the core's last stop time only when the
                        // session is ISessionData.
                        GetSession(i.ToEarside()).Group = RemCore.LastStopTime;
                    }
                }
            }
            base.OnStopped(saveData);
            // Releasing the slots after the base handling stops later peaks from changing curves
            // that have just been stopped.
            m_dataCurve[0] = m_dataCurve[1] = null;
        }

        public override IObservableCollection<RemLegendViewModel> RemLeftGraphLegendViewModels { get { return m_legendViewModels[0]; } }

        public override IObservableCollection<RemLegendViewModel> RemRightGraphLegendViewModels { get { return m_legendViewModels[1]; } }

        public PercentileCurveType PercentileCurveType
        {
            get { return m_pctCurveType; }
            set
            {
                // Existing curves are updated only when SetProperty reports that the value
                // changed.
                if (SetProperty(value, ref m_pctCurveType))
                {
                    foreach (var viewModel in VisibleRemCurves.Cast<PercentileCurveViewModel>())
                    {
                        viewModel.PercentileCurveType = m_pctCurveType;
                    }
                }
            }
        }

        public override void ClearData()
        {
            ((m_remViewModel.LeftSession.FirstOrDefault(n => n.TestId == TestId))as PercentileDataSet)?.Clear();
            ((m_remViewModel.RightSession.FirstOrDefault(n => n.TestId == TestId)) as PercentileDataSet)?.Clear();
            m_colorPool.Reset();
        }

        protected override FrameworkElement GenerateView()
        {
            return new PercentileView(this);
        }

        protected override ISetup GenerateSetup()
        {
            // The setup page edits the percentile settings under the general group for this test.
            return new BaseSetupViewModel(SettingsResources.General_Group, m_percentileSettings, TestId.Percentiles);
        }
    }
}
