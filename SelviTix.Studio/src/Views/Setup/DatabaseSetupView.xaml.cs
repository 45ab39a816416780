/*
 * Code-behind for the database setup view; the context constructor sets DataContext before
 * InitializeComponent, so the elements are created with it already in place.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// Interaction logic for DatabaseSetupView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Builder generated code")]
    public partial class DatabaseSetupView : UserControl
    {
        public DatabaseSetupView()
        {
            InitializeComponent();
        }

        public DatabaseSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    } // end public partial class DatabaseSetupView
} // SelviTix.Studio.Views.Setup
