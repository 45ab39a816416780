using Common.Config.TestSettings.Rem.Lsm;
using Common.Interfaces.Enums;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.LsmModule.ViewModels.LiveSpeechMap
{
    /// <summary>
    /// Base of the tests of the live speech map module: REM target tests run with the LSM settings
    /// of the module view model: targets at the live speech map's target levels, over the ear's
    /// thresholds.
    /// </summary>
    public abstract class BaseLsmTestViewModel : BaseRemTargetTestViewModel
    {
        protected readonly LsmViewModel m_lsmViewModel;
        protected readonly LsmSettings m_lsmSettings;

        protected BaseLsmTestViewModel(LsmViewModel lsmViewModel, TestId testId)
            : base(lsmViewModel, testId)
        {
            m_lsmViewModel = lsmViewModel;
            m_lsmSettings = lsmViewModel.LsmSettings;
            m_testSettings.TargetOverlaySettings = m_lsmSettings.LiveSpeechMapSettings;
            m_testSettings.ThresholdOverlaySettings = m_lsmSettings.LiveSpeechMapSettings;
        }

        public LsmSettings LsmSettings => m_lsmSettings;

        /// <summary>
        /// Starts the measurement of the REM core for the ears; the tests' own Start decides the
        /// auto stop it runs with.
        /// </summary>
        protected bool StartLsm(Earside earside, bool autoStop)
        {
            return base.Start(earside, autoStop);
        }
    }
}
