using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Defines the methods for an audiometer's tests.
/// </summary>
public interface ITest : INotifyPropertyChanged {
	/// <summary>
	/// Gets free text that describes the test.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets a (potentially) well-known test id.
	/// </summary>
	TestId TestId { get; }

	/// <summary>
	/// Gets the visualization element of the audiometer test.
	/// </summary>
	FrameworkElement View { get; }

	/// <summary>
	/// Gets or sets a value indicating whether the test is visible and usable.
	/// </summary>
	bool IsShown { get; set; }

	/// <summary>
	/// Tells the test it is to make itself the foreground.
	/// </summary>
	/// <param name="resetTest">Specifies if test should be reset.</param>
	void Activate(bool resetTest = true);

	/// <summary>
	/// The Deactivate method tells the test to stop doing what it does when Activate was called.
	/// </summary>
	/// <param name="resetTest">Specifies if test should be reset.</param>
	void Deactivate(bool resetTest = true);

	/// <summary>
	/// Gets a value indicating whether the test is active or not.
	/// From Module: this is true when set to active.
	/// From Test: this is true untill deactivated completely.
	/// </summary>
	bool IsActive { get; }

	/// <summary>
	/// Gets a test's settings interface object. Can be null.
	/// </summary>
	ISetup? Setup { get; }

	/// <summary>
	/// The OnSetup method causes the test to update all controls on screen that relies on a new setup.
	/// </summary>
	/// <param name="setupShown">Specifies if setup is shown or not.</param>
	void OnSetup(bool setupShown);

	/// <summary>
	/// Gets the list of test specific fly-out actions that should be
	/// shown in the MainWindow action bar.
	/// If array is empty the bar will be empty.
	/// </summary>
	IList<IAction> Actions { get; }

	/// <summary>
	/// This property is true if the module has sessions that could be deleted.
	/// </summary>
	bool CanClearData { get; }

	/// <summary>
	/// The ClearData method cancel data without saving.
	/// </summary>
	void ClearData();

	/// <summary>
	/// The UpdateDataSet method updates the data set with the test results.
	/// </summary>
	/// <param name="session">To be updated session.</param>
	void UpdateDataSet(ISession? session = null);

	/// <summary>
	/// Gets the IsFeatureAllowed property, which indicates whether or not the
	/// current software license key allows this test.
	/// </summary>
	bool IsFeatureAllowed { get; }

	/// <summary>
	/// The HelpFile of the Test.
	/// </summary>
	string HelpFile { get; }

	/// <summary>
	/// Method used to handle commands from the foot control.
	/// </summary>
	/// <param name="command">Current command.</param>
	/// <returns>True if command was processed; otherwise false.</returns>
	bool CommandExecuter(Commands command);

	/// <summary>
	/// The KeyboardHandler.
	/// </summary>
	IKeyboardHandler? KeyboardHandler { get; }
}
