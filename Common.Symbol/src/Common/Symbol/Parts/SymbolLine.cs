using Common.Interfaces.Symbol;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Common.Symbol.Parts
{
	/// <summary>
	/// Straight line between two free points; the ends are not ordered, so X2 may lie left of X1.
	/// </summary>
	public class SymbolLine : BaseSymbolPart, ISymbolPart
	{
		private double m_thickness = 20.0;
		private double m_x1;
		private double m_x2;
		private double m_y1;
		private double m_y2;
		private PenLineCap? m_lineCap;

		/// <summary>
		/// Get the type of part that this represents
		/// </summary>
		public SymbolPartType Type => SymbolPartType.Line;

		/// <summary>
		/// Get or set the x coordinate within the width of the design
		/// </summary>
		public double X1
		{
			get => m_x1;
			// No ordering rule here, since a line may run in any direction.
			set => SetProperty(value, ref m_x1);
		}

		/// <summary>
		/// Get or set the x coordinate within the width of the design
		/// </summary>
		public double X2
		{
			get => m_x2;
			set => SetProperty(value, ref m_x2);
		}

		/// <summary>
		/// Get or set the y coordinate within the height of the design
		/// </summary>
		public double Y1
		{
			get => m_y1;
			set => SetProperty(value, ref m_y1);
		}

		/// <summary>
		/// Get or set the y coordinate within the height of the design
		/// </summary>
		public double Y2
		{
			get => m_y2;
			set => SetProperty(value, ref m_y2);
		}

		/// <summary>
		/// Get the size of the element
		/// </summary>
		[JsonIgnore]
		public Size? Size => new Size(Math.Abs(X2 - X1), Math.Abs(Y2 - Y1));

		/// <summary>
		/// Get or set the thickness of the line in symbol scale
		/// </summary>
		public double Thickness
		{
			get => m_thickness;
			set => SetProperty(value, ref m_thickness);
		}

		/// <summary>
		/// Get or set the LineCap to use at the ends of the line
		/// </summary>
		public PenLineCap? LineCap
		{
			get => m_lineCap;
			set => SetProperty(value, ref m_lineCap);
		}

		/// <summary>
		/// Create a WPF UIElement based on these settings
		/// </summary>
		/// <param name="baseColor">The fill color to use if one wasn't set in this part - only valid for closed shapes (i.e. not Line)</param>
		/// <param name="overrideColor">Fill color to use for all part - typically used for selection</param>
		/// <returns>Panel representing the shape</returns>
		public UIElement CreatePart(Color baseColor, Color? overrideColor)
		{
			// No Canvas position is set; the Line coordinates already sit in design space, so it
			// lands in place at the canvas origin.
			return new Line
			{
				Stroke = new SolidColorBrush(overrideColor ?? m_color ?? baseColor),
				StrokeThickness = Thickness,
				StrokeEndLineCap = m_lineCap ?? PenLineCap.Round,
				StrokeStartLineCap = m_lineCap ?? PenLineCap.Round,
				X1 = m_x1,
				X2 = m_x2,
				Y1 = m_y1,
				Y2 = m_y2
			};
		}
	}
}
