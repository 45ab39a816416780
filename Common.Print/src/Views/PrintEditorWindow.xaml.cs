/*
 * Hosts the print editor window. When a PrintEditorViewModel becomes the DataContext, the window
 * restores its saved position from the print settings. On closing, it asks the view model whether
 * to cancel; if not, it stores the position back and disposes the view model. Ctrl plus the mouse
 * wheel over a page moves the zoom slider, and Enter in the zoom box sends the typed text to the
 * view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using Common.Config.Suite;
using Common.SelviTixStyle.Controls;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Structure;
using Common.Print.Views.Structure;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Common.Print.Views
{
    /// <summary>
    /// Interaction logic for PrintEditorWindow.xaml
    /// </summary>
    public partial class PrintEditorWindow : StyledWindow
    {
        public PrintEditorWindow()
            : this(null)
        {
            InitializeComponent();
        }

        public PrintEditorWindow(PrintEditorViewModel viewModel)
        {
            // The handler is attached before DataContext is assigned, so the assignment below
            // fires it and the saved position is restored at once.
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is PrintEditorViewModel printEditorVM)
                {
                    WindowsPositionHelper.RecallPosition(
                        printEditorVM.SettingsManager.GetSetting<PrintSettings>().EditorWindowPosition, this, false);
                }
            };
            DataContext = viewModel;
            InitializeComponent();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext is PrintEditorViewModel vm)
            {
                // A true result from the view model cancels the close; then the position is not
                // stored and the view model is kept alive.
                e.Cancel = vm.OnClosing();
                if (!e.Cancel)
                {
                    var printSettings = vm.SettingsManager.GetSetting<PrintSettings>();
                    // Creates an empty position object when none is saved yet, so StorePosition
                    // has a target to write into.
                    if (printSettings.EditorWindowPosition == null)
                        printSettings.EditorWindowPosition = new WindowsPosition();
                    WindowsPositionHelper.StorePosition(
                        vm.SettingsManager.GetSetting<PrintSettings>().EditorWindowPosition, this);
                    // Disposal comes last, after the view model's settings manager has been used
                    // to store the position.
                    vm.Dispose();
                }
            }
            base.OnClosing(e);
        }

        private void OnPageMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is PrintPageLayoutControl && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Each wheel event moves the slider by a fixed 0.05, whatever the size of Delta;
                // for example 1.00 becomes 1.05 on one notch up. The step happens only while
                // PageZoom is still inside the slider's range.
                if (e.Delta > 0 && (DataContext as PrintEditorViewModel).PageZoom < _zoomSlider.Maximum)
                    _zoomSlider.Value = _zoomSlider.Value + 0.05;
                else if (e.Delta < 0 && (DataContext as PrintEditorViewModel).PageZoom > _zoomSlider.Minimum)
                    _zoomSlider.Value = _zoomSlider.Value - 0.05;
            }
        }

        private void PrintEditorZoomValue_KeyDown(object sender, KeyEventArgs e)
        {
            // The typed zoom text reaches the view model only when Return is pressed, not on every
            // keystroke.
            if (e.Key == Key.Return)
            {
                if (sender is NumericTextBox zoomPage)
                    (DataContext as PrintEditorViewModel).ZoomValueDisplay = zoomPage.Text;
            }
        }
    }
}
