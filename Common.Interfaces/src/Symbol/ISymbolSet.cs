using System.Collections.Generic;
using System.Windows.Media;

using Common.Interfaces.Enums;

namespace Common.Interfaces.Symbol;

/// <summary>
/// Interface for symbol set.
/// </summary>
public interface ISymbolSet {

	/// <summary>
	/// Gets the filepath to the symbol set.
	/// This is also the ID for the symbol set.
	/// </summary>
	string FilePath { get; }

	/// <summary>
	/// Gets or sets the name of the symbol set.
	/// </summary>
	string Name { get; set; }

	/// <summary>
	/// Gets or sets the culture.
	/// </summary>
	string Culture { get; set; }

	/// <summary>
	/// Gets the priority specified in the symbol set file.
	/// </summary>
	int Priority { get; }

	/// <summary>
	/// Gets a value indicating whether the symbol set supports BC-styles.
	/// </summary>
	bool? SupportBcStyles { get; }

	/// <summary>
	/// Gets the color for both ears (or Binaural/monaural interactions) symbols.
	/// </summary>
	Color? BothColor { get; }

	/// <summary>
	/// Gets a dictionary of symbols.
	/// </summary>
	IDictionary<SymbolKey, ISymbol> Symbols { get; }
}
