/*
 * Runs the harmonic distortion test on top of the shared frequency test view model, with a default
 * level of 70 and the HarmonicDistortion curve type. PresetTest extends the base preset by passing
 * the frequency choice and harmonic number from the test settings. Each result is saved as its own
 * HarmonicDistortionCurveData, tagged with its frequency and level. The view shown is the
 * frequency response view.
 */
using System.Windows;
using Common.Data.Hit.Common;
using Common.Data.Hit.HarmonicDistortion;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.FrequencyResponse;
using Common.ElvaNia.Module.ViewModels.Hit.HarmonicDistortion;
using Modules.HitModule.Views.Test;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Hit;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class HarmonicDistortionTestViewModel : FrequencyTestViewModel
    {
        #region Fields

        protected IHarmonicDistortionTest m_harmonicDistortionTest;

        #endregion Fields

        #region Constructors

        public HarmonicDistortionTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel) 
            : base(hitModuleViewModel, hitTestViewModel, TestId.HarmonicDistortion)
        {
            // These defaults replace the base class's starting level and curve type.
            m_level = 70;
            m_curveType = HitCurveType.HarmonicDistortion;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Lazily fetched and cached. m_harmonicDistortionTest is filled only through this getter.
        /// </summary>
        public override IHitTest HitTest => m_harmonicDistortionTest ?? (m_harmonicDistortionTest = HitControl.GetTest<IHarmonicDistortionTest>());

        #endregion Properties

        #region Implementation

        protected override IList<HitCurveType> CreateCurveTypes()
        {
            return new List<HitCurveType>() { HitCurveType.HarmonicDistortion };
        }

        protected override IHitCurveData CreateLiveCurveData()
        {
            return null;
        }

        /// <summary>
        /// Two data shapes are handled. Full HarmonicDistortionCurveData gets a distortion curve.
        /// Plain HitProbeCurveData is drawn as a bar-style frequency curve with linear
        /// interpolation and smoothing 0. Anything else returns null.
        /// </summary>
        protected override IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData curveData)
        {
            var thdCurveData = curveData as HarmonicDistortionCurveData;
            if (thdCurveData != null)
            {
                return new HarmonicDistortionCurveViewModel(thdCurveData, earside);
            }

            var probePointCurveData = curveData as HitProbeCurveData;
            if (probePointCurveData != null)
            {
                var frequencyCurveViewModel = new FrequencyCurveViewModel(probePointCurveData, TestId.FrequencyResponse, HitCurveType.HarmonicDistortion, earside, InterpolationMethod.Linear, 0);
                frequencyCurveViewModel.ShowBars = true;
                return frequencyCurveViewModel;
            }

            return null;
        }

        protected override void PresetTest()
        {
            // Base presets run first, then the distortion-specific parameters are set.
            base.PresetTest();

            // With FrequencyToUse.Custom the custom list is used; for any other choice null is
            // passed.
            m_harmonicDistortionTest.Frequencies = this.HitTestSettings.HarmonicDistortionFrequencyToUse == FrequencyToUse.Custom ? this.HitTestSettings.HarmonicDistortionCustomFrequencies : null;
            m_harmonicDistortionTest.HarmonicNumber = this.HitTestSettings.HarmonicDistortionNumber;
        }

        protected override void SaveTestResult()
        {
            // One curve data is saved per result, in the order the test reports them.
            foreach (var result in m_harmonicDistortionTest.ResultThd)
            {
                var curveData = new HarmonicDistortionCurveData(result.Frequency, result.Level, result.Points.ToArray(), result.Thd);

                curveData.Conditions.Frequency = result.Frequency;
                // The cast drops any fractional part of the level, so 70.6 is stored as 70.
                curveData.Conditions.Level = (int)result.Level;

                Save(curveData);
            }
        }

        #endregion Implementation

        #region View

        protected override FrameworkElement GenerateView()
        {
            // The frequency response view is reused for this test.
            return new FrequencyResponseView(this);
        }
        #endregion // View
    }
}
