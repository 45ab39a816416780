using Common.Interfaces.Symbol;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.Symbol.Parts
{
	/// <summary>
	/// Text element placed by its centre at (X, Y); colour, change notification and saving come
	/// from BaseSymbolPart.
	/// </summary>
	public class SymbolText : BaseSymbolPart, ISymbolPart
	{
		private double m_fontSize = 20.0;
		private double m_x;
		private double m_y;
		private string m_text;
		/// <summary>
		/// Null means no horizontal stretch; a value scales width only, e.g. 0.5 halves it while
		/// height is unchanged.
		/// </summary>
		private double? m_stretchScale;

		/// <summary>
		/// Get the type of part that this represents
		/// </summary>
		public SymbolPartType Type => SymbolPartType.Text;

		public double? StretchScale
		{
			get => m_stretchScale;
			set => SetProperty(value, ref m_stretchScale);
		}

		/// <summary>
		/// Get or set the x coordinate within the width of the design
		/// </summary>
		public double X
		{
			get => m_x;
			set => SetProperty(value, ref m_x);
		}

		/// <summary>
		/// Get or set the y coordinate within the height of the design
		/// </summary>
		public double Y
		{
			get => m_y;
			set => SetProperty(value, ref m_y);
		}

		/// <summary>
		/// Get the size of the element, measured from the formatted text
		/// </summary>
		[JsonIgnore]
		public Size? Size
		{
			get
			{
				// Uses the same family, style, bold weight and size as CreatePart so the reported
				// size matches what is drawn, with pixels per dip fixed at 1.
				var text = new FormattedText(m_text,
					CultureInfo.CurrentCulture,
					FlowDirection.LeftToRight,
					new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle, FontWeights.Bold, FontStretches.Normal),
					m_fontSize,
					Brushes.Black,
					new NumberSubstitution(),
					1);

				return new Size(text.Width, text.Height);
			}
		}

		/// <summary>
		/// Get or set the text
		/// </summary>
		public string Text
		{
			get => m_text;
			set => SetProperty(value, ref m_text);
		}

		/// <summary>
		/// Get or set the font size of the text
		/// </summary>
		public double FontSize
		{
			get => m_fontSize;
			set => SetProperty(value, ref m_fontSize);
		}

		/// <summary>
		/// Create a WPF UIElement based on these settings
		/// </summary>
		/// <param name="baseColor">The fill color to use if one wasn't set in this part - only valid for closed shapes (i.e. not Line)</param>
		/// <param name="overrideColor">Fill color to use for all part - typically used for selection</param>
		/// <returns>Panel representing the shape</returns>
		public UIElement CreatePart(Color baseColor, Color? overrideColor)
		{
			// Colour order is override, then this part's colour, then the base colour, so a
			// selection highlight always wins.
			var label = new TextBlock
			{
				Foreground = new SolidColorBrush(overrideColor ?? m_color ?? baseColor),
				Text = m_text,
				FontSize = m_fontSize,
				FontFamily = SystemFonts.MessageFontFamily,
				FontStyle = SystemFonts.MessageFontStyle,
				FontStretch = FontStretches.Normal,
				FontWeight = FontWeights.Bold,
				RenderTransform = StretchScale == null ? null : new ScaleTransform(StretchScale.Value, 1)
			};

			// X and Y are the centre, not the top left; the negative margin below shifts the label
			// back by half its size.
			Canvas.SetLeft(label, m_x);
			Canvas.SetTop(label, m_y);

			//	Manually measure and adjust the margin to generate correct placement with a centre-based coordinate system
			label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			// A 40 by 20 label at (100, 50) gets a margin of (-20, -10) and its top left lands at
			// (80, 40), centred on the point.
			label.Margin = new Thickness(-label.DesiredSize.Width / 2, -label.DesiredSize.Height / 2, 0, 0);

			return label;
		}
	}
}
