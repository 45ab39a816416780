using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup;

/// <summary>
/// Defines a test specific setup.
/// </summary>
public interface ISetup: INotifyPropertyChanged {
	/// <summary>
	/// Gets a terse name of the view, typically used in a navigation tab in the forum application.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets the visualization element of the setup.
	/// </summary>
	FrameworkElement View { get; }

	/// <summary>
	/// Gets or sets a value indicating whether the setup should be visible to the user.
	/// </summary>
	bool IsShown { get; set; }

	/// <summary>
	/// Gets the help file of the Setup.
	/// </summary>
	string HelpFile { get; }

	/// <summary>
	/// Gets contents of the ISetup as a list of ISetupTabs.
	/// </summary>
	IList<ISetupTab> SetupTabs { get; }

	/// <summary>
	/// Gets or sets the selected setup tab.
	/// </summary>
	ISetupTab SelectedSetupTab { get; set; }
}
