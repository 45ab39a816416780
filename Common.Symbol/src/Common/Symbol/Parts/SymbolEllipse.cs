using Common.Interfaces.Symbol;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Common.Symbol.Parts
{
	/// <summary>
	/// Ellipse held as a bounding box whose setters keep X1 &lt;= X2 and Y1 &lt;= Y2, so CreatePart
	/// never sees a negative width or height.
	/// </summary>
	public class SymbolEllipse : BaseSymbolPart, IClosedSymbolPart
	{
		private double m_thickness = 20.0;
		private Color? m_fillColor;
		private double m_x1;
		private double m_x2;
		private double m_y1;
		private double m_y2;

		/// <summary>
		/// Get the type of part that this represents
		/// </summary>
		public SymbolPartType Type => SymbolPartType.Ellipse;

		/// <summary>
		/// Get or set the left of the rectangle within the width of the design
		/// </summary>
		public double X1
		{
			get => m_x1;
			set
			{
				// SetProperty is taken to return true only on a real change, so an unchanged value
				// never moves the other edge.
				if (SetProperty(value, ref m_x1) && m_x2 < m_x1)
				{
					//	As X1 has increased, make sure the other end (X2) has increased too
					X2 = m_x1;
				}
			}
		}

		/// <summary>
		/// Get or set the right of the rectangle within the width of the design
		/// </summary>
		public double X2
		{
			get => m_x2;
			set
			{
				if (SetProperty(value, ref m_x2) && m_x1 > m_x2)
				{
					// Moving X2 left of X1 drags X1 along, e.g. X1 = 10 then X2 = 5 leaves both at
					// 5 and a zero width; the recursive set stops because the ordering then holds.
					X1 = m_x2;
				}
			}
		}

		/// <summary>
		/// Get or set the top of the rectangle within the height of the design
		/// </summary>
		public double Y1
		{
			get => m_y1;
			set
			{
				if (SetProperty(value, ref m_y1) && m_y2 < m_y1)
				{
					//	As Y1 has increased, make sure the other end (Y2) has increased too
					Y2 = m_y1;
				}
			}
		}

		/// <summary>
		/// Get or set the bottom of the rectangle within the height of the design
		/// </summary>
		public double Y2
		{
			get => m_y2;
			set
			{
				if (SetProperty(value, ref m_y2) && m_y1 > m_y2)
				{
					// Same rule vertically: the top follows the bottom when the bottom passes
					// above it.
					Y1 = m_y2;
				}
			}
		}

		/// <summary>
		/// Get the size of the element
		/// </summary>
		[JsonIgnore]
		public Size? Size => new Size(Math.Abs(X2 - X1), Math.Abs(Y2 - Y1));

		/// <summary>
		/// Get or set the outline thickness of the ellipse in symbol scale
		/// </summary>
		public double Thickness
		{
			get => m_thickness;
			set => SetProperty(value, ref m_thickness);
		}

		/// <summary>
		/// Get or set the fill color of the ellipse
		/// </summary>
		public Color? FillColor
		{
			get => m_fillColor;
			set => SetProperty(value, ref m_fillColor);
		}

		/// <summary>
		/// Create a WPF UIElement based on these settings
		/// </summary>
		/// <param name="baseColor">The fill color to use if one wasn't set in this part - only valid for closed shapes (i.e. not Line)</param>
		/// <param name="overrideColor">Fill color to use for all parts - typically for selection</param>
		/// <returns>Panel representing the shape</returns>
		public UIElement CreatePart(Color baseColor, Color? overrideColor)
		{
			// Stroke and fill both take the override first, so a selected ellipse draws as one
			// solid colour; with no fill colour set the fill falls back to the base colour.
			var ellipse = new Ellipse
			{
				Stroke = new SolidColorBrush(overrideColor ?? m_color ?? baseColor),
				Fill = new SolidColorBrush(overrideColor ?? m_fillColor ?? baseColor),
				StrokeThickness = Thickness,
				Width = X2 - X1,
				Height = Y2 - Y1
			};

			// Unlike text, the ellipse is placed by its top left corner (X1, Y1), not by its
			// centre.
			Canvas.SetLeft(ellipse, X1);
			Canvas.SetTop(ellipse, Y1);

			return ellipse;
		}
	}
}
