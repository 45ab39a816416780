using System.Windows.Controls;

namespace Modules.VoModule.Views
{
    // Icons of the module whose drawings the first commit does not hold: each is a blank placeholder.
    public class VoDynamicIcon : UserControl { }
    public class VoCamera1Icon : UserControl { }
    public class VoCamera2Icon : UserControl { }
    public class VoAdjustmentsIcon : UserControl { }
}
