/*
 * Code-behind for a level text control with no logic of its own beyond building its XAML content.
 * Its second constructor sets the given object as DataContext before the content is built.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemLevelTextView.xaml
    /// </summary>
    public partial class RemLevelTextView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public RemLevelTextView()
        {
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public RemLevelTextView(object context)
        {
            // Placed before InitializeComponent so bindings built there resolve against this
            // context.
            DataContext = context;

            InitializeComponent();
        }
    }
}
