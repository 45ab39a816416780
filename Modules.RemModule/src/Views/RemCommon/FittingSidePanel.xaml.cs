/*
 * Code-behind for a side panel control with no logic of its own beyond building its XAML content.
 * A caller can pass a view model, which is set as DataContext before the content is built.
 */
using System.Windows.Controls;
using System.Windows;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for FittingSidePanel.xaml
    /// </summary>
    public partial class FittingSidePanel : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public FittingSidePanel()
        {
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public FittingSidePanel(object context)
        {
            // Done ahead of InitializeComponent so bindings created there see this context from
            // the start.
            DataContext = context;

            InitializeComponent();
        }
    }
}
