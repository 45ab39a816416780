/*
 * Base for setup pages: it derives a page's access level from its settings, shows the page only
 * when the current access level is at least that level, and shows the access-level editor only
 * when editing is allowed and the level is not forced. The parameterless and single-setting
 * constructors chain into the list constructor. Changes reported by the access manager recompute
 * visibility afterwards.
 */
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SelviTix.Studio.ViewModels.Setup
{
	internal abstract class BaseSuiteSetupPageViewModel : BaseViewModel
	{
		#region Private Fields

		private readonly IList<ISettings> m_settingsList;
		protected AccessLevel m_accessLevel;
		private bool m_showAccessLevel;
		private bool m_isShown;
		private bool m_forceAccessLevel;

		#endregion Private Fields

		protected BaseSuiteSetupPageViewModel()
			: this(null as IList<ISettings>)
		{
		}

		protected BaseSuiteSetupPageViewModel(ISettings setting)
			: this(new List<ISettings> { setting })
		{
		}

		protected BaseSuiteSetupPageViewModel(IList<ISettings> settings)
		{
			AccessManager = SuiteProps.Resolve<IAccessManager>();
			AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;

			m_settingsList = settings;
			m_accessLevel = AccessLevel.Lowest;
			ShowAccessLevel = AccessManager.CanEditAccessLevels;

			if (m_settingsList != null)
			{
				AdjustAccessLevel(m_settingsList);
			}

			// Computed after AdjustAccessLevel so the derived page level is used.
			IsShown = AccessManager.CurrentAccessLevel >= AccessLevel;
		}

		/// <summary>
		/// The page level is the Min of the settings' levels. Forcing holds only when every
		/// setting's type carries an AccessLevelAttribute with Forced set; one setting without it
		/// turns forcing off. An empty list keeps forceAccessLevel true, so the editor is hidden.
		/// Once set, m_forceAccessLevel is never cleared.
		/// </summary>
		protected void AdjustAccessLevel(IList<ISettings> settings)
		{
			// int.MaxValue acts as a marker for "no setting seen". If the list is empty the level
			// stays Lowest.
			var accessLevel = (AccessLevel)int.MaxValue;
			bool forceAccessLevel = true;
			foreach (var setting in settings)
			{
				accessLevel = accessLevel.Min(setting.GetAccessLevel());
				if (!(setting.GetType().GetCustomAttributes(typeof(Common.Config.Attributes.AccessLevelAttribute), true).FirstOrDefault() is Common.Config.Attributes.AccessLevelAttribute attribute) || !attribute.Forced)
				{
					forceAccessLevel = false;
				}
			}

			if ((int)accessLevel != int.MaxValue)
			{
				m_accessLevel = accessLevel;
			}

			if (forceAccessLevel)
			{
				m_forceAccessLevel = true;
				ShowAccessLevel = false;
			}
		}

		public IList<ISettings> Settings => m_settingsList;
		public IAccessManager AccessManager { get; }

		public bool IsShown
		{
			get => m_isShown;
			protected set => SetProperty(value, ref m_isShown);
		}

		public virtual AccessLevel AccessLevel
		{
			get => m_accessLevel;
			set => SetProperty(value, ref m_accessLevel);
		}

		public abstract string AccessLevelName { get; }

		public virtual bool ShowAccessLevel
		{
			get => m_showAccessLevel;
			protected set => SetProperty(value, ref m_showAccessLevel);
		}

		public List<AccessLevel> AccessLevels => AccessManager.AvailableAccessLevels;

		private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "CurrentAccessLevel":
				{
					IsShown = AccessManager.CurrentAccessLevel >= AccessLevel;
					// The editor stays hidden on a page whose level is forced.
					ShowAccessLevel = AccessManager.CanEditAccessLevels && !m_forceAccessLevel;
					break;
				}
				// Re-raised so the bound selector re-reads the level against the new list.
				case "AvailableAccessLevels":
				{
					OnPropertyChanged(nameof(AccessLevel));
					break;
				}
				case "CanEditAccessLevels":
				{
					ShowAccessLevel = AccessManager.CanEditAccessLevels && !m_forceAccessLevel;
					break;
				}
			}
		}
	}
}
