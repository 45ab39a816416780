/*
 * Eye icon control exposing two boolean flags, IsClosed and IsCrossed, as dependency properties so
 * the XAML and callers can bind to them.
 */
namespace Common.Icons
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "WPF triggers compiler warnings")]
    [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "WPF triggers compiler warnings")]
    public partial class EyeIcon : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is false and no change callback runs; any
        /// visual response to this flag lives in the XAML.
        /// </summary>
        public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register(nameof(IsClosed), typeof(bool), typeof(EyeIcon));

        /// <summary>
        /// Same as IsClosed: defaults to false with no callback.
        /// </summary>
        public static readonly DependencyProperty IsCrossedProperty = DependencyProperty.Register(nameof(IsCrossed), typeof(bool), typeof(EyeIcon));

        /// <summary>
        /// DataContext is left alone here, so it is inherited from the parent.
        /// </summary>
        public EyeIcon()
        {
            this.InitializeComponent();
        }

        public bool IsClosed
        {
            get => (bool)this.GetValue(IsClosedProperty);
            set => this.SetValue(IsClosedProperty, value);
        }

        public bool IsCrossed
        {
            get => (bool)this.GetValue(IsCrossedProperty);
            set => this.SetValue(IsCrossedProperty, value);
        }
    }
}
