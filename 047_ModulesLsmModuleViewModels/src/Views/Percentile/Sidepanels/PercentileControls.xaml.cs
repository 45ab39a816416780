using System;
using System.Linq;
using System.Windows.Controls;
using Common.ElvaNia.Module.ViewModels.Percentile;

namespace Modules.LsmModule.Views.Percentile.Sidepanels
{
    public partial class PercentileControls : UserControl
    {
        public PercentileControls(object context)
        {
            // Set before InitializeComponent so the bindings of the XAML resolve against it.
            DataContext = context;
            InitializeComponent();
            CurveTypes.ItemsSource = Enum.GetValues(typeof(PercentileCurveType)).Cast<PercentileCurveType>()
                .Where(t => t != PercentileCurveType.Undefined);
        }
    }
}
