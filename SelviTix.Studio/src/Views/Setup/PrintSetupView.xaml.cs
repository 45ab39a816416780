/*
 * Code-behind for the print setup view; the second constructor assigns DataContext before
 * InitializeComponent, so the elements are created with it already set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Builder generated code")]
    public partial class PrintSetupView : UserControl
    {

        public PrintSetupView()
        {
            InitializeComponent();
        }

        public PrintSetupView(object dataContext)
        {
            DataContext = dataContext;
            InitializeComponent();
        }

    } // end public partial class PrintSetupView
} // end namespace SelviTix.Studio.Views.Setup
