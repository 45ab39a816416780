/*
 * Code-behind that builds the XAML legend view, optionally with a caller-supplied view model as
 * its data context.
 */
using System.Windows.Controls;

namespace Common.Print.Views.Aud.Ablb
{
    /// <summary>
    /// Interaction logic for PrintAblbLegendView.xaml
    /// </summary>
    public partial class PrintAblbLegendView
    {
        public PrintAblbLegendView()
        {
            InitializeComponent();
        }
        public PrintAblbLegendView(object viewmodel)
        {
            // Set before InitializeComponent, so elements created from the XAML inherit it as they
            // are built.
            DataContext = viewmodel;
            InitializeComponent();
        }
    }
}
