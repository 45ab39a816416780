using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Defines the interface toward the ModuleController instance.
/// </summary>
public interface IModuleController : INotifyPropertyChanged {
	/// <summary>
	/// Gets the raw module ids list (when avaliable), otherwise a list
	/// with the well-known modules. This one is normally queried by the
	/// MainWindow when creating the navigation menu buttons.
	/// </summary>
	IList<ModuleId> ModuleIds { get; }

	/// <summary>
	/// Gets when modules are initialized the list of available modules.
	/// This includes hidden modules and unavailable modules
	/// e.g. modules depending on hardware being available.
	/// Modules might become available after hardware is discovered.
	/// </summary>
	IObservableCollection<IModule> Modules { get; }

	/// <summary>
	/// Gets the list of shown and available modules.
	/// This list especially contains only modules that
	/// are visible to the user.
	/// </summary>
	IObservableCollection<IModule> ShownModules { get; }

	/// <summary>
	/// Gets the first module if it is available based on the well-known id.
	/// </summary>
	/// <param name="moduleId">The well-knonwn id to get module for.</param>
	/// <returns>The module if found and available; otherwise null.</returns>
	IModule? GetModuleIfAvailable(ModuleId moduleId);

	/// <summary>
	/// Gets or sets the currently selected module.
	/// </summary>
	IModule SelectedModule { get; set; }

	/// <summary>
	/// Gets the settings interface.
	/// </summary>
	ISettingsManager SettingsManager { get; }

	/// <summary>
	/// Gets the configuration interface.
	/// </summary>
	IConfiguration Configuration { get; }

	/// <summary>
	/// Gets the hardware manager interface.
	/// </summary>
	IHardwareManager HardwareManager { get; }

	/// <summary>
	/// Gets the hardware object for a particular module.
	/// </summary>
	/// <param name="module">Module to get hardware for.</param>
	/// <returns>Module hardware object; otherwise null.</returns>
	IHardware? GetHardware(ModuleId module);

	/// <summary>
	/// Gets a list of hardware matching the selection filter (for the current session). (new hardware)
	/// </summary>
	IList<IHardware> SelectedHardware { get; }

	/// <summary>
	/// Gets the EarsideController interface.
	/// </summary>
	IEarsideController EarsideController { get; }

	/// <summary>
	/// Gets the interface giving possibility to examine the current user.
	/// </summary>
	IUser User { get; }

	/// <summary>
	/// Gets the interface to the database.
	/// </summary>
	IDatabase Database { get; }

	/// <summary>
	/// Gets the sessions queried from the associated database.
	/// </summary>
	IObservableCollection<ISession> Sessions { get; }

	/// <summary>
	/// Gets an observable list of the loaded and local journals for this ModuleController.
	/// </summary>
	IObservableCollection<IJournal> Journals { get; }

	/// <summary>
	/// This function creates a new session.
	/// </summary>
	void NewSession();

	/// <summary>
	/// This function stores the session.
	/// </summary>
	/// <param name="first">First fitting session.</param>
	/// <param name="asNew">Specifies if session file should be saved as new file.</param>
	void SaveSession(ISession first, bool asNew = false);

	/// <summary>
	/// Saves both sessions if data is available.
	/// </summary>
	/// <param name="asNew">Specifies if session should be saved as new file.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool SaveSessions(bool asNew = false);

	/// <summary>
	/// This function updates the session.
	/// </summary>
	/// <param name="session">Session to update.</param>
	void UpdateSession(ISession session);

	/// <summary>
	/// Sends a Back command to clients.
	/// </summary>
	void Back();

	/// <summary>
	/// Sends a CloseApplication command to clients.
	/// </summary>
	/// <returns>True if success; false if the application did not want to close.</returns>
	bool CloseApplication();

	/// <summary>
	/// Gets or sets the module title. The module controller keeps the master version of the title.
	/// </summary>
	string ModuleTitle { get; set; }

	/// <summary>
	/// This instance is a callback command that can be executed from clients to show help.
	/// </summary>
	ICommand ShowHelpCommand { get; }

	/// <summary>
	/// This function displays the help file.
	/// </summary>
	/// <param name="target">Target help context of the help file.</param>
	void ShowHelp(string target);

	/// <summary>
	/// The IsShowingJournalEditor indicates whether or not the Journal Editor is being shown.
	/// </summary>
	bool IsShowingJournalEditor { get; set; }

	/// <summary>
	/// Gets the instance providing dialog and application bar services.
	/// </summary>
	IDialogHelper DialogHelper { get; }

	/// <summary>
	/// This method prints the current module.
	/// </summary>
	/// <param name="direct">Specifies if printer selection should be selected.</param>
	void Print(bool direct = false);

	/// <summary>
	/// Gets the IAccessManager object which manages access levels and passwords.
	/// </summary>
	IAccessManager AccessManager { get; }

	/// <summary>
	/// Checks passwords are file and allow changes.
	/// </summary>
	/// <returns>True if changes are allowed; otherwise false.</returns>
	bool CheckAccess();

	/// <summary>
	/// The KeyboardOverrider used to intercept keyboard input.
	/// </summary>
	IKeyboardOverrider KeyboardOverrider { get; }

	/// <summary>
	/// Gets the reference to telemetry control for easy access.
	/// </summary>
	ITelemetryControl TelemetryControl { get; }

	/// <summary>
	/// Shows or hides the UI.
	/// </summary>
	/// <param name="doShow">True to show; false to hide.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool ShowUI(bool doShow);

	/// <summary>
	/// Gets the common dispatcher instance.
	/// </summary>
	Dispatcher Dispatcher { get; }
}
