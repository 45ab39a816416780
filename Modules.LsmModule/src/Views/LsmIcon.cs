using System.Windows.Controls;

namespace Modules.LsmModule.Views
{
    // The module's icon: the first commit holds no drawing of it, so it is a blank placeholder.
    public class LsmIcon : UserControl { }
}
