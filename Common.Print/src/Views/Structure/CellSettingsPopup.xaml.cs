/*
 * Defines a popup whose PrintCell dependency property carries the PrintCellVM of the cell being
 * edited, so XAML can bind the cell into the popup.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Common.Print.ViewModels.Structure;

namespace Common.Print.Views.Structure
{
    /// <summary>
    /// Interaction logic for CellSettingsPopup.xaml
    /// </summary>
    public partial class CellSettingsPopup : Popup
    {
        /// <summary>
        /// No metadata is supplied, so the value stays null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty PrintCellProperty =
                DependencyProperty.Register("PrintCell", typeof(PrintCellVM), typeof(Popup));

        public PrintCellVM PrintCell
        {
            get { return (PrintCellVM)GetValue(PrintCellProperty); }
            set { SetValue(PrintCellProperty, value); }
        }

        public CellSettingsPopup()
            : base()
        {
            InitializeComponent();
        }
    }
}
