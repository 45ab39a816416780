using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Modules.HitModule.ViewModels.Tests;
using Modules.HitModule.Views.Test;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// The standard hearing instrument tests of the test box, one entry of the module: the
    /// frequency tests (OSPL90, full-on gain, frequency response, induction coil), the reference
    /// test gain, equivalent input noise, harmonic distortion, battery current, input/output and
    /// attack/release.
    /// </summary>
    internal class HitTestWrapperViewModel : BaseHitTestWrapperViewModel
    {
        public HitTestWrapperViewModel(HitModuleViewModel hitModuleViewModel)
            : base(hitModuleViewModel)
        {
            m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.Ospl90));
            m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.FullOnGain));
            m_tests.Add(new RefGainTestViewModel(hitModuleViewModel, this));
            m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.FrequencyResponse));
            m_tests.Add(new EquivInputNoiseTestViewModel(hitModuleViewModel, this));
            m_tests.Add(new HarmonicDistortionTestViewModel(hitModuleViewModel, this));
            m_tests.Add(new BatteryCurrentTestViewModel(hitModuleViewModel, this));
            m_tests.Add(new InputOutputTestViewModel(hitModuleViewModel, this));
            m_tests.Add(new AttackReleaseTestViewModel(hitModuleViewModel, this));
            m_tests.Add(new FrequencyTestViewModel(hitModuleViewModel, this, TestId.InductionCoil));
        }

        /// <summary>
        /// True when the device grants only the API use of the test box, without the fitting tests.
        /// </summary>
        public bool ApiOnly => Hardware?.Device?.GetInterface<IFeatureControl>()?.IsAllowed(HitFeature.ApiOnly) ?? false;

        protected override FrameworkElement GenerateView() => new HitTestWrapperView(this);
    }
}
