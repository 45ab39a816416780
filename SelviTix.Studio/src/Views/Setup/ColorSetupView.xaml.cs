/*
 * Colour theme page: DataContext is set before InitializeComponent, so the XAML bindings resolve
 * against it at once.
 */
using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// The colour theme.
    /// </summary>
    public partial class ColorSetupView : UserControl
    {
        public ColorSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
