using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Aud.Ablb
{
    // Symbols the loudness-balance curve places at each point; their drawings are not in the first
    // commit, so each is a blank placeholder.
    public class AblbLeftSymbol : UserControl { }
    public class AblbRightSymbol : UserControl { }
}
