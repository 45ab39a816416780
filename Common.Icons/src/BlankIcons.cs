/*
 * Declares one empty WPF UserControl subclass for each icon name in the Common.Icons namespace.
 * None of them sets Content or overrides a member, so each instance draws nothing and has no size
 * of its own unless its container gives it one. A view that hosts one keeps the layout slot but
 * shows no picture. Renaming or removing a class breaks any code that looks the class up by that
 * name.
 */
using System.Windows.Controls;

namespace Common.Icons
{
    // Icons that the suite's parts create by class name and whose drawings the first commit does not
    // hold: each is a blank placeholder.
    public class AboutIcon : UserControl { }
    public class AutoIcon : UserControl { }
    public class BananaPhonemeIcon : UserControl { }
    public class BoxCheckedIcon : UserControl { }
    public class CalibrationIcon : UserControl { }
    public class CdIcon : UserControl { }
    public class CommonSoundsIcon : UserControl { }
    public class ComputerIcon : UserControl { }
    public class ControlsIcon : UserControl { }
    public class CouplerIcon : UserControl { }
    public class EditIcon : UserControl { }
    /// <summary>
    /// This is a separate class from EditIcon, but both are empty, so they look the same.
    /// </summary>
    public class EditIconLight : UserControl { }
    /// <summary>
    /// Error, Question, TechSupport and Warning have no Icon suffix, so a lookup by class name must
    /// use these names exactly as they stand.
    /// </summary>
    public class Error : UserControl { }
    public class FolderIcon : UserControl { }
    public class GarbageCanIcon : UserControl { }
    public class GlobalSettingsIcon : UserControl { }
    public class HlsIcon : UserControl { }
    public class LevelOfHearingLossIcon : UserControl { }
    public class MaintenanceIcon : UserControl { }
    public class ModuleIcon : UserControl { }
    public class Question : UserControl { }
    public class RemIcon : UserControl { }
    public class SCurveIcon : UserControl { }
    public class SelviTixLogo : UserControl { }
    public class SignalAnsiIcon : UserControl { }
    public class SignalBryneIcon : UserControl { }
    public class SignalChirpeIcon : UserControl { }
    public class SignalIcon : UserControl { }
    public class SignalIcraIcon : UserControl { }
    public class SignalIstsIcon : UserControl { }
    public class SignalPinkIcon : UserControl { }
    public class SignalToneSweepIcon : UserControl { }
    public class SignalWhiteIcon : UserControl { }
    public class TargetIcon : UserControl { }
    public class TechSupport : UserControl { }
    public class VoVideoIcon : UserControl { }
    public class VROAIcon : UserControl { }
    public class Warning : UserControl { }
    public class WirelessIcon : UserControl { }
    public class WordListIcon : UserControl { }
}
