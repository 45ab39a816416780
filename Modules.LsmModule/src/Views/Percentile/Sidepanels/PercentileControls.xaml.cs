using System.Windows.Controls;

namespace Modules.LsmModule.Views.Percentile.Sidepanels
{
    public partial class PercentileControls : UserControl
    {
        public PercentileControls(object context)
        {
            // Set before InitializeComponent so the bindings of the XAML resolve against it.
            DataContext = context;
            InitializeComponent();
        }
    }
}
