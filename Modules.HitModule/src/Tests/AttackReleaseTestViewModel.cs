/*
 * Drives the attack/release hearing-instrument test from the UI. The HitTest getter fetches the
 * IAttackReleaseTest from HitControl once and caches it. Start, Stop and SaveTestResult then work
 * on that cached field. On start the frequency choice from the test settings is passed to the
 * test. When results are saved, each attack/release result becomes an AttackReleaseCurveData in
 * DataSet, and CreateCurveViewModel turns such data into curve view models. This test has no live
 * curves: both CreateLiveCurveData and LiveHitCurves yield null.
 */
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.AttackRelease;
using Common.Interfaces.Enums;
using Modules.HitModule.Views.Test;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Hit;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using System.Collections.Generic;
using System.Windows;
using Common.Data.Hit.AttackRelease;
using Common.Interfaces.Core.Hit.Tests;
using Common.Config.TestSettings.Hit;

namespace Modules.HitModule.ViewModels.Tests
{
    class AttackReleaseTestViewModel : BaseHitTestViewModel, IAttackReleaseDataViewModel
    {
        #region Members

        // Data
        private IAttackReleaseTest m_attackReleaseTest;
        // Live curves view models
        private readonly IObservableCollection<AttackReleaseCurveViewModel> m_arCurveViewModels;
        // ViewModels
        private readonly AttackReleaseGraphViewModel m_graphViewModel;

        #endregion // Members

        #region Constructors

        public AttackReleaseTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.AttackRelease)
        {
            // Built over the base class's VisibleHitCurves, so AttackReleaseCurveViewModels shows
            // the same curves the base manages, typed as AttackReleaseCurveViewModel.
            m_arCurveViewModels = new CastObservableCollection<IHitCurveViewModel, AttackReleaseCurveViewModel>(VisibleHitCurves);
            // The graph takes its ear side from the wrapper view model passed in, not from this
            // view model's Earside.
            m_graphViewModel = new AttackReleaseGraphViewModel(hitTestViewModel.Earside, this, false);
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Lazy initialisation: the first read asks HitControl for the test, and later reads return
        /// the cached instance. m_attackReleaseTest is assigned only here, so code using the field
        /// relies on this getter having been read first.
        /// </summary>
        public override IHitTest HitTest => m_attackReleaseTest ?? (m_attackReleaseTest = HitControl.GetTest<IAttackReleaseTest>());
        #endregion // Properties

        #region Implementation of ILiveTestWindowViewModel

        protected override IHitCurveData CreateLiveCurveData()
        {
            // No live curve data is produced for this test.
            return null;
        }

        #endregion // Implementation of ILiveTestWindowViewModel

        #region Implementation of IHitDataViewModel

        public override IObservableCollection<IHitCurveViewModel> LiveHitCurves => null;

        /// <summary>
        /// Only AttackReleaseCurveData gets a view model, always with curve type AttackRelease. Any
        /// other data type, or null, returns null.
        /// </summary>
        protected override IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData curveData)
        {
            var arCurve = curveData as AttackReleaseCurveData;
            if (arCurve != null)
            {
                return new AttackReleaseCurveViewModel(arCurve, earside, ArCurveType.AttackRelease);
            }

            return null;
        }

        public IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels => m_arCurveViewModels;

        /// <summary>
        /// A new list is built on each read, but it always holds the one graph view model created
        /// in the constructor.
        /// </summary>
        public override IList<IHitGraphViewModel> GraphViewModels => new List<IHitGraphViewModel>() { m_graphViewModel };
        #endregion // Implementation of IHitDataViewModel

        #region Control

        public override bool Start(bool autoStop)
        {
            // The caller's autoStop value is not passed on; the base start always receives false.
            // Test parameters are set only after the base start succeeds.
            if (base.Start(false))
            {
                // With FrequencyToUse.Custom the custom frequency list from the settings is used;
                // for any other choice the test gets null.
                m_attackReleaseTest.Frequencies = this.HitTestSettings.AttackReleaseFrequencyToUse == FrequencyToUse.Custom ? this.HitTestSettings.AttackReleaseCustomFrequencies : null;
                m_attackReleaseTest.Start();
                return true;
            }

            return false;
        }

        public override void Stop()
        {
            // The test itself is stopped before the base view model runs its own stop handling.
            m_attackReleaseTest.Stop();
            base.Stop();
        }

        protected override void SaveTestResult()
        {
            // Save data
            foreach (var result in m_attackReleaseTest.ResultAttackRelease)
            {
                // Missing start times or durations become 0 through GetValueOrDefault.
                AttackReleaseCurveData curveData = new AttackReleaseCurveData()
                {
                    AttackPoints = result.Attack.Points,
                    AttackStartTime = result.Attack.StartTime.GetValueOrDefault(),
                    AttackTime = result.Attack.Time.GetValueOrDefault(),
                    ReleasePoints = result.Release.Points,
                    ReleaseStartTime = result.Release.StartTime.GetValueOrDefault(),
                    ReleaseTime = result.Release.Time.GetValueOrDefault()
                };

                // The base conditions are applied first, and then Frequency is overwritten with
                // this result's own frequency. Reversing the order would let the base value win.
                SetDataConditions(curveData.Conditions);
                curveData.Conditions.Frequency = result.Frequency;

                // DataSet is created lazily when the first result is saved, so a run with no
                // results creates none.
                if (this.DataSet == null) CreateDataSet();
                this.DataSet.Add(curveData);
            }
        }

        #endregion // Control

        #region View

        protected override FrameworkElement GenerateView()
        {
            return new AttackReleaseView(this);
        }

        #endregion // View
    }
}
