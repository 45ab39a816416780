/*
 * Runs the equivalent input noise test on top of the shared frequency test view model. It fetches
 * the IEquivalentInputNoiseTest lazily and offers two curve types. It produces no live data. Each
 * saved result is labelled as stationary noise with no frequency or level. A result is saved only
 * when the test reports an EIN value, and it is stored together with the result data and the HFA50
 * value.
 */
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Hit;
using System.Collections.Generic;
using Common.ElvaNia.Module.ViewModels.Hit.EquivalentInputNoise;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class EquivInputNoiseTestViewModel : FrequencyTestViewModel, IHitDataViewModel
    {
        #region Fields

        private IEquivalentInputNoiseTest m_equInputNoiseTest;

        #endregion Fields

        #region Constructors

        public EquivInputNoiseTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.EquivalentInputNoise)
        {
            // The starting level is set before UpdateDataSet runs in the constructor.
            m_level = 50;
            UpdateDataSet();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Cached after the first read, in the same way as the other test view models.
        /// </summary>
        public override IHitTest HitTest => m_equInputNoiseTest ?? (m_equInputNoiseTest = HitControl.GetTest<IEquivalentInputNoiseTest>());

        #endregion Properties

        #region Implementation

        /// <summary>
        /// The same data can be shown as either of these curve types; CreateCurveViewModel uses
        /// whichever CurveType is currently selected.
        /// </summary>
        protected override IList<HitCurveType> CreateCurveTypes()
        {
            return new List<HitCurveType>
            {
                HitCurveType.HarmonicDistortion,
                HitCurveType.FrequencyResponseEinInterpolated
            };
        }

        protected override IHitCurveData CreateLiveCurveData()
        {
            return null;
        }

        /// <summary>
        /// Left empty so that no live curve view models are made from the null live data.
        /// </summary>
        protected override void CreateLiveCurveViewModels(IHitCurveData liveDataCurve)
        {
            // Not creating live view models
        }

        protected override BaseHitGraphViewModel CreateGraphViewModel(Earside? earside = null)
        {
            var graphViewModel = base.CreateGraphViewModel(earside);
            graphViewModel.OverrideStartY = 0;
            return graphViewModel; // Since it has no X-Axis, it needs y == 0 as a "base line"
        }

        protected override IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData curveData)
        {
            var equInputNoiseCurve = curveData as EquivInputNoiseCurveData;
            if (equInputNoiseCurve != null)
            {
                // Interpolation and smoothing are read from the general settings when the view
                // model is created.
                return new EquivInputNoiseCurveViewModel(equInputNoiseCurve, CurveType, earside, GeneralHitSettings.Interpolate, GeneralHitSettings.SmoothIndex);
            }

            return null;
        }

        /// <summary>
        /// Base conditions are applied first and then overridden. The noise signal has no single
        /// frequency or level, so both are cleared to null.
        /// </summary>
        protected override void SetDataConditions(HitDataConditions conditions)
        {
            base.SetDataConditions(conditions);
            conditions.SignalType = HitSignalType.StationaryNoise;
            conditions.Frequency = null;

            conditions.Level = null;
        }

        protected override void SaveTestResult()
        {
            var test = this.HitTest as IEquivalentInputNoiseTest;
            if (test != null)
            {
                // Without an EIN value no data is saved. A missing HFA50 is stored as 0.
                if (test.ResultEin.HasValue)
                {
                    Save(new EquivInputNoiseCurveData(test.ResultData, test.ResultEin.Value, test.ResultHfa50.GetValueOrDefault()));
                }
            }
        }

        #endregion Implementation
    }
}
