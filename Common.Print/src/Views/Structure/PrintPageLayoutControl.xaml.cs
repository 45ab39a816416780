/*
 * Defines a control for one page layout that forwards left-button press, release, mouse movement
 * and content size changes to its PrintPageLayoutVM. A page made static through the constructor
 * ignores mouse input and gets no drag handlers. Content size changes are forwarded in every case.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.Print.ViewModels.Structure;

namespace Common.Print.Views.Structure
{
    /// <summary>
    /// Interaction logic for PrintPageLayoutControl.xaml
    /// </summary>
    public partial class PrintPageLayoutControl : UserControl
    {
        /// <summary>
        /// This stays false with the parameterless constructor, so such a page is interactive.
        /// </summary>
        private readonly bool m_staticPage;
        public PrintPageLayoutControl()
        {
            InitializeComponent();
            DragOver += OnPrintCellControlDragOver;
            DragLeave += OnPrintCellControlDragLeave;
        }

        public PrintPageLayoutControl(PrintPageLayoutVM viewModel, bool staticPage = false)
        {
            m_staticPage = staticPage;
            DataContext = viewModel;
            InitializeComponent();
            // Static pages get no DragOver or DragLeave subscriptions.
            if (!staticPage)
            {
                DragOver += OnPrintCellControlDragOver;
                DragLeave += OnPrintCellControlDragLeave;
            }
        }

        private void OnPrintCellControlDragLeave(object sender, DragEventArgs e)
        {
        }

        private void OnPrintCellControlDragOver(object sender, DragEventArgs e)
        {
        }

        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press is forwarded only when it comes from a cell control. Release and move below
            // are forwarded whatever their source.
            if (!m_staticPage && e.Source is PrintCellControl)
            {
                (DataContext as PrintPageLayoutVM).OnLayoutMouseLeftButtonDown(sender, e);
            }
        }

        private void Layout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!m_staticPage)
            {
                (DataContext as PrintPageLayoutVM).OnLayoutMouseLeftButtonUp(sender, e);
            }
        }

        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_staticPage)
            {
                (DataContext as PrintPageLayoutVM).OnLayoutMouseMove(sender, e);
            }
        }

        private void PageContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The pattern match skips the call when DataContext is null or of another type.
            if (DataContext is PrintPageLayoutVM vm)
            {
                vm.OnPageContentSizeChanged(e);
            }
        }
    }
}
