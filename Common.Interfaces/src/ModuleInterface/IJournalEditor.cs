using Common.Interfaces.Data;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Interface to provide access to all journals.
/// </summary>
public interface IJournalEditor {
	/// <summary>
	/// Gets the all journals returned from the Module Controller's Journal property
	/// should only contain journals that are local and loaded. There should not be any null entries.
	/// </summary>
	IObservableCollection<IJournal> Journals { get; }

	/// <summary>
	/// Gets the CurrentJournal returned from the ModuleController.
	/// </summary>
	IJournal CurrentJournal { get; }
}
