/*
 * Code-behind for a gain input control whose indicator size follows two size modes. UltraCompact
 * takes precedence and gives a scale of 0.5, Compact alone gives 0.75, and neither gives 1.0. Each
 * mode's change callback recomputes the scale from both flags, so the result does not depend on
 * the order they are set in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.AudBaseModule.Views
{
    public partial class InputGainControl : UserControl
    {
        private static readonly DependencyProperty IncidatorScaleProperty = DependencyProperty.Register("IndicatorScale", typeof(double), typeof(InputGainControl), new PropertyMetadata(1.0));
        private static readonly DependencyProperty HideMarkProperty = DependencyProperty.RegisterAttached("HideMark", typeof(bool), typeof(InputGainControl));
        private static readonly DependencyProperty CompactProperty = DependencyProperty.Register("Compact", typeof(bool), typeof(InputGainControl), new PropertyMetadata(OnCompactChanged));
        private static readonly DependencyProperty UltraCompactProperty = DependencyProperty.Register("UltraCompact", typeof(bool), typeof(InputGainControl), new PropertyMetadata(OnUltraCompactChanged));

        public InputGainControl()
        {
            InitializeComponent();
        }

        public InputGainControl(bool isCompact)
        {
            // Set before the XAML is loaded, so when isCompact is true the change callback has
            // already set IndicatorScale to 0.75 as the components are built; false leaves the
            // default 1.0.
            Compact = isCompact;
            InitializeComponent();
        }

        public InputGainControl(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            CalibrationPopup.IsOpen = false;
        }

        /// <summary>
        /// Written by both mode callbacks, so a value set here directly is replaced by the next
        /// change of Compact or UltraCompact.
        /// </summary>
        public double IndicatorScale
        {
            get { return (double)GetValue(IncidatorScaleProperty); }
            set { SetValue(IncidatorScaleProperty, value); }
        }

        /// <summary>
        /// Attached flag registered without metadata, so it reads false on any object where it was
        /// never set.
        /// </summary>
        public static bool GetHideMark(DependencyObject o)
        {
            return (bool)o.GetValue(HideMarkProperty);
        }

        public static void SetHideMark(DependencyObject o, bool value)
        {
            o.SetValue(HideMarkProperty, value);
        }

        private static void OnCompactChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InputGainControl igc)
            {
                // For example, Compact switching to true while UltraCompact is already true keeps
                // the scale at 0.5.
                igc.IndicatorScale = igc.UltraCompact ? 0.5 : (bool)e.NewValue ? 0.75 : 1.0;
            }
        }

        public bool Compact
        {
            get { return (bool)GetValue(CompactProperty); }
            set { SetValue(CompactProperty, value); }
        }

        private static void OnUltraCompactChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InputGainControl igc)
            {
                igc.IndicatorScale = (bool)e.NewValue ? 0.5 : igc.Compact ? 0.75 : 1.0;
            }
        }

        public bool UltraCompact
        {
            get { return (bool)GetValue(UltraCompactProperty); }
            set { SetValue(UltraCompactProperty, value); }
        }
    }
}
