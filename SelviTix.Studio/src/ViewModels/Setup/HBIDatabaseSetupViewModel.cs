/*
 * Setup view model for the HearingBI connection: it exposes the database's HearingBI settings, the
 * resolved control and commands to log in, register the selected entity and sync offline data. The
 * settings panel is shown only at Administrator level or above. If the control is missing, logging
 * in first activates HearingBI and resolves the control again.
 */
using System.Threading.Tasks;
using System.Windows;
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using HearingBI;
using SelviTix.Studio.Services;

namespace SelviTix.Studio.ViewModels.Setup
{
	internal class HBIDatabaseSetupViewModel : PropertyChangeHelper
	{

		#region Private Fields

		private readonly MainViewModel m_mainViewModel;
		private readonly IConfiguration m_configuration;
		private readonly DatabaseSettings m_databaseSettings;

		#endregion Private Fields

		#region Constructor

		public HBIDatabaseSetupViewModel(DatabaseSettings databaseSettings, MainViewModel mainViewModel)
		{
			m_mainViewModel = mainViewModel;
			m_configuration = mainViewModel.Configuration;
			m_databaseSettings = databaseSettings;
			

			HBISettings = databaseSettings.HearingBISettings;
			HBIControl = SuiteProps.Resolve<HBIControl>() as StudioHBIControl;

			AccessManager = SuiteProps.Resolve<IAccessManager>();
			AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;

			// Enabled only when both the server path and the API key are non-empty.
			UpdateRegistrationCommand = new Command(UpdateRegistration, 
				() => !string.IsNullOrEmpty(HBISettings?.ServerPath) && !string.IsNullOrEmpty(HBISettings?.APIKey));
			// Enabled once an entity is chosen and the control is not yet registered.
			RegistrationCommand = new Command(Register, () => HBIControl?.SelectedEntity != null && !HBIControl.IsRegistered);
			SyncDataCommand = new Command(SyncOfflineData);
		}

		#endregion Constructor

		public HBIControl HBIControl { get; private set; }
		public IHBISettings HBISettings { get; }
		public IAccessManager AccessManager { get; }
		public bool IsHBISettingsShown => AccessManager.CurrentAccessLevel >= AccessLevel.Administrator;

		private async void UpdateRegistration()
		{
			if (HBIControl == null)
			{
				m_mainViewModel.ActivateHearingBI(false);
				HBIControl = SuiteProps.Resolve<HBIControl>() as StudioHBIControl;
				// Raised so bindings switch to the newly resolved control.
				OnPropertyChanged(nameof(HBIControl));
			}

			if (HBIControl != null)
			{
				// The wait cursor is started only when running on the UI thread.
				if (Application.Current.Dispatcher.CheckAccess())
				{
					SuiteProps.StartWaitCursor();
				}

				await HBIControl.Login();
			}
		}

		private async void Register()
		{
			await HBIControl?.RegisterNewEntity(HBIControl.SelectedEntity.Id);

			// The database settings are saved only after a successful registration.
			if (HBIControl.IsRegistered)
			{
				SuiteProps.SettingsManager.SaveSetting(m_databaseSettings);
			}
		}

		private void SyncOfflineData()
		{
			// Runs on the thread pool, so the command returns before the sync finishes.
			Task.Run(async () => { await HBIControl?.SyncOfflineData(); });
		}

		/// <summary>
		/// Re-raises IsHBISettingsShown so the panel follows the user's access level.
		/// </summary>
		private void OnAccessManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "CurrentAccessLevel")
			{
				OnPropertyChanged(nameof(IsHBISettingsShown));
			}
		}

		public Command UpdateRegistrationCommand { get; }
		public Command RegistrationCommand { get; }
		public Command SyncDataCommand { get; }
	}
}
