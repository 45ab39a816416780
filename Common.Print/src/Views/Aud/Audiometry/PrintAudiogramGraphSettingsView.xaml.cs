/*
 * Code-behind for the audiogram graph settings view, along with an items control that wraps every
 * item in a generated container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Aud.Audiometry;

namespace Common.Print.Views.Aud.Audiometry
{
    /// <summary>
    /// Returning false makes WPF wrap every item, even one that is already a UIElement, in a
    /// generated container instead of inserting the item directly.
    /// </summary>
    public class SymbolUIElementItemsControl : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }

    /// <summary>
    /// Interaction logic for PrintAudiogramGraphSettingsView.xaml
    /// </summary>
    public partial class PrintAudiogramGraphSettingsView
    {
        public PrintAudiogramGraphSettingsView()
        {
            InitializeComponent();
        }
        public PrintAudiogramGraphSettingsView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
