/*
 * The REM module's base is reused with the live speech map and percentile tests registered on it.
 * The overrides tie the base to LSM: the signals come from the LSM signal settings, and the
 * fitting and overlay side panels work on the live speech map test. The compact window takes the
 * place of the main window: it is shown first, then the main window is hidden, and when it closes
 * its position is stored and ShowWindow is called with no view model and no position.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Modules.BaseModule;
using Modules.LsmModule.ViewModels.LiveSpeechMap;
using Modules.LsmModule.ViewModels.LsmCompact;
using Modules.LsmModule.ViewModels.Percentile;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.RemCommon;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.LsmModule.ViewModels
{
    /// <summary>
    /// Module view model of the live speech map: the REM module's base (core, hardware, targets,
    /// audiometry) with the live speech map and percentile tests, run with the LSM settings and
    /// signals.
    /// </summary>
    public class LsmViewModel : BaseRemViewModel
    {
        private LsmCompactViewModel m_lsmCompactViewModel;

        public LsmViewModel(Module module)
            : base(module)
        {
            // This must come before the tests are built, because the BaseLsmTestViewModel
            // constructor reads LsmSettings from this view model.
            LsmSettings = RemSettings.LsmSettings;
            LsmTestViewModel = new LsmTestViewModel(this);
            PercentileTestViewModel = new PercentileTestViewModel(this);

            Tests.Add(LsmTestViewModel);
            Tests.Add(PercentileTestViewModel);
            ShownTestSettings = LsmSettings.ShownTestSettings;
        }

        public LsmSettings LsmSettings { get; }

        public LsmTestViewModel LsmTestViewModel { get; }

        internal PercentileTestViewModel PercentileTestViewModel { get; }

        /// <summary>
        /// Both the signals view model and its setup command use these LSM signal settings.
        /// </summary>
        public override ISignalSettings SignalSettings => LsmSettings.SignalLsmSettings;

        protected override RemSignalsViewModel CreateSignalsViewModel()
        {
            // The command opens the setup at the LSM signal settings.
            return new RemSignalsViewModel(m_moduleController, SignalSettings, PlaylistManager,
                new ManualCommand(() => { ShowSetup(SignalSettings); }));
        }

        /// <summary>
        /// The compact window is made once and shown in place of the main window, at the place it
        /// was left.
        /// </summary>
        protected override void OpenOnTopWindow()
        {
            // Made once and reused, so the compact view model keeps its state between openings.
            if (m_lsmCompactViewModel == null)
                m_lsmCompactViewModel = new LsmCompactViewModel(LsmTestViewModel, this);

            ModuleController.DialogHelper.ShowWindow(m_lsmCompactViewModel, (w, opened) =>
            {
                if (opened)
                {
                    // The position stored at the last close is restored when the window opens.
                    WindowsPositionHelper.RecallPosition(GeneralRemSettings.CompactWindowPosition, w);
                }
                else
                {
                    GeneralRemSettings.CompactWindowPosition = WindowsPositionHelper.StorePosition(w);
                    m_moduleController.DialogHelper.ShowWindow(null, (Rect?)null);
                }
            });

            // The main window is hidden only after the compact window has been shown.
            ModuleController.DialogHelper.HideWindow(null);
        }

        protected override FittingSidePanelViewModel CreateFittingSidePanelViewModel()
        {
            return new FittingSidePanelViewModel(this, TargetCalculatorManager, LsmTestViewModel, TestId.LiveSpeechMap);
        }

        protected override OverlaySidePanelViewModel CreateOverlaySidePanelViewModel()
        {
            // The overlay panel takes the fitting side panel, so that panel must be available when
            // this is built.
            return new OverlaySidePanelViewModel(LsmTestViewModel, FittingSidePanelViewModel);
        }

        protected override ISetup GenerateGeneralSetup()
        {
            // The signals tab lists the LSM signals only.
            return new RemGeneralSetupViewModel(ShownTestSettings, this, null, new List<ISettings> { LsmSettings.SignalLsmSettings }, "Lsm");
        }
    }
}
