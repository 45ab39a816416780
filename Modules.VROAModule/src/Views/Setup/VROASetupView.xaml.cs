using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

using Common.SuiteTools;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// Interaction logic for VROASetupView.xaml
    /// </summary>
    public partial class VROASetupView : UserControl
    {
        public VROASetupView()
        {
            InitializeComponent();
        }

        public VROASetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        /// <summary>
        /// Handled = true blocks the typed text, so input containing non-digits is blocked and
        /// digit input is blocked only when it parses to 1025..65534.
        /// </summary>
        internal void PortValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
                return;
            }

            // Each keystroke is checked alone, so a single digit never exceeds 1024 and is always
            // accepted.
            e.Handled = int.TryParse(e.Text, out int value) && value > 1024 && value < 65535;
        }
    }
}
