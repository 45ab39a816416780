using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// The modules whose settings are saved or loaded.
    /// </summary>
    public partial class SaveLoadSettingsDialogView : UserControl
    {
        public SaveLoadSettingsDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
