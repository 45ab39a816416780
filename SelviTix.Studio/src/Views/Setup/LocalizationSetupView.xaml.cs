using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// Interaction logic for LocalizationSetupView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Builder generated code")]
    public partial class LocalizationSetupView : UserControl
    {
        public LocalizationSetupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overload used when the caller already holds the view model for this setup page.
        /// </summary>
        public LocalizationSetupView(object context)
        {
            // Set before InitializeComponent so XAML bindings see the supplied context from the
            // start instead of rebinding after load.
            DataContext = context;
            InitializeComponent();
        }
    } // end public partial class LocalizationSetupView
} // end namespace SelviTix.Studio.Views.Setup
