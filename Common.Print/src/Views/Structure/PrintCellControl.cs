using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.Localization.Properties;
using Common.Print.ViewModels.Structure;

namespace Common.Print.Views.Structure
{
    /// <summary>
    /// A cell on the page canvas, its DataContext the <see cref="PrintCellVM"/>: it shows the
    /// element's content at the cell's position and size. The position is bound both ways, so the
    /// page layout moving the control (Canvas.SetLeft/SetTop) moves the cell.
    /// </summary>
    public class PrintCellControl : ContentControl
    {
        public PrintCellControl()
        {
            SetBinding(Canvas.LeftProperty, new Binding(nameof(PrintCellVM.Cell_X)) { Mode = BindingMode.TwoWay });
            SetBinding(Canvas.TopProperty, new Binding(nameof(PrintCellVM.Cell_Y)) { Mode = BindingMode.TwoWay });
            SetBinding(WidthProperty, new Binding(nameof(PrintCellVM.Width)));
            SetBinding(HeightProperty, new Binding(nameof(PrintCellVM.Height)));
            SetBinding(IsHitTestVisibleProperty, new Binding(nameof(PrintCellVM.IsHitTestVisible)));
            SetBinding(ContentProperty, new Binding(nameof(PrintCellVM.PrintElementVM) + "." + nameof(PrintCellVM.PrintElementVM.Content)));
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(CreateMenuItem(Common.Localization.Properties.Resources.Settings, nameof(PrintCellVM.SettingsCommand)));
            ContextMenu.Items.Add(CreateMenuItem(PrintModuleResources.HeaderText, nameof(PrintCellVM.FormatTextCommand)));
            ContextMenu.Items.Add(CreateMenuItem(Common.Localization.Properties.Resources.Delete, nameof(PrintCellVM.DeleteCommand)));
        }

        /// <summary>
        /// A menu entry running one of the cell's commands with the cell as its parameter; the
        /// menu takes the cell as DataContext from the control it opens on.
        /// </summary>
        private static MenuItem CreateMenuItem(string header, string command)
        {
            var item = new MenuItem { Header = header };
            item.SetBinding(MenuItem.CommandProperty, new Binding(command));
            item.SetBinding(MenuItem.CommandParameterProperty, new Binding());
            return item;
        }
    }

    /// <summary>
    /// Lays the cells out as <see cref="PrintCellControl"/>s, so each cell control is a direct
    /// child of the page canvas.
    /// </summary>
    public class PrintCellItemsControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new PrintCellControl();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is PrintCellControl;
    }
}
