using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for SidePanelSelectorControl.xaml
    /// </summary>
    public partial class SidePanelSelectorControl : UserControl
    {
        public SidePanelSelectorControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// An item selector that mimics tabs
    /// Similar to TabControl except the tab headers does not change or shown as tabs
    /// </summary>
    class SidePanelSelectorListView: ListView 
    {
        /// <summary>
        /// Every generated container is a SidePanelListViewItem, so the custom mouse handling
        /// applies to all items.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SidePanelListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is SidePanelListViewItem;
        }
    }

    /// <summary>
    /// Item that ignores mouse enter and therefore mouse capture
    /// </summary>
    class SidePanelListViewItem : ListViewItem
    {
        /// <summary>
        /// Ignore mouse enter to prevent the mouse capturing
        /// we need the MouseDown event for the parent tabsheet 
        /// to do his job 
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
        }

        /// <summary>
        /// On left mouse button, release the mouse capture to 
        /// enable the parent to deselect the tab
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The base handler runs first so the selection still happens. Capture is then released
            // so the parent receives the following mouse events and can deselect.
            base.OnMouseLeftButtonDown(e);
            (ItemsControl.ItemsControlFromItemContainer(this) as Selector)?.ReleaseMouseCapture();
        }
    }
}
