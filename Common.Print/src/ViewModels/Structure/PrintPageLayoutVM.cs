using Common.Interfaces.Enums;
using Common.Print.Data.Events;
using Common.Print.ViewModels.Structure;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Structure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.Print.ViewModels.Structure
{
    /// <summary>
    /// VM for a layout on a page.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintPageLayoutVM : SimpleBaseDataViewModel
    {
        /// <summary>
        /// Parent template the page is in.
        /// </summary>
        private PrintTemplateVM m_templateVm;

        private double m_height;
        private double m_width;
        private double m_xShape;
        private double m_yShape;
        private double m_xPrevInput;
        private double m_yPrevInput;
        private bool m_captured;
        private bool m_isPrinting;
        private bool m_isPreviewPrinting;
        private int m_pageNumber;
        private PrintCellControl m_selectedCell;
        private PrintCellVM m_selectedCellVM;
        private PrintCellVM m_highlightedCellVM;
        private bool m_isHitTestVisible = true;
        private ObservableCollection<PrintCellVM> m_cells = new ObservableCollection<PrintCellVM>();

        public PrintPageLayoutVM()
        {
            // The layout starts as having no unsaved data; only cell changes and explicit sets
            // mark it dirty afterwards.
            m_ignoreUnsavedData = true;
            // Every cell added or replaced later gets this page as its parent through this
            // handler.
            m_cells.CollectionChanged += OnCellsCollectionChanged;
        }

        /// <summary>
        /// Parent template the page is in.
        /// </summary>
        public PrintTemplateVM ParentTemplate
        {
            get => m_templateVm;
            set
            {
                if (value == m_templateVm)
                {
                    return;
                }

                if (m_templateVm != null)
                {
                    m_templateVm.PropertyChanged -= OnTemplateVmPropertyChanged;
                }

                m_templateVm = value;
                if (m_templateVm != null)
                {
                    m_templateVm.PropertyChanged += OnTemplateVmPropertyChanged;
                }

                OnPropertyChanged(nameof(ParentTemplate));
            }
        }

        /// <summary>
        /// Event that is raised when a cell has been moved to a new page of the template.
        /// </summary>
        public event EventHandler<CellPageChangedEventArgs> CellPageChanged;

        /// <summary>
        /// Event that is raised when a page content size is changed.
        /// </summary>
        public event EventHandler<SizeChangedEventArgs> PageContentSizeChanged;

        /// <inheritdoc cref="SimpleBaseDataViewModel"/>
        public override bool HasUnsavedData
        {
            // Any single dirty cell makes the whole layout dirty, even when the base flag is
            // false.
            get => base.HasUnsavedData || m_cells?.Any(c => c.HasUnsavedData) == true;
            set
            {
                // Clearing to false also clears every cell, so that a save leaves no cell
                // reporting changes; a true value is not pushed down here.
                base.HasUnsavedData = value;

                // Only false needs to be set here. Setting has unsaved data to true in the setter above sets all children to changed.
                if (!value && m_cells != null)
                {
                    foreach (var cell in m_cells)
                    {
                        cell.HasUnsavedData = value;
                    }
                }
            }
        }

        /// <inheritdoc cref="SimpleBaseDataViewModel"/>
        public override void Dispose()
        {
            if (m_templateVm != null)
            {
                m_templateVm.PropertyChanged -= OnTemplateVmPropertyChanged;
                m_templateVm = null;
            }

            if (m_cells != null)
            {
                // Unhooks before disposing and clearing the cells so that clearing does not
                // re-enter the collection handler.
                m_cells.CollectionChanged -= OnCellsCollectionChanged;
                foreach (var cell in m_cells)
                {
                    cell.Dispose();
                }

                m_cells.Clear();
                m_cells = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Gets the drop action to be performed on this page object.
        /// </summary>
        public Action<object, DragDropEffects, Point> DropAction => Drop;

        /// <summary>
        /// Destination page number to print on.
        /// </summary>
        [JsonProperty]
        public int PageNumber
        {
            get => m_pageNumber;
            set
            {
                SetProperty(value, ref m_pageNumber, nameof(PageNumber));
            }
        }

        /// <summary>
        /// Whether page number should be visible on this page.
        /// Uses either the print setting value, or the parent template value.
        /// If template value is not set, default to page count > 1.
        /// </summary>
        public bool IsPageNumberVisible
        {
            get
            {
                // Precedence is print settings, then the template flag, then the page count; with
                // no template value a single page hides its number and two or more show it.
                if (m_templateVm.PrintSettings?.ShowPageNumbers is bool settingsValue)
                {
                    return settingsValue;
                }

                if (m_templateVm.ShowPageNumbers is bool templateValue)
                {
                    return templateValue;
                }

                // With Pages null the comparison is null > 1, which is false, so the number stays
                // hidden.
                return m_templateVm.Pages?.Count > 1;
            }
        }

        /// <summary>
        /// If this page can be interacted with. Currently only used to disable mouse interactions.
        /// </summary>
        public bool IsHitTestVisible
        {
            get => m_isHitTestVisible;
            set
            {
                SetProperty(value, ref m_isHitTestVisible, nameof(IsHitTestVisible));
            }
        }

        /// <summary>
        /// Width of the layout on the page.
        /// </summary>
        public double Width
        {
            get => m_width;
            set
            {
                SetProperty(value, ref m_width, nameof(Width));
            }
        }

        /// <summary>
        /// Height of the layout on the page.
        /// </summary>
        public double Height
        {
            get => m_height;
            set
            {
                SetProperty(value, ref m_height, nameof(Height));
            }
        }

        /// <summary>
        /// Indicate if the preview is being printed in media print or putting the page to a print queue.
        /// </summary>
        public bool IsPrinting
        {
            get => m_isPrinting;
            set
            {
                // Cells are updated only when the value really changes, which avoids redundant
                // work on repeated sets.
                if (SetProperty(value, ref m_isPrinting, nameof(IsPrinting)))
                {
                    OnPropertyChanged(nameof(IsPrintingOrPreviewing));

                    foreach (var item in m_cells)
                    {
                        item.IsPrinting = value;
                    }
                }
            }
        }

        /// <summary>
        /// Indicate if the preview is being printed in the preview.
        /// </summary>
        public bool IsPreviewPrinting
        {
            get => m_isPreviewPrinting;
            set
            {
                if (SetProperty(value, ref m_isPreviewPrinting, nameof(IsPreviewPrinting)))
                {
                    OnPropertyChanged(nameof(IsPrintingOrPreviewing));

                    foreach (var item in m_cells)
                    {
                        item.IsPreviewPrinting = value;
                    }
                }
            }
        }

        /// <summary>
        /// If the preview is currently printing onto a printed enabled entity.
        /// </summary>
        public bool IsPrintingOrPreviewing => m_isPrinting || m_isPreviewPrinting;

        #region Page GroupId

        /// <summary>
        /// Get the list of GroupIds on this layout.
        /// </summary>
        /// <returns>A list of Group Ids currently selected in this layout.</returns>
        public IList<string> GroupIds()
        {
            // Returns null rather than an empty list when there are no cells; callers must check
            // for null.
            if (m_cells == null || m_cells.Count == 0)
            {
                return null;
            }

            List<string> groups = new List<string>();
            foreach (PrintCellVM cell in m_cells)
            {
                if (!string.IsNullOrEmpty(cell.GroupId))
                {
                    groups.Add(cell.GroupId);
                }
            }

            // translate it to a clean list
            return groups.Distinct().ToList();
        }
        #endregion

        /// <summary>
        /// Cells on this layout.
        /// </summary>
        [JsonProperty]
        public ObservableCollection<PrintCellVM> Cells
        {
            get => m_cells;
            private set
            {
                if (value == m_cells)
                {
                    return;
                }

                // Moves the collection-changed subscription over to the new collection, so that a
                // deserialized Cells list still assigns parents to items added later.
                if (m_cells != null)
                {
                    m_cells.CollectionChanged -= OnCellsCollectionChanged;
                }

                m_cells = value;
                if (m_cells != null)
                {
                    m_cells.CollectionChanged += OnCellsCollectionChanged;
                }

                OnPropertyChanged(nameof(Cells));
            }
        }

        /// <summary>
        /// Currently selected cell.
        /// </summary>
        public PrintCellVM SelectedCell
        {
            get => m_selectedCellVM;
            set
            {
                SetProperty(value, ref m_selectedCellVM, nameof(SelectedCell));
            }
        }

        /// <summary>
        /// Currently highlighted cell.
        /// </summary>
        public PrintCellVM HighlightedCell
        {
            get => m_highlightedCellVM;
            set
            {
                SetProperty(value, ref m_highlightedCellVM, nameof(HighlightedCell));
            }
        }

        /// <summary>
        /// Control of the currently selected cell.
        /// </summary>
        public PrintCellControl SelectedCellControl
        {
            get => m_selectedCell;
            set
            {
                SetProperty(value, ref m_selectedCell, nameof(SelectedCellControl));
            }
        }

        #region CollectionChanged
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsPrinting) || propertyName == nameof(IsPreviewPrinting))
            {
                // Force child elements to refresh
                if (IsPreviewPrinting || IsPrinting) // must do both, master raises isPrint false then raises isPreviewing true, which causes a message on the bindings to show, as during the transition they both show false.
                {
                    foreach (var printCellVm in Cells)
                    {
                        printCellVm.IsPrinting = true;
                        // Backgrounds are replaced with transparent brushes so that editor
                        // colouring never appears on the printed or previewed page.
                        printCellVm.PrintElementVM.PrintElementBackGround = new SolidColorBrush(Colors.Transparent);
                        if (printCellVm.PrintElementVM.Content is Control content)
                        {
                            content.Background = new SolidColorBrush(Colors.Transparent);
                        }
                    }
                }
                else
                {
                    foreach (var printCellVm in Cells)
                    {
                        printCellVm.IsPrinting = false;
                    }
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Method invoked on changes to the Cells collection.
        /// </summary>
        /// <param name="sender">The entity that generated this event.</param>
        /// <param name="e">Event args.</param>
        private void OnCellsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset do nothing here; removed cells keep their ParentPage reference.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // Set parents for new print cell VMs
                    if (e.NewItems != null)
                    {
                        foreach (PrintCellVM printCellvm in e.NewItems)
                        {
                            printCellvm.ParentPage = this;
                        }
                    }

                    break;
            }
        }
        #endregion
        #region Mouse Events
        public void OnLayoutMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is PrintCellControl printCell)
            {
                SelectedCellControl = printCell;
                SelectedCell = HighlightedCell = printCell.DataContext as PrintCellVM;
                // Mouse capture is taken only once per drag; m_captured is cleared again on button
                // up.
                if (!m_captured)
                {
                    m_captured = Mouse.Capture(printCell);
                }

                // The cell's canvas position and the pointer position are recorded so that mouse
                // moves apply deltas instead of absolute positions.
                m_xShape = Canvas.GetLeft(printCell);
                m_yShape = Canvas.GetTop(printCell);
                m_xPrevInput = e.GetPosition(sender as IInputElement).X;
                m_yPrevInput = e.GetPosition(sender as IInputElement).Y;
            }
        }

        public void OnLayoutMouseMove(object sender, MouseEventArgs e)
        {
            // Cells cannot be dragged while printing or previewing.
            if (IsPreviewPrinting || IsPrinting)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed && e.Source is PrintCellControl && m_captured && SelectedCellControl != null)
            {
                // The pointer and the result are both snapped, so a move only takes effect once
                // the pointer crosses a grid step. For example, shape at 20 with the pointer
                // moving from 40 to 50 gives 20 + 50 - 40 = 30 before snapping.
                double x = PrintCellVM.SnapToGrid(e.GetPosition(sender as IInputElement).X);
                double y = PrintCellVM.SnapToGrid(e.GetPosition(sender as IInputElement).Y);
                m_xShape = PrintCellVM.SnapToGrid(m_xShape + x - m_xPrevInput);
                m_yShape = PrintCellVM.SnapToGrid(m_yShape + y - m_yPrevInput);
                Canvas.SetLeft(SelectedCellControl, m_xShape);
                Canvas.SetTop(SelectedCellControl, m_yShape);
                m_xPrevInput = x;
                m_yPrevInput = y;
            }
        }

        /// <summary>
        /// Method invoked when the mouse left button is released on the layout.
        /// </summary>
        /// <param name="sender">The entity that generated this event.</param>
        /// <param name="e">Event args.</param>
        public void OnLayoutMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            if (e.Source is PrintCellControl printCell)
            {
                // Disable grabbing so that the cell can be recaptured.
                ((PrintCellVM)printCell.DataContext).IsGrabEnabled = false;
                if (SelectedCell != null)
                {
                    SelectedCell.IsGrabEnabled = false;
                }
            }

            // Capture and selection are released on every button up, even when the source is not a
            // cell.
            Mouse.Capture(null);
            SelectedCellControl = null;
            SelectedCell = null;
            m_captured = false;
        }

        public void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (e.Source is PrintCellControl printCell)
            {
                HighlightedCell = printCell.DataContext as PrintCellVM;
            }
        }

        public void OnMouseLeave(object sender, MouseEventArgs e)
        {
            HighlightedCell = null;
            // If a drag leaves the layout with a cell still captured, the selection is restored so
            // that the move can continue.
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured is PrintCellControl printCell)
            {
                SelectedCellControl = printCell;
            }
        }
        #endregion
        #region Drag/Drop
        /// <summary>
        /// Create/move a print cell.
        /// </summary>
        /// <param name="data">The data being dropped.</param>
        /// <param name="dragDropEffects">Drag controls of the operation.</param>
        /// <param name="point">Position of the drag.</param>
        private void Drop(object data, DragDropEffects dragDropEffects, Point point)
        {
            if (data is PrintElementViewModel printElement)
            {
                switch (dragDropEffects)
                {
                    case DragDropEffects.Move:
                        // If the element is already on this page, move it; otherwise it comes from another page.
                        if (Cells.Count > 0)
                        {
                            PrintCellVM sameIdentityCell = Cells.FirstOrDefault(x => x.PrintElementVM == printElement);
                            if (sameIdentityCell != null)
                            {
                                sameIdentityCell.Cell_X = PrintCellVM.SnapToGrid(point.X - (sameIdentityCell.Width / 2));
                                sameIdentityCell.Cell_Y = PrintCellVM.SnapToGrid(point.Y - (sameIdentityCell.Height / 2));
                                return;
                            }
                        }

                        // The element belongs to another page, so the template is left to handle
                        // the transfer through this event.
                        CellPageChanged?.Invoke(this, new CellPageChangedEventArgs { MovingPrintElement = printElement, CellPosition = PrintCellVM.SnapToGrid(point) });
                        break;
                    case DragDropEffects.Copy:
                        // Copy creates a new element from the type. A null result means loading
                        // failed and nothing is added.
                        var newCell = CreateCellVM(printElement.Type);
                        if (newCell != null)
                        {
                            newCell.CellPostion = PrintCellVM.SnapToGrid(point);
                            // The cell is added before OnDropped so that its parent page is
                            // already set when the element reacts.
                            Cells.Add(newCell);
                            newCell.PrintElementVM.OnDropped(newCell);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Method to create PrintCellVM from element type.
        /// </summary>
        /// <param name="elementType">The element type.</param>
        /// <returns>New instance of PrintCellVM with template default element of the type.</returns>
        private PrintCellVM CreateCellVM(Type elementType)
        {
            // Create print cell VM
            var printElementVm = Activator.CreateInstance(elementType) as PrintElementViewModel;
            PrintCellVM printCellVm = new PrintCellVM(this)
            {
                ParentPage = this,
                DeleteCommand = new Command(Delete),
            };

            // Set parent cell on element VM.
            printElementVm.ParentCell = printCellVm;

            // Load element data
            var loaded = printElementVm.Load(false);

            if (loaded)
            {
                printCellVm.PrintElementVM = printElementVm;

                // A new element copies the size of the first existing element of the same type on
                // this page.
                var currentVm = Cells.FirstOrDefault(c => c.PrintElementVM.GetType() == elementType);
                if (currentVm != null)
                {
                    printCellVm.Width = currentVm.Width;
                    printCellVm.Height = currentVm.Height;

                    printElementVm.Width = currentVm.PrintElementVM.Width;
                    printElementVm.Height = currentVm.PrintElementVM.Height;

                    // When an existing earside element is single-sided, the new one is set to the
                    // opposite side.
                    if (currentVm.PrintElementVM is PrintElementEarsideViewModel currentEarsideElement &&
                        printElementVm is PrintElementEarsideViewModel newEarsideElement &&
                        currentEarsideElement.Earside.IsSingleSide())
                    {
                        newEarsideElement.Earside = currentEarsideElement.Earside.Opposite();
                    }
                }

                return printCellVm;
            }

            // A cell whose element failed to load is disposed and never added.
            printCellVm.Dispose();
            return null;
        }
        #endregion
        #region Delete Command
        /// <summary>
        /// Method invoked when the delete command is executed.
        /// </summary>
        /// <param name="parameter">The cell to be deleted.</param>
        public void Delete(object parameter)
        {
            // First throws when the cell is not in the list, so only cells on this page may be
            // passed in.
            if (parameter is PrintCellVM cell && m_cells.Remove(m_cells.First(x => x == cell)))
            {
                HasUnsavedData = true;
            }
        }
        #endregion

        /// <summary>
        /// Calls the PageContentSizeChanged event.
        /// </summary>
        /// <param name="e">Event args of the event.</param>
        public void OnPageContentSizeChanged(SizeChangedEventArgs e)
        {
            PageContentSizeChanged?.Invoke(this, e);
            // The template's page data receives the content size only while a template is
            // attached; the event is raised either way.
            if (m_templateVm != null)
            {
                m_templateVm.PageData.PageContentSize = e.NewSize;
            }
        }

        private void OnTemplateVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ShowPageNumbers is watched here, so changes to print settings or to the page
            // count do not refresh IsPageNumberVisible.
            if (e.PropertyName == nameof(PrintTemplateVM.ShowPageNumbers))
            {
                OnPropertyChanged(nameof(IsPageNumberVisible));
            }
        }

        /// <summary>
        /// Reloads all element VMs.
        /// </summary>
        /// <returns>True on success.</returns>
        public bool ReloadInformation()
        {
            // Load results are ignored, so this method always returns true.
            foreach (PrintCellVM cell in Cells)
            {
                cell.PrintElementVM.Load(false);
            }

            return true;
        }
    }
}
