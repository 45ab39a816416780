using System.Windows;
using System.Windows.Controls;

namespace Common.SelviTixStyle.Controls
{
    /// <summary>
    /// A busy indicator laid over a view: shown while IsActive, with a progress bar when
    /// HasProgressBar, running (indeterminate) unless IsDetermined. It takes no input, so the
    /// view under it stays usable. Its look is in Themes/Generic.xaml.
    /// </summary>
    public class SeldavexBusyOverlay : Control
    {
        static SeldavexBusyOverlay()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SeldavexBusyOverlay), new FrameworkPropertyMetadata(typeof(SeldavexBusyOverlay)));
        }

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(SeldavexBusyOverlay));

        public static readonly DependencyProperty HasProgressBarProperty =
            DependencyProperty.Register(nameof(HasProgressBar), typeof(bool), typeof(SeldavexBusyOverlay));

        public static readonly DependencyProperty IsDeterminedProperty =
            DependencyProperty.Register(nameof(IsDetermined), typeof(bool), typeof(SeldavexBusyOverlay));

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public bool HasProgressBar
        {
            get => (bool)GetValue(HasProgressBarProperty);
            set => SetValue(HasProgressBarProperty, value);
        }

        public bool IsDetermined
        {
            get => (bool)GetValue(IsDeterminedProperty);
            set => SetValue(IsDeterminedProperty, value);
        }
    }
}
