/*
 * Code-behind for a guide control with one constructor whose context defaults to null. Whatever is
 * passed, null included, is assigned to DataContext before the XAML content is built.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for ProbeGuideView.xaml
    /// </summary>
    public partial class ProbeGuideView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public ProbeGuideView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
