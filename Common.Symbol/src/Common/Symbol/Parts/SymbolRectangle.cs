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
	/// Rectangle held as a bounding box whose setters keep X1 &lt;= X2 and Y1 &lt;= Y2, so the
	/// width and height in CreatePart are never negative.
	/// </summary>
	public class SymbolRectangle : BaseSymbolPart, IClosedSymbolPart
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
		public SymbolPartType Type => SymbolPartType.Rectangle;

		/// <summary>
		/// Get or set the left of the rectangle within the width of the design
		/// </summary>
		public double X1
		{
			get => m_x1;
			set
			{
				// SetProperty is taken to return true only on a real change, so an unchanged value
				// never moves the opposite edge.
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
					// Moving the right edge left of the left edge pulls the left edge with it,
					// e.g. X1 = 10 then X2 = 5 leaves both at 5 and a zero width.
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
					// above it, and the nested set ends once ordered.
					Y1 = m_y2;
				}
			}
		}

		/// <summary>
		/// Get or set the outline thickness of the rectangle in symbol scale
		/// </summary>
		public double Thickness
		{
			get => m_thickness;
			set => SetProperty(value, ref m_thickness);
		}

		/// <summary>
		/// Get or set the fill color of the rectangle
		/// </summary>
		public Color? FillColor
		{
			get => m_fillColor;
			set => SetProperty(value, ref m_fillColor);
		}

		/// <summary>
		/// Get the size of the element
		/// </summary>
		[JsonIgnore]
		public Size? Size => new Size(Math.Abs(X2 - X1), Math.Abs(Y2 - Y1));

		/// <summary>
		/// Create a WPF UIElement based on these settings
		/// </summary>
		/// <param name="baseColor">The fill color to use if one wasn't set in this part - only valid for closed shapes (i.e. not Line)</param>
		/// <param name="overrideColor">Fill color to use for all part - typically used for selection</param>
		/// <returns>Panel representing the shape</returns>
		public UIElement CreatePart(Color baseColor, Color? overrideColor)
		{
			// Override colour wins for both stroke and fill, then the part's own colours, then the
			// base colour, so selection shows as one solid shape.
			var rectangle = new Rectangle
			{
				Stroke = new SolidColorBrush(overrideColor ?? m_color ?? baseColor),
				Fill = new SolidColorBrush(overrideColor ?? m_fillColor ?? baseColor),
				StrokeThickness = Thickness,
				Width = X2 - X1,
				Height = Y2 - Y1
			};

			// Placed by its top left corner (X1, Y1); the ordering kept by the setters makes this
			// the left and top edge.
			Canvas.SetLeft(rectangle, X1);
			Canvas.SetTop(rectangle, Y1);

			return rectangle;
		}
	}
}
