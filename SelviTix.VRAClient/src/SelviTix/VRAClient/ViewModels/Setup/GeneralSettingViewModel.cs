/*
 * View model for the general settings screen. On first activation it fetches suite, screen and
 * connection settings from the main view model's SettingsManager and wraps them in three setup
 * pages. Pages whose IsShown is true are exposed through a filtered collection. The Back command
 * saves all settings before navigating back.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.VRAClient.Views.Setup;

namespace SelviTix.VRAClient.ViewModels.Setup
{
	internal class GeneralSettingViewModel : BaseViewModel
	{
		readonly IObservableCollection<BaseSuiteSetupPageViewModel> m_setups;
		readonly FilteredObservableCollection<BaseSuiteSetupPageViewModel> m_shownSetups;

		IViewModel m_selectedSetup;

		MainViewModel m_mainViewModel;

		public GeneralSettingViewModel(MainViewModel mainViewModel)
		{
			m_mainViewModel = mainViewModel;

			m_setups = new ObservableCollection<BaseSuiteSetupPageViewModel>();
			// The filtered collection wraps m_setups, so pages added later appear once Update
			// re-applies the IsShown filter.
			m_shownSetups = new FilteredObservableCollection<BaseSuiteSetupPageViewModel>(m_setups, s => s.IsShown);

			BackCommand = new ManualCommand(() =>
			{
                // Saving comes before Back so edits are persisted before the screen is left.
                mainViewModel.SettingsManager.Save();
                mainViewModel.Back();
            });
		}

		public FilteredObservableCollection<BaseSuiteSetupPageViewModel> ShownSetups { get => m_shownSetups; }

		public IViewModel SelectedSetup
		{
			get => m_selectedSetup;
			set => SetProperty(value, ref m_selectedSetup);
		}

		void Populate()
		{
			// Prevents adding the pages twice. The order of the Add calls below sets the order in
			// which pages are listed.
			if (m_setups.Count > 0) return;

			var suiteSettings = m_mainViewModel.SettingsManager.GetSetting<Common.Config.Suite.SuiteSettings>();
			var screenSettings = m_mainViewModel.SettingsManager.GetSetting<ScreenSettings>();
			var connectionSettings = m_mainViewModel.SettingsManager.GetSetting<ConnectionSettings>();

			m_setups.Add(new ConnectionSetupViewModel(connectionSettings));
			m_setups.Add(new ScreenSetupViewModel(screenSettings, m_mainViewModel.Configuration));
			m_setups.Add(new LocalizationSetupViewModel(suiteSettings.LocalizationSettings, m_mainViewModel.Configuration));

			// First throws if no page passes the IsShown filter, so at least one page must be
			// shown.
			SelectedSetup = m_shownSetups.First();
			m_shownSetups.Update();
			OnPropertyChanged("ShownSetups");
		}

		public void Activate()
		{
			if (m_setups.Count == 0)
			{
				Populate();
			}
		}

		public void Deactivate()
		{
		}

		public override FrameworkElement View
		{
			get
			{
				// Built on first access and reused afterwards.
				if (m_view == null) m_view = GenerateView();
				return m_view;
			}
		}

		public ICommand BackCommand
		{
			get;
		}

		public object AvailableValueNames
		{
			get { return null; }
		}

		protected override FrameworkElement GenerateView()
		{
			return new GeneralSetupView(this);
		}
	}
}
