/*
 * Keeps a color picker's state in step across four byte channels, a preview color, a hex string
 * and the SelectedColor dependency property. Setting SelectedColor fans out to the channel
 * setters, and each channel setter rebuilds PreviewColor. PreviewColor then refreshes HexColor,
 * rewrites the channel fields and writes SelectedColor back, while a typed hex string parses into
 * PreviewColor. Equality checks in every setter end the cycle once the values agree. Dragging over
 * the swatch image samples pixels into PreviewColor, and the constructor builds a palette of named
 * colors sorted by hue.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Common.ElvaNia.Controls
{
	public partial class ColorPickerControl : UserControl, INotifyPropertyChanged
	{
		#region Constants

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
			typeof (string), typeof (ColorPickerControl), new PropertyMetadata(null));

		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label",
			typeof (string), typeof (ColorPickerControl), new PropertyMetadata(null));

		/// <summary>
		/// The default is new Color() with every channel zero. WPF runs OnColorPropertyChanged only
		/// when the value really changes, so setting the same color again does not touch the
		/// channels.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor",
			typeof (Color), typeof (ColorPickerControl), new PropertyMetadata(new Color(), OnColorPropertyChanged));

		public static readonly DependencyProperty IsPickerExpandedProperty = DependencyProperty.Register("IsPickerExpanded",
			typeof (bool), typeof (ColorPickerControl), new PropertyMetadata(true));

		public static readonly DependencyProperty IsSwatchExpandedProperty = DependencyProperty.Register("IsSwatchExpanded",
			typeof (bool), typeof (ColorPickerControl), new PropertyMetadata(false));

		#endregion Constants

		#region Member Variables

		/// <summary>
		/// Filled once in the constructor and handed out as is through Colors.
		/// </summary>
		private readonly List<Color> m_colors;
		private byte m_alpha;
		private byte m_red;
		private byte m_green;
		private byte m_blue;
		private Color m_previewColor = System.Windows.Media.Colors.Transparent;
		private string m_hexColor;
		/// <summary>
		/// True between a mouse press and a release on the swatch image; only while it is true does
		/// mouse movement sample colors.
		/// </summary>
		private bool m_isSwatchMouseDown;

		#endregion Member Variables

		#region Constructor

		public ColorPickerControl()
		{
			//create a color list from all system colors
			m_colors = typeof (System.Windows.Media.Colors).GetProperties().Select(n => (Color) n.GetValue(null)).Where(c => c.A != 0)
				.OrderBy(c => GetHue(c)).ThenBy(c => GetBrightness(c)).ToList();
			//add some black transparent colors
			m_colors.Add(Color.FromArgb(55, 0, 0, 0));
			m_colors.Add(Color.FromArgb(50, 0, 0, 0));
			m_colors.Add(Color.FromArgb(45, 0, 0, 0));
			m_colors.Add(Color.FromArgb(40, 0, 0, 0));
			m_colors.Add(Color.FromArgb(35, 0, 0, 0));
			m_colors.Add(Color.FromArgb(30, 0, 0, 0));
			m_colors.Add(Color.FromArgb(25, 0, 0, 0));
			m_colors.Add(Color.FromArgb(20, 0, 0, 0));
			// These translucent blacks are added after the sort, so they stay at the end of the
			// list, from alpha 55 down to 10.
			m_colors.Add(Color.FromArgb(10, 0, 0, 0));

			InitializeComponent();
		}

		#endregion Constructor

		#region Dependency Properties

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); } 
		}

		public string Label
		{
			get { return (string)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		/// <summary>
		/// Copies the new color into the four channel properties. Each assignment rebuilds
		/// PreviewColor, which writes SelectedColor again, so SelectedColor passes through
		/// intermediate mixes such as new alpha with old RGB. The last channel set restores the
		/// requested color.
		/// </summary>
		private static void OnColorPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var colorPickerControl = dependencyObject as ColorPickerControl;
			if (colorPickerControl == null)
			{
				return;
			}
			// The as Color? cast turns a boxed Color into a value and anything else into null, so
			// a value that is not a Color is ignored.
			var color = args.NewValue as Color?;
			if (color.HasValue)
			{
				colorPickerControl.Alpha = color.Value.A;
				colorPickerControl.Red = color.Value.R;
				colorPickerControl.Green = color.Value.G;
				colorPickerControl.Blue = color.Value.B;
			}
		}

		#endregion

		#region Properties

		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		public bool IsPickerExpanded
		{
			// The getter returns the value held by the dependency property.
			get { return (bool)GetValue(IsPickerExpandedProperty); }
			set { SetValue(IsPickerExpandedProperty, value); }
		}

		public bool IsSwatchExpanded
		{
			get { return (bool)GetValue(IsSwatchExpandedProperty); }
			set { SetValue(IsSwatchExpandedProperty, value); }
		}

		/// <summary>
		/// Returns the list itself, not a copy, so a caller that changes it changes the palette.
		/// </summary>
		public List<Color> Colors
		{
			get { return m_colors; }
		}

		public byte Alpha
		{
			get { return m_alpha; }
			set
			{
				// Returning on an unchanged value ends the cycle when SelectedColor feeds the same
				// channel back through OnColorPropertyChanged.
				if (value == m_alpha)
				{
					return;
				}
				m_alpha = value;
				OnPropertyChanged("Alpha");
				// The other three channels are kept: with R=255, G=0 and B=0, setting Alpha to 128
				// previews the color 128,255,0,0.
				PreviewColor = Color.FromArgb(m_alpha, m_red, m_green, m_blue);
			}
		}

		public byte Red
		{
			get { return m_red; }
			set
			{
				if (value == m_red)
				{
					return;
				}
				m_red = value;
				PreviewColor = Color.FromArgb(m_alpha, m_red, m_green, m_blue);
				OnPropertyChanged("Red");
			}
		}

		public byte Green
		{
			get { return m_green; }
			set
			{
				if (value == m_green)
				{
					return;
				}
				m_green = value;
				PreviewColor = Color.FromArgb(m_alpha, m_red, m_green, m_blue);
				OnPropertyChanged("Green");
			}
		}

		public byte Blue
		{
			get { return m_blue; }
			set
			{
				if (value == m_blue)
				{
					return;
				}
				m_blue = value;
				PreviewColor = Color.FromArgb(m_alpha, m_red, m_green, m_blue);
				OnPropertyChanged("Blue");
			}
		}

		public Color PreviewColor
		{
			get { return m_previewColor; }
			set
			{
				if (value == m_previewColor)
				{
					return;
				}
				// The field is stored before HexColor is set. The hex string parses back to this
				// same color, so the nested PreviewColor call hits the equality check and returns
				// instead of recursing.
				m_previewColor = value;
				HexColor = m_previewColor.ToString();
				OnPropertyChanged("PreviewColor");
				// The channels are written to their fields, not through their setters, so
				// PreviewColor is not rebuilt; their change events are raised by hand instead.
				m_alpha = m_previewColor.A;
				m_red = m_previewColor.R;
				m_green = m_previewColor.G;
				m_blue = m_previewColor.B;
				OnPropertyChanged("Alpha");
				OnPropertyChanged("Red");
				OnPropertyChanged("Green");
				OnPropertyChanged("Blue");
				// Every preview change, swatch dragging included, also becomes the SelectedColor.
				SelectedColor = PreviewColor;
			}
		}

		public string HexColor
		{
			get { return m_hexColor; }
			set
			{
				if (value == m_hexColor)
				{
					return;
				}
				// The typed text is kept even when parsing fails, so the field shows what was
				// typed while PreviewColor keeps its last valid color. ColorConverter accepts
				// forms such as #AARRGGBB, #RRGGBB and color names.
				m_hexColor = value;
				try
				{
					PreviewColor = (Color)ColorConverter.ConvertFromString(m_hexColor);
				}
				catch
				{
				}
				OnPropertyChanged("HexColor");
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Copies the single pixel at (x, y), given in bitmap pixel coordinates, into four bytes.
		/// The image's own alpha byte is not used; the alpha slider value is applied, so sampling
		/// keeps the chosen transparency.
		/// </summary>
		private Color GetColorFromImage(int x, int y)
		{
			var bitmapSource = Image.Source as BitmapSource;
			var crop = new CroppedBitmap(bitmapSource, new Int32Rect(x, y, 1, 1));
			var color = new byte[4];
			crop.CopyPixels(color, 4,0);
			//BGR, not RGB
			return Color.FromArgb((byte)SliderAlpha.Value, color[2], color[1], color[0]);
		}

		private void OnPreviewColorMouseDown(object sender, MouseButtonEventArgs e)
		{
			SelectedColor = PreviewColor;
		}

		/// <summary>
		/// Converts a position in the Image element's layout units into bitmap pixel coordinates
		/// and clamps it inside the bitmap. For a 200-pixel-wide bitmap shown 100 units wide, X=60
		/// becomes 120, X=105 becomes 210 and then 199, and X=-3 becomes 0.
		/// </summary>
		private void TranslatePoint(ref Point point)
		{
			var bitmapSource = Image.Source as BitmapSource;
			var scaleX = bitmapSource.PixelWidth/Image.ActualWidth;
			var scaleY = bitmapSource.PixelHeight/Image.ActualHeight;

			point.X *= scaleX;
			point.Y *= scaleY;

			if (point.X < 0)
			{
				point.X = 0;
			}
			else if (point.X >= bitmapSource.PixelWidth)
			{
				point.X = bitmapSource.PixelWidth - 1;
			}
			if (point.Y < 0)
			{
				point.Y = 0;
			}
			else if (point.Y >= bitmapSource.PixelHeight)
			{
				point.Y = bitmapSource.PixelHeight - 1;
			}
		}

		private void OnSwatchMouseDown(object sender, MouseButtonEventArgs e)
		{
			m_isSwatchMouseDown = true;
			// The position is read relative to Image, the same element whose size TranslatePoint
			// scales from.
			var point = Mouse.GetPosition(Image);
			TranslatePoint(ref point);
			PreviewColor = GetColorFromImage((int)point.X, (int)point.Y);
		}

		private void OnSwatchMouseMove(object sender, MouseEventArgs e)
		{
			if (m_isSwatchMouseDown)
			{
				var point = Mouse.GetPosition(Image);
				TranslatePoint(ref point);
				PreviewColor = GetColorFromImage((int)point.X, (int)point.Y);
			}
		}

		private void OnSwatchMouseUp(object sender, MouseButtonEventArgs e)
		{
			m_isSwatchMouseDown = false;
		}

		/// <summary>
		/// Both helpers convert to System.Drawing.Color to use its hue calculation (degrees, 0 to
		/// 360) and its brightness calculation (0 to 1); neither one looks at alpha.
		/// </summary>
		internal static double GetHue(Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetHue();
		}

		internal static double GetBrightness(Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetBrightness();
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The handler is copied to a local so that an unsubscribe between the check and the call
		/// cannot leave it null. Every caller in this class passes the property name explicitly.
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
