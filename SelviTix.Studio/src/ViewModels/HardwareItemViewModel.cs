/*
 * Wraps one hardware device for display in a list, exposing its name, its serial and two commands.
 * A plain click shows the device's text in an info box. With Ctrl+Shift held, a device with
 * writable product info is opened for a modify dialog instead, and Serial is re-announced if the
 * dialog reports a change. A firmware-update command exists only when no module is selected and
 * the device offers an optional firmware update with its own UI; it is cleared after a successful
 * update so the view can drop it.
 */
using System.Windows.Input;
using Common.Icons;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels
{
    internal class HardwareItemViewModel : PropertyChangeHelper
    {
        public HardwareItemViewModel(IModuleController moduleController, IHardware hw)
        {
            Hardware = hw;
            OnClickCommand = new GenericManualCommand<HardwareItemViewModel>(h => OnDeviceClick(h), null);
            // While a module is selected, FirmwareUpdateCommand stays null.
            if (moduleController.SelectedModule == null && CheckFirmwareUpdate())
            {
                FirmwareUpdateCommand = new GenericManualCommand<HardwareItemViewModel>(h => OnFirmwareUpdate(h), null);
            }
        }

        public IHardware Hardware { get; }

        public string Name { get { return Hardware.Name; } }
        public string Serial { get { return Hardware.Device.LongSerial; } }

        private void OnDeviceClick(HardwareItemViewModel a)
        {
            SuiteProps.StartWaitCursor();

            if (KeyboardHelper.IsCtrlShiftDown)
            {
                var iProductInfo = Hardware.Device.GetInterface<IProductInfo>();
                if (iProductInfo != null && iProductInfo.CanWrite)
                {
                    // The device stays open only for the dialog and the helper is disposed
                    // afterwards; Serial is re-announced only if the device opened and the dialog
                    // returned true.
                    using (var op = new global::Hardware.CommonHardware.OpenDeviceHelper(Hardware.Device))
                    {
                        if (op.IsOpen && iProductInfo.ShowModifyDialog())
                            OnPropertyChanged(nameof(Serial));
                    }
                }
                else
                {
                    // Ctrl+Shift on a device without writable product info falls back to the same
                    // text display as a plain click; empty or null text shows nothing.
                    var text = Hardware.Device.GetText(true);
                    if (!string.IsNullOrEmpty(text))
                        SuiteProps.InfoMessageBox(text, null);
                }
            }
            else
            {
                var text = Hardware.Device.GetText(true);
                if (!string.IsNullOrEmpty(text))
                    SuiteProps.InfoMessageBox(text, null);
            }
        } // end private void OnDeviceClick()

        private bool CheckFirmwareUpdate()
        {
            if (Hardware?.Device == null)
                return false;
            
            var fwUpdate = Hardware.Device.GetInterface<IFirmwareUpdate>();
            if (fwUpdate == null)
            {
                return false;
            }
            // A mandatory update, or one without its own UI, returns false, so no command is
            // offered.
            return (fwUpdate.IsOptional && fwUpdate.HaveUI);
        }

        private void OnFirmwareUpdate(HardwareItemViewModel hw)
        {
            // The interface is queried again at click time, and the same two flags are rechecked
            // before UpdateUI runs.
            var fwUpdate = hw?.Hardware.Device.GetInterface<IFirmwareUpdate>();
            if (fwUpdate != null && fwUpdate.IsOptional && fwUpdate.HaveUI)
                if (fwUpdate.UpdateUI())
                {
                    // The command is cleared only after UpdateUI reports success; a false result
                    // keeps it for another try.
                    FirmwareUpdateCommand = null;
                    OnPropertyChanged(nameof(FirmwareUpdateCommand));
                }
        }

        public ICommand OnClickCommand { get; }
        public ICommand FirmwareUpdateCommand { get; private set; } = null;

    } // end internal class HardwareItemViewModel : PropertyChangeHelper
} // end namespace SelviTix.Studio.ViewModels
