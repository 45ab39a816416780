/*
 * Plot-side icon control exposing one bindable flag, IsDual, whose visual effect is handled in the
 * XAML because the property has no change callback.
 */
namespace Common.Icons
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "WPF triggers compiler warnings")]
    [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "WPF triggers compiler warnings")]
    public partial class PlotSideIcon : UserControl
    {
        /// <summary>
        /// Defaults to false since no PropertyMetadata is supplied.
        /// </summary>
        public static readonly DependencyProperty IsDualProperty = DependencyProperty.Register(nameof(IsDual), typeof(bool), typeof(PlotSideIcon));

        public PlotSideIcon()
        {
            this.InitializeComponent();
        }

        public bool IsDual
        {
            get => (bool)this.GetValue(IsDualProperty);
            set => this.SetValue(IsDualProperty, value);
        }
    }
}
