/*
 * Code-behind for the about view, which can take its data context when it is built.
 */
using SelviTix.Studio.Properties;
using SelviTix.Studio.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
	/// <summary>
	/// Interaction logic for AboutView.xaml
	/// </summary>
	public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }

        public AboutView(object context)
        {
            // The context is set before InitializeComponent, so the elements it creates inherit it
            // from the start.
            DataContext = context;
            InitializeComponent();
        }
    }
}
