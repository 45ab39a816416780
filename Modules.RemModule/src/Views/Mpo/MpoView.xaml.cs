/*
 * Code-behind for a user control that only builds its XAML content; the second constructor sets
 * DataContext first, so the elements are created under that context.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Mpo
{
    public partial class MpoView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public MpoView()
        {
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public MpoView(object context)
        {
            // Setting the context before InitializeComponent lets the new elements inherit it from
            // the start rather than getting it afterwards.
            DataContext = context;

            InitializeComponent();
        }
    }
}
