using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Aud.Stenger
{
    // Symbols the Stenger curve places at each point; their drawings are not in the first commit, so
    // each is a blank placeholder.
    public class StengerBothSymbol : UserControl { }
    public class StengerLeftSymbol : UserControl { }
    public class StengerRightSymbol : UserControl { }
    public class StengerPositiveSymbol : UserControl { }
    public class StengerNegativeSymbol : UserControl { }
}
