/*
 * Runs the input/output test on a single graph. It fetches the IInputOutputTest lazily and fixes
 * the curve type to Io. During a run it feeds live InputOutputCurveData. Start applies the
 * frequency, start level and true-RMS choices from the test settings. On save, each non-empty
 * result array becomes one InputOutputCurveData keyed by the frequency of its first point. Changes
 * to the general Interpolate setting are pushed to every visible and live curve.
 */
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.InputOutput;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.HitModule.Views.Test;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class InputOutputTestViewModel : BaseHitTestViewModel, IHitDataViewModel
    {
        #region Members

        // Data
        private IInputOutputTest m_inputOutputTest;
        // ViewModels
        private readonly InputOutputGraphViewModel m_graphViewModel;

        #endregion // Members

        #region Constructors

        public InputOutputTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.InputOutput)
        {
            m_graphViewModel = new InputOutputGraphViewModel(Earside, this, false);
            // The subscription keeps curve interpolation in step with the general settings for as
            // long as this view model exists.
            GeneralHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
        }

        #endregion // Constructors

        #region Properties

        public override IHitTest HitTest => m_inputOutputTest ?? (m_inputOutputTest = HitControl.GetTest<IInputOutputTest>());

        /// <summary>
        /// The curve type is fixed; assignments are ignored and reads always return Io.
        /// </summary>
        public HitCurveType CurveType
        {
            get => HitCurveType.Io;
            set
            {
            }
        }

        /// <summary>
        /// A new single-element list is created on every read.
        /// </summary>
        public IList<HitCurveType> CurveTypes => new List<HitCurveType> { HitCurveType.Io };

        #endregion // Properties

        #region Implementation of ILiveTestWindowViewModel

        /// <summary>
        /// Live data for this test is an InputOutputCurveData, filled by OnLiveDataReady.
        /// </summary>
        protected override IHitCurveData CreateLiveCurveData()
        {
            return new InputOutputCurveData();
        }

        protected override void CreateLiveCurveViewModels(IHitCurveData liveDataCurve)
        {
            base.CreateLiveCurveViewModels(liveDataCurve);
        }

        #endregion // Implementation of ILiveTestWindowViewModel

        #region Implementation of IHitDataViewModel

        protected override IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData dataCurve)
        {
            return CreateCurveViewModel(dataCurve, CurveType, earside);

        }
        /// <summary>
        /// Earside.Undefined is replaced by this view model's Earside. Only InputOutputCurveData
        /// produces a view model; anything else returns null.
        /// </summary>
        private IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData, HitCurveType curveType = HitCurveType.Unknown, Earside earside = Earside.Undefined)
        {
            if (earside == Earside.Undefined) earside = Earside;

            var ioCurve = curveData as InputOutputCurveData;
            if (ioCurve != null)
            {
                return new InputOutputCurveViewModel(ioCurve, earside, GeneralHitSettings.Interpolate);
            }

            return null;
        }

        protected override void SetDataConditions(HitDataConditions conditions)
        {
            base.SetDataConditions(conditions);
        }

        public override IList<IHitGraphViewModel> GraphViewModels => new List<IHitGraphViewModel> { m_graphViewModel };
        #endregion // Implementation of IHitDataViewModel

        #region Control

        public override bool Start(bool autoStop)
        {
            // The base always starts with autoStop true, whatever the caller passed. If the base
            // start fails, no test parameters are set.
            if (!base.Start(true)) return false;

            m_inputOutputTest.Frequencies = this.HitTestSettings.InputOutputFrequencyToUse == FrequencyToUse.Custom ? this.HitTestSettings.InputOutputCustomFrequencies : null;

            m_inputOutputTest.LevelStart = this.HitTestSettings.InputOutputStartLevel;
            m_inputOutputTest.UseTrueRms = this.HitTestSettings.InputOutputUseTrueRMS;
          
            // Removing and then adding again leaves the live output curve in the live collection
            // once, at the end, even if it was already there.
            m_liveHitCurves.Remove(m_liveOutputCurve);
            m_liveHitCurves.Add(m_liveOutputCurve);
            // The test starts only after all parameters are set.
            m_inputOutputTest.Start();
            return true;
        }



        public override void Stop()
        {
            // Stop does nothing unless the test is running, so repeated calls never reach the test
            // or the base a second time.
            if (IsRunning == false) return;

            m_inputOutputTest.Stop();
            
            base.Stop();
        }

        protected override void SaveTestResult()
        {
            // Save data
            if (this.DataSet == null) CreateDataSet();
            // Each result holds the points for one frequency. Empty results are skipped, because
            // their frequency would come from result[0].
            foreach (var result in m_inputOutputTest.ResultData)
            {
                if (result.Length == 0) continue;
                int frequency = result[0].Frequency;

                InputOutputCurveData curveData = new InputOutputCurveData() { Frequency = frequency, Points = result};
                DataSet.Add(curveData);
            }
        }

        /// <summary>
        /// Points go to live probe data, and the live frequency is taken from the first point. Both
        /// checks run, so data matching both types gets both updates.
        /// </summary>
        protected override void OnLiveDataReady(ProbePoint[] points)
        {
            var hitProbeLive = m_liveCurveData as HitProbeCurveData;
            if (hitProbeLive != null)
            {
                hitProbeLive.Points = points;
            }

            var inputOutputLive = m_liveCurveData as InputOutputCurveData;
            if (inputOutputLive != null)
            {
                inputOutputLive.Frequency = points[0].Frequency;
            }
        }
        #endregion // Control

        #region View

        protected override FrameworkElement GenerateView()
        {
            return new InputOutputView(this);
        }

        #endregion // View

        #region Event handling

        /// <summary>
        /// Only a change to Interpolate is handled. Each visible and live curve is cast to
        /// HitCurveViewModel and given the new value.
        /// </summary>
        private void OnGeneralHitSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(GeneralHitSettings.Interpolate))
            {
                foreach (var item in m_visibleHitCurves)
                {
                    ((HitCurveViewModel)item).Interpolation = GeneralHitSettings.Interpolate;
                }

                foreach (var item in m_liveHitCurves)
                {
                    ((HitCurveViewModel)item).Interpolation = GeneralHitSettings.Interpolate;
                }
            }
        }
        #endregion // Event handling
    }
}
