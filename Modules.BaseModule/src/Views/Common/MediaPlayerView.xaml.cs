/*
 * Code-behind for a media player user control that adds one bindable dependency property, Compact,
 * defaulting to false; any change in appearance for the compact form has to come from whatever
 * reads this property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for MediaPlayerView.xaml
    /// </summary>
    public partial class MediaPlayerView : UserControl
    {
        public MediaPlayerView()
        {
            InitializeComponent();
        }

        public bool Compact
        {
            get { return (bool)GetValue(CompactProperty); }
            set { SetValue(CompactProperty, value); }
        }

        static readonly DependencyProperty CompactProperty = DependencyProperty.Register("Compact", typeof(bool), typeof(MediaPlayerView), new PropertyMetadata(OnCompactChanged));

        private static void OnCompactChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
