/*
 * Code-behind for a graphs control that only builds its XAML content. The second constructor
 * assigns the given object as DataContext before InitializeComponent runs.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemGraphsView.xaml
    /// </summary>
    public partial class RemGraphsView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public RemGraphsView()
        {
            InitializeComponent();
        }
        
        //////////////////////////////////////////////////////////////////////////

        public RemGraphsView(object context)
        {
            // Set first, so the graph elements inherit this context as they are created.
            DataContext = context;

            InitializeComponent();
        }
    }
}
