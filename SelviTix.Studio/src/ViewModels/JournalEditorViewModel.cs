/*
 * View model for the journal editing window: it holds the journal being edited, a list of module
 * entries that narrow that journal, the snippets view model and the save command. Choosing an
 * entry, through ModuleCheckCommand or an entry's IsSelected, runs SelectModule, which selects
 * only that entry, narrows the journal and rebuilds the snippets. Activate picks the controller's
 * module and DatabaseManager.Journal and subscribes to DatabaseManager changes; Deactivate ends
 * editing, unsubscribes and queues a backup. ShowAll clears the module filter and makes the editor
 * read-only with saving hidden.
 */
using Common.Config.Suite;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Collections;
using SelviTix.Studio.Views;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelviTix.Studio.ViewModels
{
	public class JournalEditorViewModel : BaseViewModel, IWindowViewModel, Common.Interfaces.ModuleInterface.IJournalEditor
	{
		#region Private Fields

		private IJournal m_currentJournal;
		private IModuleController m_moduleController;
		private JournalSnippetsViewModel m_journalSnippetsViewModel;
		private IList<ModuleSelectionViewModel> m_availableModules;
		private IObservableCollection<ModuleId> m_shownModules;
		private bool m_showAll;

		#endregion Private Fields

		#region Constructor

		/// <summary>
		/// The commands are created first because setting CurrentJournal runs UpdateJournal, which
		/// calls SaveCommand.Update. The oldest journal by CreateDate is picked; with no journal
		/// list, CurrentJournal stays null.
		/// </summary>
		public JournalEditorViewModel ()
		{
			SaveCommand = new ManualCommand(Save, () => CanSave);
			ModuleCheckCommand = new GenericCommand<ModuleSelectionViewModel>(o => SelectModule(o));
			CurrentJournal = Journals?.OrderBy(x => x.CreateDate).FirstOrDefault();
		}

		#endregion Constructor

		#region Private Properties

		private IDatabase Database => DatabaseManager.Database;

		private IClient SelectedClient => Database?.SelectedClient;
		#endregion Private Properties

		#region Public Properties

		public IObservableCollection<IJournal> Journals => DatabaseManager.ClientJournals;

		/// <summary>
		/// The old journal is unhooked and ended before the new one is hooked, so only the current
		/// journal's HasNewData and IsModified changes reach the save command. A non-null ModuleId
		/// is always passed unless ShowAll is on; with no entry selected that is
		/// ModuleId.Undefined.
		/// </summary>
		public IJournal CurrentJournal
		{
			get => m_currentJournal;
			set
			{
				if (m_currentJournal == value)
				{
					return;
				}

				if (m_currentJournal != null) {
					m_currentJournal.PropertyChanged -= OnJournalPropertyChanged;
					m_currentJournal.EndEdit();
				}

				m_currentJournal = value;

				if (m_currentJournal != null) {
					m_currentJournal.PropertyChanged += OnJournalPropertyChanged;
					m_currentJournal.SelectModule(m_showAll ? null : CurrentModuleId as ModuleId?);
				}

				OnPropertyChanged(nameof(CurrentJournal));
				UpdateJournal();
			}
		}

		/// <summary>
		/// Null when the module list has not been built yet or no entry is selected.
		/// </summary>
		private ModuleSelectionViewModel CurrentModule => m_availableModules?.FirstOrDefault(m => m.IsSelected);
		private ModuleId CurrentModuleId => CurrentModule?.ModuleId ?? ModuleId.Undefined;

		#endregion Public Properties

		#region Public Methods

		public void Activate()
		{
			// Raised first so the view re-reads the journals of the now selected client.
			OnPropertyChanged(nameof(Journals));
			
			// Uses the field, not AvailableModules, so it does nothing until the view has built
			// the list; setting IsSelected then runs SelectModule through the entry.
			var module = m_availableModules?.FirstOrDefault(m => m.ModuleId == GetDefaultModuleId());
			if (module != null)
			{
				module.IsSelected = true;
			}

			// When the journal is unchanged the setter would return early, so UpdateJournal is
			// called directly to refresh the snippets and save state.
			if (CurrentJournal != DatabaseManager.Journal)
			{
				CurrentJournal = DatabaseManager.Journal;
			}
			else
			{
				UpdateJournal();
			}

			// Removing before adding keeps a single subscription when Activate runs twice without
			// Deactivate.
			DatabaseManager.DatabaseManagerPropertyChanged -= OnDatabaseManagerPropertyChanged;
			DatabaseManager.DatabaseManagerPropertyChanged += OnDatabaseManagerPropertyChanged;
		}

		public void Deactivate()
		{
			m_currentJournal?.EndEdit();

			DatabaseManager.DatabaseManagerPropertyChanged -= OnDatabaseManagerPropertyChanged;

			var backupHelper = SuiteProps.Resolve<BackupHelper>();
			if (backupHelper != null)
			{
				// BeginInvoke queues the backup on the UI dispatcher, so it runs after Deactivate
				// returns.
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					backupHelper.Backup();
				}));
			}
		}

		/// <summary>
		/// Maps a module to the module its data is saved in; a result that cannot print becomes
		/// Undefined.
		/// </summary>
		private ModuleId TranslateModuleId(ModuleId moduleId)
		{
			moduleId = moduleId.DataSaveIn();
			if (!moduleId.CanPrint())
			{
				moduleId = ModuleId.Undefined;
			}

			return moduleId;
		}

		public IList<ModuleSelectionViewModel> AvailableModules
		{
			get
			{
				// Checked on every read, so a missing setting is looked up again until one is
				// found; its collection changes clear the cached list.
				if (m_shownModules is null)
				{
					var settings = SeldavexServiceProvider.Resolve<Common.Interfaces.Setup.ISettingsManager>().GetSetting<ShownModuleSettings>();
					m_shownModules = settings?.ModuleIds;
					if (m_shownModules != null)
					{
						m_shownModules.CollectionChanged += OnShownModulesCollectionChanged;
					}
				}

				if (m_availableModules != null)
				{
					return m_availableModules;
				}

				if (m_shownModules is not null)
				{
					m_availableModules = new List<ModuleSelectionViewModel>();
					// Each id is translated, duplicates are dropped and the rest sorted by enum
					// value.
					foreach (var moduleSetting in m_shownModules.Select(TranslateModuleId).Distinct().OrderBy(m => m))
					{
						m_availableModules.Add(new ModuleSelectionViewModel(this, moduleSetting));
					}
				}
				else
				{
					m_availableModules = Enum.GetValues(typeof(ModuleId))
						.Cast<ModuleId>()
						.Select(m => m.DataSaveIn()).Distinct()
						.Where(m => m.CanPrint())
						.Select(m => new ModuleSelectionViewModel(this, m)).ToList();
				}

				// The Undefined entry, shown as General, is always present, added at the front if
				// the translation did not already produce it.
				if (!m_availableModules.Any(m => m.ModuleId == ModuleId.Undefined))
				{
					m_availableModules.Insert(0, new ModuleSelectionViewModel(this, ModuleId.Undefined));
				}

				return m_availableModules;
			}
		}

		/// <summary>
		/// A null module only clears the journal's filter and leaves the entries and snippets as
		/// they are. The journal gets the raw id, while the snippets get the translated one.
		/// </summary>
		internal void SelectModule(ModuleSelectionViewModel module)
		{
			if (module is null)
			{
				CurrentJournal?.SelectModule(null);
				return;
			}

			m_availableModules?.ForEach(m => m.IsSelected = m == module);
			CurrentJournal?.SelectModule(module.ModuleId);
			JournalSnippetsViewModel = new JournalSnippetsViewModel(this, TranslateModuleId(module.ModuleId));
		}

		#endregion Public Methods

		public bool IsReadOnly => CurrentJournal == null || CurrentJournal.IsReadOnly || m_showAll;

		#region Private Methods

		/// <summary>
		/// The controller is resolved once and cached; with no selected module the result is
		/// Undefined.
		/// </summary>
		private ModuleId GetDefaultModuleId()
		{
			if (m_moduleController is null)
			{
				m_moduleController = SeldavexServiceProvider.ResolveOrDefault<IModuleController>();
			}

			var moduleId = (ModuleId?) m_moduleController.SelectedModule?.ModuleId ?? ModuleId.Undefined;
			moduleId = TranslateModuleId(moduleId);
			return moduleId;
		}

		/// <summary>
		/// When no entry is selected, selectedModuleId is Undefined, so the General entry becomes
		/// selected, which runs SelectModule and builds the snippets once more.
		/// </summary>
		private void UpdateJournal()
		{
			var selectedModuleId = CurrentModuleId;
			JournalSnippetsViewModel = new JournalSnippetsViewModel(this, selectedModuleId);
			m_availableModules?.ForEach(m => m.IsSelected = m.ModuleId == selectedModuleId);

			// These notifications match those in ShowAll so save and read-only bindings refresh
			// together.
			OnPropertyChanged(nameof(IsSaveVisible));
			OnPropertyChanged(nameof(CanSave));
			SaveCommand.Update();
			OnPropertyChanged(nameof(IsReadOnly));
		}

		private void OnDatabaseManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "SelectedClient":
					UpdateJournal();
					break;
				case "Journal":
					UpdateJournal();
					break;
				case "ClientJournals":
					OnPropertyChanged(nameof(Journals));
					break;
			}

		}

		/// <summary>
		/// Dropping the cache makes the next read rebuild the list; the new entries start
		/// unselected.
		/// </summary>
		private void OnShownModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			m_availableModules = null;
			OnPropertyChanged(nameof(AvailableModules));
		}

		public bool ShowAll
		{
			get => m_showAll;
			set
			{
				if (SetProperty(value, ref m_showAll))
				{
					if (m_showAll)
					{
						// Remove the current journal from being edited.
						SelectModule(null);
					}
					else
					{
						// Turning ShowAll off reapplies the still selected entry, or the General
						// entry if none is selected.
						var currentModule = m_availableModules.FirstOrDefault(m => m.ModuleId == ModuleId.Undefined);
						SelectModule(m_availableModules?.FirstOrDefault(m => m.IsSelected) ?? currentModule);
					}

					OnPropertyChanged(nameof(IsSaveVisible));
					OnPropertyChanged(nameof(CanSave));
					SaveCommand.Update();
					OnPropertyChanged(nameof(IsReadOnly));
				}
			}
		}
		
		public bool IsSaveVisible => DatabaseManager.ClientJournals is not null && CurrentJournal != null && !m_showAll;

		public bool CanSave => IsSaveVisible && CurrentJournal.HasNewData && !m_showAll;

		/// <summary>
		/// Without a selected client only a warning is shown and nothing is saved.
		/// </summary>
		private void Save()
		{
			if (Database?.SelectedClient is null)
			{
				SuiteProps.WarningMessageBox(Resources.NoClientSelected, Resources.SelectClient_DialogText);
				return;
			}

			// A journal that already has a client keeps it.
			m_currentJournal.Client ??= SelectedClient;
			m_currentJournal.Save();
			// Re-evaluates CanSave now that the journal has been saved.
			SaveCommand.Update();
		}

		private void OnJournalPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				// Only these two properties affect whether saving is possible.
				case "HasNewData": case "IsModified":
				{
					SaveCommand.Update();
					OnPropertyChanged(nameof(CanSave));
					break;
				}
			}
		}

		#endregion Private Methods

		internal RichTextBox RichTextBox { get; set; }
		public Type WindowsType => typeof(JournalEditor);
		public ICommand ModuleCheckCommand { get; }
		public ManualCommand SaveCommand { get; }

		public JournalSnippetsViewModel JournalSnippetsViewModel
		{
			get => m_journalSnippetsViewModel;
			set => SetProperty(value, ref m_journalSnippetsViewModel);
		}
	}

	/// <summary>
	/// One checkable module entry of the editor; Undefined is labelled with the General text,
	/// others with their short localized name.
	/// </summary>
	public class ModuleSelectionViewModel : PropertyChangeHelper
	{
		private readonly JournalEditorViewModel m_editor;
		private bool m_isSelected;
		public ModuleSelectionViewModel(JournalEditorViewModel editor, ModuleId moduleId)
		{
			m_editor = editor;
			ModuleId = moduleId;
			ShortName = moduleId != ModuleId.Undefined ? EnumLocalizationConverter.Convert(moduleId, "short") : Resources.General;
		}
		public string ShortName { get; }
		public ModuleId ModuleId { get; }
		public bool IsSelected
		{
			get => m_isSelected;
			set
			{
				// Only a change to true notifies the editor. SelectModule sets this entry to true
				// again, which SetProperty sees as no change, so the call does not recurse.
				if (SetProperty(value, ref m_isSelected) && m_isSelected)
				{
					m_editor.SelectModule(this);
				}
			}
		}
	}
}
