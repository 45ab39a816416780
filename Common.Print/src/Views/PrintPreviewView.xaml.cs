/*
 * Holds the code-behind for the print preview control; its second constructor sets the given view
 * model as DataContext before the XAML is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Print.ViewModels;

namespace Common.Print.Views
{
    /// <summary>
    /// Interaction logic for PrintPreviewView.xaml
    /// </summary>
    public partial class PrintPreviewView : UserControl
    {
        public PrintPreviewView()
        {
            InitializeComponent();
        }

        public PrintPreviewView(PrintPreviewViewModel context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
