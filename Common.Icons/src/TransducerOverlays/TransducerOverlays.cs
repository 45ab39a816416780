using System.Windows.Controls;

namespace Common.Icons.TransducerOverlays
{
    // The overlay icons shown for a transducer type (TransducerTypeToIconValueConverter); the first
    // commit does not hold their drawings: each is a blank placeholder.
    public class Bone : UserControl { }
    public class Headset : UserControl { }
    public class Inserts : UserControl { }
    public class Speaker : UserControl { }
}
