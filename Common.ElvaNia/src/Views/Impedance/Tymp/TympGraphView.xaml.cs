/*
 * Code-behind for TympGraphView that loads its XAML content; the second constructor sets the given
 * object as DataContext before InitializeComponent runs.
 */
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Impedance.Tymp;

public partial class TympGraphView
{
    #region Constructors

    public TympGraphView()
    {
        this.InitializeComponent();
    }

    public TympGraphView( object viewModel )
    {
        this.DataContext = viewModel;
        this.InitializeComponent();
    }

    #endregion
}
