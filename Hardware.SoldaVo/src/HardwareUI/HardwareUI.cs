// Stands in for the device dialogs not in the first commit (probe pairing, firmware update): the
// windows are part of the device's own program and are not rebuilt. Nothing is shown.
using Common.Interfaces.Hardware;

namespace Hardware.HardwareUI
{
    internal static class ProbePairingViewModel
    {
        public static void Show(IRemProbeStateMonitor monitor)
        {
        }
    }

    internal static class FirmwareUpdateViewModel
    {
        /// <summary>
        /// False: no update was made.
        /// </summary>
        public static bool FirmwareUpdateDialog(IFirmwareUpdate update)
        {
            return false;
        }
    }
}
