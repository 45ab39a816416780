/*
 * Zoom icon control that loads its markup on construction and exposes a ZoomOut bool dependency
 * property for bindings or styles to set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for ZoomIcon.xaml
    /// </summary>
    public partial class ZoomIcon : UserControl
    {
        public ZoomIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so ZoomOut defaults to false.
        /// </summary>
        public static readonly DependencyProperty ZoomOutProperty =
            DependencyProperty.Register("ZoomOut", typeof(bool), typeof(ZoomIcon));

        public bool ZoomOut
        {
            get { return (bool)GetValue(ZoomOutProperty); }
            set { SetValue(ZoomOutProperty, value); }
        }
    }
}
