/*
 * Code-behind for the fitting setup view; passing a context sets DataContext before
 * InitializeComponent, so the loaded XAML binds to it at once.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for fittingsetupview.xaml
    /// </summary>
    public partial class FittingSetupView : UserControl
    {
        public FittingSetupView()
        {
            InitializeComponent();
        }

        public FittingSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
