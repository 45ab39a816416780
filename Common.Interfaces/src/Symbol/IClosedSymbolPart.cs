namespace Common.Interfaces.Symbol;

using System.Windows.Media;

/// <summary>
/// Defines a symbol part for "closed" symbol parts.
/// </summary>
public interface IClosedSymbolPart: ISymbolPart {
	/// <summary>
	/// Gets or sets the fill color.
	/// </summary>
	Color? FillColor { get; set; }
}
