/*
 * Code-behind for a meter control that builds only its XAML content. The context passed to the
 * second constructor becomes DataContext before InitializeComponent runs.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemVuMeterView.xaml
    /// </summary>
    public partial class RemVuMeterView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public RemVuMeterView()
        {
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public RemVuMeterView(object context)
        {
            // Set before the elements are created, so they inherit this context from the start.
            DataContext = context;

            InitializeComponent();
        }
    }
}
