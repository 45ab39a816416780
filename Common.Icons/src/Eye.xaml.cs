/*
 * Eye icon control whose constructor loads its markup and which exposes one bool dependency
 * property, IsClosed, for bindings, styles or triggers to set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for Eye.xaml
    /// </summary>
    public partial class Eye : UserControl
    {
        public Eye()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No metadata is given, so IsClosed defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsClosedProperty =
            DependencyProperty.Register("IsClosed", typeof(bool), typeof(Eye));

        public bool IsClosed
        {
            get { return (bool)GetValue(IsClosedProperty); }
            set { SetValue(IsClosedProperty, value); }
        }
    }
}
