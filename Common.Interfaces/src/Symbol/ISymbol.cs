using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Common.Interfaces.Symbol;

/// <summary>
/// Defines a BC-symbol line types.
/// </summary>
public enum BcSymbolLineTypes {
	/// <summary>
	/// Symbol choose default type.
	/// </summary>
	Default = 0,

	/// <summary>
	/// The unconnected symbol line type.
	/// </summary>
	Unconnected = 1,

	/// <summary>
	/// The dotted symbol line type.
	/// </summary>
	Dotted = 2,

	/// <summary>
	/// The solid symbol line type.
	/// </summary>
	Solid = 3,
	WindowSilenced = 4,
	None = 5
}

/// <summary>
/// Defines a symbol.
/// </summary>
public interface ISymbol: ICloneable, INotifyPropertyChanged {
	/// <summary>
	/// Gets or sets a list of symbol parts.
	/// </summary>
	IList<ISymbolPart> Parts { get; set; }

	/// <summary>
	/// Gets or sets the default symbol line color.
	/// The actual line color is specified in the symbol parts.
	/// </summary>
	Color LineColor { get; set; }

	/// <summary>
	/// Gets or sets a general stroke thickness.
	/// </summary>
	double? StrokeThickness { get; set; }

	/// <summary>
	/// Gets or sets the horizontal alignment.
	/// </summary>
	HorizontalAlignment? HorizontalAlignment { get; set; }

	/// <summary>
	/// Gets or sets a general stroke line dash array.
	/// </summary>
	IList<double>? StrokeDashArray { get; set; }

	/// <summary>
	/// Gets or sets a symbol group that allows 'overlapping' symbols to be placed at
	/// the same position so that they combine.
	/// Example: Varefone right ear on top of occl right ear, placed to the right
	/// of symbol for left ear varefone.
	///
	/// Standard question mark symbol for unmaskable, can in such an example be split up into
	/// two individual symbols.
	///
	/// Non or null, indicates symbol is not a part of any group.
	/// </summary>
	int? OverlapGroup { get; set; }

	/// <summary>
	/// Gets or sets an overlaps order. Normally this
	/// is used to indicates where an 'overlapping' symbol
	/// should be placed compared to the other symbols in the group,
	/// i.e. left, right, top, bottom.
	///
	/// The value of the OverlapOrder can be anything, i.e. -1, 0, 1, 100, 1000 etc.
	///
	/// Non or null, indicates symbol is not a part of any group.
	/// </summary>
	int? OverlapOrder { get; set; }

	/// <summary>
	/// Creates an UIElement for the symbol.
	/// </summary>
	/// <param name="overrideColor">Color to override the line colors with.
	/// This is used by hover and disabled.</param>
	/// <param name="size">Symbol size to resize the symbol to. This is used
	/// when the audiogram grid is resized.</param>
	/// <param name="backgroundColor">Specifies the background used when
	/// creating the symbol. Can be used even if null.</param>
	/// <returns>An UIElement with all parts combined.</returns>
	UIElement CreateUiElement(
		Color? overrideColor = null,
		double? size = null,
		Color? backgroundColor = null);
}
