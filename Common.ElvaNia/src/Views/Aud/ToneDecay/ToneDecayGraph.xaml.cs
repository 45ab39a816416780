/*
 * Code-behind for a user control whose second constructor sets DataContext before
 * InitializeComponent, so the loaded XAML sees that context from the start.
 */
using System.Windows.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using UserControl = System.Windows.Controls.UserControl;

namespace Common.ElvaNia.Module.Views.Aud.ToneDecay
{
    public partial class ToneDecayGraph : UserControl
    {
        #region Constructor & Destructor

        public ToneDecayGraph()
        {
            InitializeComponent();
        }

        public ToneDecayGraph(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        #endregion Constructor & Destructor
    }
}
