/*
 * Code-behind for an icon control that exposes a bindable IsLinked flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for LinkedIcon.xaml
    /// </summary>
    public partial class LinkedIcon : UserControl
    {
        public bool IsLinked
        {
            get => (bool)GetValue(IsLinkedProperty);
            set => SetValue(IsLinkedProperty, value);
        }

        /// <summary>
        /// The default is true, so the icon counts as linked until a binding or setter changes it.
        /// </summary>
        public static readonly DependencyProperty IsLinkedProperty = DependencyProperty.Register(
            nameof(IsLinked), typeof(bool), typeof(LinkedIcon), new PropertyMetadata(true));

        public LinkedIcon()
        {
            InitializeComponent();
        }
    }
}
