using System.Windows.Controls;

namespace Modules.ImpModule.Views.Tymp
{
    public partial class TympView : UserControl
    {
        public TympView(object context)
        {
            // Set before InitializeComponent so the bindings of the XAML resolve against it.
            DataContext = context;
            InitializeComponent();
        }
    }
}
