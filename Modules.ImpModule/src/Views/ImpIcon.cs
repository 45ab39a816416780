using System.Windows.Controls;

namespace Modules.ImpModule.Views
{
    // The module's icon: the first commit holds no drawing of it, so it is a blank placeholder.
    public class ImpIcon : UserControl { }
}
