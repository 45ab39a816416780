/*
 * Setup page view models. The abstract base holds the settings objects a page edits and starts the
 * page shown. The connection page feeds its single ConnectionSettings into a
 * GenericSetupTabViewModel and casts that view model's View to a FrameworkElement.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Setup;
using Common.SettingsUi;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.VRAClient.ViewModels.Setup
{
	internal abstract class BaseSuiteSetupPageViewModel : BaseViewModel
	{
		private readonly IList<ISettings> m_settingsList;
		private bool m_isShown;

		/// <summary>
		/// Wraps the single setting in a new one-item list, so Settings always holds a list.
		/// </summary>
		protected BaseSuiteSetupPageViewModel(ISettings setting) : this(new List<ISettings> { setting })
		{
		}

		protected BaseSuiteSetupPageViewModel(IList<ISettings> settings)
		{
			m_settingsList = settings;
			IsShown = true;
		}

		public abstract string AccessLevelName { get; }

		public IList<ISettings> Settings => m_settingsList;

		public bool IsShown
		{
			get => m_isShown;
			protected set => SetProperty(value, ref m_isShown);
		}
	}

	internal class ConnectionSetupViewModel : BaseSuiteSetupPageViewModel
	{
		public ConnectionSetupViewModel(ConnectionSettings setting) : base(setting)
		{
			// Only the settings list and the final true are passed here; every other argument is
			// null.
			m_genericSetupTabViewModel = new GenericSetupTabViewModel(null, null, null, base.Settings, null, true);
			m_view = (FrameworkElement)m_genericSetupTabViewModel.View;
		}

		public override string AccessLevelName => "ConnectionSetup";

		public override string ToString() { return "Connection"; }
		private GenericSetupTabViewModel m_genericSetupTabViewModel;
	}
}
