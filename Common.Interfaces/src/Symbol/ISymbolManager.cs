using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using Common.Interfaces.Enums;

namespace Common.Interfaces.Symbol;

/// <summary>
/// Interface for symbol manager.
/// </summary>
public interface ISymbolManager : INotifyPropertyChanged {

	/// <summary>
	/// Gets a symbol settings.
	/// </summary>
	ISymbolManagerSettings Settings { get; }

	/// <summary>
	/// Gets or sets the current symbol set.
	/// </summary>
	ISymbolSet CurrentSymbolSet { get; set; }

	/// <summary>
	/// Gets a list of available symbol sets.
	/// </summary>
	List<ISymbolSet> SymbolSets { get; }

	/// <summary>
	/// Gets or sets the default symbol size (when no set is loaded the this size should be used).
	/// </summary>
	double? DefaultSymbolSize { get; set; }

	/// <summary>
	/// Gets or sets the BC-symbol line type.
	/// </summary>
	BcSymbolLineTypes? BcSymbolLineType { get; set; }

	/// <summary>
	/// Gets a symbol.
	/// </summary>
	/// <param name="symbolKey">Symbol key to get.</param>
	/// <returns>The ISymbol for the symbol key.</returns>
	ISymbol? GetSymbol(SymbolKey symbolKey);

	/// <summary>
	/// Gets a symbol.
	/// </summary>
	/// <param name="symbolKey">Symbol key to get.</param>
	/// <param name="newKey">A new symbol key if a new key was used.</param>
	/// <returns>The ISymbol for the symbol key.</returns>
	ISymbol? GetSymbol(SymbolKey symbolKey, out SymbolKey newKey);

	/// <summary>
	/// Gets an UIElement for a particular symbol key.
	/// </summary>
	/// <param name="symbolKey">Symbol key to get UIElement for.</param>
	/// <param name="overrideColor">Override color for symbol.</param>
	/// <param name="symbolSize">Symbol size to resize the symbol to. This is used
	/// when the audiogram grid is resized.</param>
	/// <param name="createIfNotFound">Defines whether a not found symbol should be created.</param>
	/// <returns>An UIElement.</returns>
	UIElement? GetSymbolUI(
		SymbolKey symbolKey,
		Color? overrideColor = null,
		double? symbolSize = null,
		bool createIfNotFound = true);
}
