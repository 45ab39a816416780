/*
 * Code-behind for the playlist selector user control; the context constructor assigns DataContext
 * before InitializeComponent, so the markup's content is built with it in place.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for PlaylistSelectorView.xaml
    /// </summary>
    public partial class PlaylistSelectorView : UserControl
    {
        public PlaylistSelectorView()
        {
            InitializeComponent();
        }

        public PlaylistSelectorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
