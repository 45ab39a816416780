/*
 * Code-behind for VngStatGraphView that loads its XAML content; the second constructor sets the
 * given object as DataContext before InitializeComponent runs.
 */
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Vng
{
    public partial class VngStatGraphView
    {
        public VngStatGraphView()
        {
            this.InitializeComponent();
        }

        public VngStatGraphView( object viewModel )
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }
    }
}
