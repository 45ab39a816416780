/*
 * Light bulb icon control that fills its inner bulb shape with a colour while IsOn is true and
 * leaves it transparent otherwise, driven by a change callback on IsOn.
 */
namespace Common.Icons
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for LightBulbIcon.xaml
    /// </summary>
    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "WPF triggers compiler warnings")]
    [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "WPF triggers compiler warnings")]
    public partial class LightBulbIcon : UserControl
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(LightBulbIcon), new PropertyMetadata(false, IsOnChangedCallback));

        /// <summary>
        /// Default is yellow at alpha 0x55, roughly one third opaque, so the lit bulb stays
        /// translucent.
        /// </summary>
        public static readonly DependencyProperty IsOnColorProperty = DependencyProperty.Register(nameof(IsOnColor), typeof(Color), typeof(LightBulbIcon), new PropertyMetadata(Color.FromArgb(0x55, 0xFF, 0xFF, 0x00)));

        public LightBulbIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs only when IsOn changes, so IsOnColor is read at that moment; changing the colour
        /// while already on keeps the old brush until IsOn toggles.
        /// </summary>
        private static void IsOnChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is LightBulbIcon sample))
            {
                return;
            }

            // Each switch-on builds a fresh brush from the current colour, e.g. the default gives
            // #55FFFF00; switching off uses the shared transparent brush.
            sample.InsideBulb.Fill = sample.IsOn ? new SolidColorBrush(sample.IsOnColor) : Brushes.Transparent;
        }

        public bool IsOn
        {
            get => (bool)this.GetValue(IsOnProperty);
            set => this.SetValue(IsOnProperty, value);
        }

        public Color IsOnColor
        {
            get => (Color)this.GetValue(IsOnColorProperty);
            set => this.SetValue(IsOnColorProperty, value);
        }
    }
}
