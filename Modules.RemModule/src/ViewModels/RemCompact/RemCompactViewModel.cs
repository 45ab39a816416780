/*
 * Window view model for the compact REM screen that passes ear side and dual-plot settings through
 * to the ReXr test view model. It maps a chosen test id onto the REM view model's selected test,
 * and it offers commands to close the window and to open tube calibration.
 */
namespace Modules.RemModule.ViewModels.RemCompact {
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	using Common.Interfaces.Enums;
	using Modules.RemModule.Views.RemCompact;
	using Modules.RemModule.ViewModels.ReXr;
	using Seldavex.MvvmTools.Commands;
	using Seldavex.MvvmTools.Helpers.Implementations;
	using Seldavex.MvvmTools.Helpers.Interfaces;
	using Modules.RemModule.ViewModels.RemCommon;
	using Common.Interfaces.ModuleInterface;

	class RemCompactViewModel : PropertyChangeHelper, IWindowViewModel, IRemLegendViewModel {

		private readonly ReXrTestViewModel m_remTestViewModel;
		private readonly RemViewModel m_remViewModel;

		private FrameworkElement m_view;

		/// <summary>
		/// Starts as ReXr, and the setter ignores a value equal to this one. Assigning ReXr first
		/// therefore leaves SelectedTest unsynced.
		/// </summary>
		private TestId m_testId = TestId.ReXr;

		public RemCompactViewModel(
			ReXrTestViewModel remTestViewModel,
			RemViewModel remViewModel) {

			m_remTestViewModel = remTestViewModel;
			m_remViewModel = remViewModel;

			// Passes this view model so the dialog helper can find which window to close.
			BackCommand = new ManualCommand((() => remViewModel.ModuleController.DialogHelper.CloseWindow(this)));

			// Gets a binding to CanStart on the ReXr test view model.
			ShowTubeCalibrationCommand = new ManualCommand(ShowTubeCalibration, new Binding("CanStart") { Source = m_remTestViewModel });
		}

		public RemViewModel RemViewModel
		{
			get { return m_remViewModel; }
		}

		public BaseRemTestViewModel RemTestViewModel
		{
			get { return m_remTestViewModel; }
		}

		public Earside Earside {
			get { return m_remTestViewModel.Earside; }
			set { SetProperty(value, Earside, () => m_remTestViewModel.Earside = value); }
		}

		public bool UseDualPlot {
			get { return m_remTestViewModel.UseDualPlot; }
			set { SetProperty(value, UseDualPlot, () => m_remTestViewModel.UseDualPlot = value); }
		}
		
		public TestId TestId {
			get { return m_testId; }
			set {
				if (value == m_testId) return;
				// A value outside these five cases leaves m_testId unchanged. SelectedTest is
				// still reassigned and the change is still raised, so bound controls can re-read
				// the kept value.
				switch (value) {
					case TestId.ReXr:
					case TestId.Suprathreshold:
					case TestId.ManufacturerDefault:
					case TestId.Narrowband:
					case TestId.Custom:
						m_testId = value;
						break;
				}
				// Sets SelectedTest to null when no test in Tests has this id.
				m_remViewModel.SelectedTest = m_remViewModel.Tests.FirstOrDefault(n => n.TestId == m_testId);
				OnPropertyChanged(nameof(TestId));
			}
		}

		private void ShowTubeCalibration() {
			m_remViewModel.ShowTubeCalibration();
		}

		public ICommand BackCommand { get; }

		public ManualCommand ShowTubeCalibrationCommand { get; }

		
		public System.Type WindowsType {
			get { return typeof(RemCompactView); }
		}

		/// <summary>
		/// Builds the placeholder TextBlock on first access and then reuses it.
		/// </summary>
		public FrameworkElement View => m_view ?? (m_view = new TextBlock
		{
			Text = "Not implemented"
		});
	}


}
