/*
 * Styled main window that passes every window message to the base handler and, when the message
 * number is 0x007E, raises DisplayChanged after that handling.
 */
using Common.SelviTixStyle.Controls;
using System;

namespace SelviTix.VRAClient.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    internal partial class MainWindow : StyledWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public MainWindow(Object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public event Action DisplayChanged;

        protected override IntPtr WinProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The base result is returned unchanged; raising the event never alters handled.
            IntPtr returnVal = base.WinProc(hWnd, msg, wParam, lParam, ref handled);
            if (msg == 0x007E)
            {
                DisplayChanged?.Invoke();
            }
            return returnVal;
        }
    }
}
