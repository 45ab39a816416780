/*
 * Speaker icon control that loads its markup on construction and exposes an IsMuted bool
 * dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for SpeakerIcon.xaml
    /// </summary>
    public partial class SpeakerIcon : UserControl
    {
        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register("IsMuted", typeof(bool), typeof(SpeakerIcon));

        /// <summary>
        /// Bindings and XAML write the dependency property directly and skip this setter, so logic
        /// added here would not run for them.
        /// </summary>
        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public SpeakerIcon()
        {
            InitializeComponent();
        }
    }
}
