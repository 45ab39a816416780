/*
 * WPF user control whose second constructor sets the given object as data context before loading
 * its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Aud
{
    public partial class AudioSymbolsView : UserControl
    {
        public AudioSymbolsView()
        {
            InitializeComponent();
        }

        public AudioSymbolsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
