/*
 * Code-behind for a set of icon user controls, plus IconAddon, a dependency object that holds a
 * line width, a line-width factor and a background brush for icons. TalkForwardIcon and LockedIcon
 * only load their XAML, and LockedIcon adds an IsLocked dependency property. IconAddon's values
 * can be set on an IconAddon itself or stored on other elements through its static Set/Get
 * helpers. The background default is read once from application resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace Common.Icons
{
    #region From the BasicIcon

    #region TalkForwardIcon
    /// <summary>
    /// Interaction logic for TalkForwardIcon.xaml
    /// </summary>
    public partial class TalkForwardIcon : UserControl
    {
        public TalkForwardIcon()
        {
            InitializeComponent();
        }
    }
    #endregion

    #region LockedIcon
    /// <summary>
    /// Interaction logic for LockedIcon.xaml
    /// </summary>
    public partial class LockedIcon : UserControl
    {
        /// <summary>
        /// IsLocked is a dependency property, so it can be bound or styled; it is true until
        /// something sets it.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), typeof(LockedIcon),
            new PropertyMetadata(true));

        public  bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        public LockedIcon()
        {
            InitializeComponent();
        }
    }
    #endregion



    #endregion

    #region From the Framework

    #region IconAddon
    public class IconAddon : DependencyObject
    {
        /// <summary>
        /// The line width is 3.0 when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty LineWidthProperty =
        DependencyProperty.Register("LineWidth", typeof(double), typeof(IconAddon),
        new
            PropertyMetadata(3.0));


        /// <summary>
        /// The line-width factor is 1.0 when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty LineWidthFactorProperty =
        DependencyProperty.Register("LineWidthFactor", typeof(double), typeof(IconAddon),
        new
            PropertyMetadata(1.0));


        /// <summary>
        /// The default brush is built once when the type is initialized, so every element without
        /// its own value shares that one brush, and resource changes made later do not affect it.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register
    ("BackgroundBrush",
    typeof(Brush),
    typeof(IconAddon),
    new PropertyMetadata(new SolidColorBrush(GetDefaultColor()))

    );

        /// <summary>
        /// Reads "IconBackground" from the application's first merged dictionary; with no such
        /// dictionary or key, the result is opaque (250,250,250).
        /// </summary>
        private static Color GetDefaultColor()
        {
            try
            {
                // With no current application, or a value under that key that is not a Color, this
                // line throws; the empty catch then sends control to the fallback below.
                var color = (Color?)Application.Current.Resources.MergedDictionaries.FirstOrDefault()?["IconBackground"];

                return color ?? Color.FromArgb(255, 250, 250, 250);
            }
            catch { }
            return Color.FromArgb(255,250,250,250);
        }

        public double LineWidth
        {
            get => (double)GetValue(LineWidthProperty);
            set => SetValue(LineWidthProperty, value);
        }

        public double LineWidthFactor
        {
            get => (double)GetValue(LineWidthFactorProperty);
            set => SetValue(LineWidthFactorProperty, value);
        }

        public Brush BackgroundBrush
        {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }


        /// <summary>
        /// These helpers store IconAddon-owned values on another element; for example,
        /// SetLineWidth(button, 2.0) then GetLineWidth(button) returns 2.0.
        /// </summary>
        public static void SetLineWidth(UIElement element, double value)
        {
            element.SetValue(LineWidthProperty, value);
        }

        public static double GetLineWidth(UIElement element)
        {
            return (double)element.GetValue(LineWidthProperty);
        }

        public static void SetLineWidthFactor(UIElement element, double value)
        {
            element.SetValue(LineWidthFactorProperty, value);
        }

        public static double GetLineWidthFactor(UIElement element)
        {
            return (double)element.GetValue(LineWidthFactorProperty);
        }

        /// <summary>
        /// Unlike the line-width helpers, the brush helpers accept any DependencyObject.
        /// </summary>
        public static void SetBackgroundBrush(DependencyObject element, Brush value)
        {
            element.SetValue(BackgroundBrushProperty, value);
        }
        public static Brush GetBackgroundBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(BackgroundBrushProperty);
        }
    }

    #endregion


    #endregion

}
