using System.Windows.Controls;

namespace Modules.LsmModule.Views.Percentile
{
    public partial class PercentileView : UserControl
    {
        public PercentileView(object context)
        {
            // Set before InitializeComponent so the bindings of the XAML resolve against it.
            DataContext = context;
            InitializeComponent();
        }
    }
}
