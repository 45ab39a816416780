/*
 * Runs the battery current test on top of the shared frequency test view model. Before the base
 * start preparation runs, it checks that a battery pill is available; if not, it shows a warning
 * and cancels the start. It builds a battery-current graph capped at the maximum frequency from
 * the measurement settings. HitProbeCurveData is shown as battery-current curves, and the test's
 * result data is saved as one BatteryCurrentCurveData.
 */
using Common.Data.Hit.Common;
using Common.Data.Hit.BatteryCurrent;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.Hit.Tests;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.BatteryCurrent;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class BatteryCurrentTestViewModel : FrequencyTestViewModel
    {
        #region Constructors

        public BatteryCurrentTestViewModel(HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel)
           : base(hitModuleViewModel, hitTestViewModel, TestId.BatteryCurrent)
        {
        }

        #endregion Constructors

        #region Implementation

        protected override BaseHitGraphViewModel CreateGraphViewModel(Earside? earside = null)
        {
            // A null earside falls back to this view model's Earside.
            return new BatteryCurrentGraphViewModel(earside ?? Earside, this, m_hitTestViewModel) { MaxFrequency = m_hitModuleViewModel.MeasurementSettings.MaxFrequency};
        }

        protected override IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData curveData)
        {
            var data = curveData as HitProbeCurveData;
            if (data != null)
            {
                // Smoothing follows the current general smooth index at the moment the view model
                // is created.
                return new BatteryCurrentCurveViewModel(data, earside, GeneralHitSettings.SmoothIndex);
            }

            return null;
        }

        protected override void SaveTestResult()
        {
            // If HitTest is not an IBatteryCurrentTest, nothing is saved.
            var test = HitTest as IBatteryCurrentTest;
            if (test != null)
            {
                Save(new BatteryCurrentCurveData(test.ResultData));
            }
        }

        protected override bool PrepareStart(bool autoStop)
        {
            // The pill check runs before base.PrepareStart, so with no pill connected none of the
            // base preparation happens and false is returned.
            if (!(HitTest as IBatteryCurrentTest).IsBatteryPillAvailable)
            {
                SuiteProps.WarningMessageBox(Resources.Hit_BatteryPillNotConnected);
                return false;
            }

            return base.PrepareStart(autoStop);
        }

        #endregion Implementation
    }
}
