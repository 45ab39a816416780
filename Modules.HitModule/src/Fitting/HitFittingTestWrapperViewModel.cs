/*
 * Wraps one fitting test view model in the shared HIT test wrapper and adds it to the inherited
 * test list. Activation and deactivation are passed to that inner test in mirrored order, and it
 * stays selected only while active. Side panels are rebuilt on the view's dispatcher thread. The
 * signal settings depend on the test id.
 */
using Common.Config.TestSettings.Hit;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Commands;
using Modules.BaseModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.Views.Fitting;
using Modules.RemModule.ViewModels.RemCommon;
using System.Linq;
using System.Windows;
using Common.SuiteTools;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.Views.Hit;
using Common.Icons;

namespace Modules.HitModule.ViewModels.Fitting
{
	class HitFittingTestWrapperViewModel : BaseHitTestWrapperViewModel, IHitTestViewModel
	{
		private readonly HitFittingTestViewModel m_fittingTestViewModel;
		private readonly HitFittingTestWrapperViewModel m_parentTestWrapper;

		public HitFittingTestWrapperViewModel(TestId testId, HitModuleViewModel hitModuleViewModel, HitFittingTestWrapperViewModel parentTestWrapper = null)
			: base(testId, hitModuleViewModel)
		{
			m_fittingTestViewModel = new HitFittingTestViewModel(testId, hitModuleViewModel, this);
			m_parentTestWrapper = parentTestWrapper;

			m_tests.Add(m_fittingTestViewModel);
		}

		public override void Activate(bool loadDefaults = true)
		{
			base.Activate(loadDefaults);
			// Base activation runs first, then the inner test is selected and activated.
			// Deactivate reverses this: the inner test goes first and the selection is cleared
			// last.
			SelectedTest = m_fittingTestViewModel;
			m_fittingTestViewModel.Activate(loadDefaults);
		}

		public override void Deactivate(bool resetTest)
		{
			m_fittingTestViewModel.Deactivate(resetTest);
			base.Deactivate(resetTest);
			SelectedTest = null;
		}

		protected override void CreateSidePanels()
		{
			// Panel changes must run on the view's UI thread, so calls from other threads re-enter
			// through the dispatcher and then return.
			if (!View.Dispatcher.CheckAccess())
			{
				View.Dispatcher.Invoke(CreateSidePanels);
				return;
			}
			var activePanel = ActiveSidePanel;

			// The controls panel is added only on the first build, so repeated calls keep one
			// instance.
			if (m_sidePanels.Count == 0) m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new FittingControlsView(this), false));

			// Removing before adding keeps a single fitting panel and moves it to the end.
			m_sidePanels.Remove(FittingSidePanelViewModel);
			m_sidePanels.Add(FittingSidePanelViewModel);

			// Keeps the current panel if it survived the rebuild; otherwise uses the first panel,
			// or null for an empty list.
			ActiveSidePanel = activePanel != null && m_sidePanels.Contains(activePanel) ? activePanel : m_sidePanels.FirstOrDefault();
		}

		public HitFittingTestViewModel FittingTestViewModel => m_fittingTestViewModel;
		public FittingSidePanelViewModel FittingSidePanelViewModel => m_fittingTestViewModel.FittingSidePanelViewModel;

		public override HitSignalsViewModel HitSignalsViewModel => base.HitSignalsViewModel;
		protected override HitSignalsViewModel CreateSignalsViewModel()
		{
			// The pre-op MPO reference uses the MPO signal settings and every other id uses the
			// regular ones. The setup command captures the same chosen object.
			HitSignalSettings signalSettings = TestId != TestId.PreOpMPORef			
				? HitSettings.HitFittingSettings.HitSignalSettings
				: HitSettings.HitFittingSettings.MpoSignalSettings;

			return new HitSignalsViewModel(TestId, signalSettings, new Command(() => m_hitModuleViewModel.ShowSetup(signalSettings)));
		}

		protected override ISetup GenerateSetup() => new HitTestSetupViewModel(m_hitModuleViewModel, m_hitSettings.HitTestSettings, TestId);

		protected override FrameworkElement GenerateView() => new HitFittingTestViewWrapper(this);
	}
}
