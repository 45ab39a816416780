/*
 * Code-behind for the ABLB view; the second constructor sets DataContext before
 * InitializeComponent so bindings resolve against the supplied context.
 */
using System.Windows.Controls;

namespace Modules.AudModule.Views.Ablb
{
    /// <summary>
    /// Interaction logic for AblbView.xaml
    /// </summary>
    public partial class AblbView : UserControl
    {
    #region Public

        public AblbView()
        {
            InitializeComponent();
        }

        public AblbView(object context)
        {
            DataContext = context;

            InitializeComponent();
        }

        #endregion
    }
}
