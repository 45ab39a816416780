/*
 * Microphone icon control with a bindable IsMuted flag; how the muted state is drawn is left to
 * the XAML, since no change callback is registered.
 */
namespace Common.Icons
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "WPF triggers compiler warnings")]
    [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "WPF triggers compiler warnings")]
    public partial class MicrophoneIcon : UserControl
    {
        /// <summary>
        /// No metadata is supplied, so IsMuted defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register(nameof(IsMuted), typeof(bool), typeof(MicrophoneIcon));

        public bool IsMuted
        {
            get => (bool)this.GetValue(IsMutedProperty);
            set => this.SetValue(IsMutedProperty, value);
        }

        public MicrophoneIcon()
        {
            this.InitializeComponent();
        }
    }
}
