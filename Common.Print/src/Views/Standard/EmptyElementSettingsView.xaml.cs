using System.Windows.Controls;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// Settings view of an element that has no settings of its own.
    /// </summary>
    public partial class EmptyElementSettingsView : UserControl
    {
        public EmptyElementSettingsView()
        {
            InitializeComponent();
        }

        public EmptyElementSettingsView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
