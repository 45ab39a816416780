/*
 * Code-behind for PercentileGraphView that loads its XAML content; the second constructor sets the
 * given context as DataContext before InitializeComponent runs.
 */
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Percentile {
    public partial class PercentileGraphView
    {
        public PercentileGraphView()
        {
            this.InitializeComponent();
        }

        public PercentileGraphView( object context)
        {
            this.DataContext = context;
            this.InitializeComponent();
        }
    }
}
