using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Common.Interfaces.Symbol;

/// <summary>
/// Defines symbol part types.
/// </summary>
public enum SymbolPartType {
	/// <summary>
	/// Undefined (default)
	/// </summary>
	Undefined,

	/// <summary>
	/// A line.
	/// </summary>
	Line,

	/// <summary>
	/// An ellipse.
	/// </summary>
	Ellipse,

	/// <summary>
	/// A rectangle.
	/// </summary>
	Rectangle,

	/// <summary>
	/// A text.
	/// </summary>
	Text,

	/// <summary>
	/// A path using XAML path syntax.
	/// </summary>
	Path,
}

/// <summary>
/// Defines the ISymbolPart interface.
/// </summary>
public interface ISymbolPart: INotifyPropertyChanged, ICloneable {
	/// <summary>
	/// Gets the symbol part type.
	/// </summary>
	SymbolPartType Type { get; }

	/// <summary>
	/// Gets or sets the symbol part color.
	/// </summary>
	Color? Color { get; set; }

	/// <summary>
	/// Gets the default size.
	/// </summary>
	Size? Size { get; }

	/// <summary>
	/// Creates an UIElement for the symbol part.
	/// </summary>
	/// <param name="baseColor">Symbols base color.</param>
	/// <param name="overrideColor">Symbol part color (from symbol).</param>
	/// <returns>An UIElement.</returns>
	UIElement CreatePart(Color baseColor, Color? overrideColor);
}
