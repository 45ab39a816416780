/*
 * Code-behind for a user control; its second constructor sets DataContext before
 * InitializeComponent, so bindings see the context from the start.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Aud.ACT;

/// <summary>
/// Interaction logic for ActGraph.xaml
/// </summary>
public partial class ActGraph : UserControl
{
    public ActGraph()
    {
        InitializeComponent();
    }

    public ActGraph(object context)
    {
        DataContext = context;

        InitializeComponent();
    }
}
