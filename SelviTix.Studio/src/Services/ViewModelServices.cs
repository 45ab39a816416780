using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;
using Hardware.CommonHardware;
using Hardware.HardwareManager;
using SelviTix.Studio.ViewModels;
using SelviTix.Studio.Views;
using System.Collections.Generic;
using System.Threading.Tasks;

#pragma warning disable CS0067,CS0612,CS0618

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// Answers every prompt without user interaction. Message boxes always come back as OK for OK
    /// and OKCancel buttons and as Yes for everything else, so callers always take the affirmative
    /// branch. Dialogs return Other, input boxes return false and timed message boxes return
    /// Cancel.
    /// </summary>
    internal class DialogHelperStub : IDialogHelper
    {


        /// <summary>
        /// Stored only; nothing in this class reads it back.
        /// </summary>
        public bool IsWindowed { get; set; }

        /// <summary>
        /// No view stack is kept, so there is no root view model, and PushView and PopView below
        /// change nothing.
        /// </summary>
        public IViewModel RootViewModel => null;

        public IDialogOwner DialogOwner => null;


        public void PushView(IViewModel view, bool windowed = false)
        {
        }

        public void PopView(IViewModel view = null)
        {
        }

        /// <summary>
        /// Returns Other whatever the view model, timeout or position, and leaves outRect
        /// untouched.
        /// </summary>
        public ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null, Rect? rect = null, bool modal = true, bool topmost = true, StructRef<Rect> outRect = null)
        {
            return ButtonType.Other;
        }

        public ButtonType ShowDialog(FrameworkElement view)
        {
            return ButtonType.Other;
        }

        public ButtonType ShowDialog(IDialogViewModel viewModel)
        {
            return ButtonType.Other;
        }

        /// <summary>
        /// Same answer as the other dialog methods; the modal flag has no effect.
        /// </summary>
        public ButtonType ShowEmbeddedDialog(IDialogViewModel viewModel, bool modal = true)
        {
            return ButtonType.Other;
        }

        public void HideWindow(IWindowViewModel viewModel = null)
        {
        }

        /// <summary>
        /// The callback runs on the calling thread before this method returns, so code placed after
        /// the call already sees the result's effects.
        /// </summary>
        public void ShowMessageBox(Action<MessageBoxResult> resultAction, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            // YesNoCancel and YesNo both resolve to Yes, so a confirmation prompt always confirms.
            if (messageBoxButton == MessageBoxButton.OK ||
                messageBoxButton == MessageBoxButton.OKCancel)
                resultAction(MessageBoxResult.OK);
            else
                resultAction(MessageBoxResult.Yes);
        }

        /// <summary>
        /// Picks the first button in the list. With no buttons at all, Cancel is returned.
        /// </summary>
        public ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null)
        {
            // For example, buttons [Save, Discard] yield Save's ButtonType; both a null list and
            // an empty list fall through to Cancel.
            if(buttons != null && buttons.Count > 0)
                return buttons[0].ButtonType;
            return ButtonType.Cancel;
        }

        /// <summary>
        /// The values array is not passed on; the callback always receives null as its second
        /// argument.
        /// </summary>
        public void ShowMessageBox(Action<MessageBoxResult, object[]> resultAction, object[] values, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK ||
                messageBoxButton == MessageBoxButton.OKCancel)
                resultAction(MessageBoxResult.OK, null);
            else
                resultAction(MessageBoxResult.Yes, null);
        }

        /// <summary>
        /// Same button-to-result mapping as ShowMessageBox, with the callback also invoked
        /// synchronously.
        /// </summary>
        public void ShowMessageBoxWindow(Action<MessageBoxResult> resultAction, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK ||
                messageBoxButton == MessageBoxButton.OKCancel)
                resultAction(MessageBoxResult.OK);
            else
                resultAction(MessageBoxResult.Yes);
        }

        /// <summary>
        /// As with the other values overload, the callback gets null rather than the passed values.
        /// </summary>
        public void ShowMessageBoxWindow(Action<MessageBoxResult, object[]> resultAction, object[] values, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK ||
                messageBoxButton == MessageBoxButton.OKCancel)
                resultAction(MessageBoxResult.OK, null);
            else
                resultAction(MessageBoxResult.Yes, null);
        }

        /// <summary>
        /// Returns directly: OK for OK and OKCancel, Yes for YesNo and YesNoCancel.
        /// </summary>
        public MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK ||
                messageBoxButton == MessageBoxButton.OKCancel)
                return MessageBoxResult.OK;
            return MessageBoxResult.Yes;
        }

        public Task<MessageBoxResult> ShowAsyncMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            // The task is started before it is returned, so callers await a task that is already
            // running.
            Task<MessageBoxResult> t = new Task<MessageBoxResult>(() =>
            {
                // The lambda captures messageBoxButton, so the task computes the same mapping as
                // the synchronous overloads.
                return (messageBoxButton == MessageBoxButton.OK ||
                    messageBoxButton == MessageBoxButton.OKCancel) ? MessageBoxResult.OK : MessageBoxResult.Yes;
            });
            // Start schedules the task on the current task scheduler.
            t.Start();
            return t;
        }

        public MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            // The result is computed on a started task and waited on at once, so this call blocks
            // until the task finishes.
            Task<MessageBoxResult> t = new Task<MessageBoxResult>(() =>
            {
                return (messageBoxButton == MessageBoxButton.OK ||
                    messageBoxButton == MessageBoxButton.OKCancel) ? MessageBoxResult.OK : MessageBoxResult.Yes;
            });
            t.Start();
            // Result waits for the task and returns its value: OK or Yes, following the same
            // mapping.
            return t.Result;
        }

        /// <summary>
        /// The timeout is ignored and Cancel comes back at once, so callers follow their cancel
        /// path rather than the affirmative one.
        /// </summary>
        public MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null, System.TimeSpan? timeout = null)
        {
            return MessageBoxResult.Cancel;
        }

        /// <summary>
        /// The ref text is never assigned, so the caller's string stays as it was, and false
        /// reports that no input was accepted.
        /// </summary>
        public bool ShowInputBox(ref string text, string title = null, string textTitle = null, Func<string, bool> validator = null, UIElement icon = null)
        {
            return false;
        }

        /// <summary>
        /// Nothing is ever shown, so the close, hide and bring-to-front methods below have nothing
        /// to act on.
        /// </summary>
        public void CloseMessageBox()
        {
        }

        public void CloseWindow(IWindowViewModel viewModel)
        {
        }

        public void CloseDialog(IDialogViewModel viewModel, ButtonType buttonType = ButtonType.Other)
        {
        }

        public void CloseDialog(IDialogViewModel viewModel)
        {
        }

        public void BringToFront(IWindowViewModel viewModel)
        {
        }

        /// <inheritdoc />
        public Rect GetPosition(FrameworkElement window)
        {
            // An empty Rect has zero position and zero size.
            return new Rect();
        }

        /// <inheritdoc />
        public Rect GetPosition(object viewModel)
        {
            return new Rect();
        }

        /// <inheritdoc />
        public bool IsDialogOrMessageBoxShown => false;

        /// <inheritdoc />
        public bool IsMessageBoxShown => false;

      
        /// <summary>
        /// Positions are not recorded, so GetPosition keeps returning an empty Rect after any
        /// SetPosition call.
        /// </summary>
        public void SetPosition(object viewModel, Rect rect, bool setSize = true)
        {
        }

        public void SetPosition(FrameworkElement window, Rect rect, bool setSize = true)
        {
        }

        /// <summary>
        /// Nothing is displayed, so no switch to the UI thread is needed, and the result follows
        /// the usual OK/Yes mapping.
        /// </summary>
        public MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK ||
                messageBoxButton == MessageBoxButton.OKCancel)
                return MessageBoxResult.OK;
            return MessageBoxResult.Yes;
        }

        public void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null)
        {
        }

        /// <summary>
        /// The onOpenOrClose callback is never invoked.
        /// </summary>
        public void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose)
        {
        }

        /// <summary>
        /// Both events are declared to satisfy the interface but are never raised in this class.
        /// </summary>
        public event WindowShownDelegate WindowShown;
        public event Action<bool> IsShowingDialogOrMessageBoxChanged;
        /// <summary>
        /// Reports every key press and release as not handled, whatever the key or repeat flag.
        /// </summary>
        public bool HandleKeyDown(Key key, bool repeat)
        {
            return false;
        }

        public bool HandleKeyUp(Key key)
        {
            return false;
        }
    }



    /// <summary>
    /// Supplies the base owner with one message box view model and one input box view model. The
    /// window template goes in as a lambda, so each call to it builds a new DialogWindowTemplate.
    /// </summary>
    public class DialogOwner : BaseDialogOwner
    {
        public DialogOwner()
            : base(new MessageBoxViewModel(), new InputBoxViewModel(), () => new DialogWindowTemplate())
        {
        }
    }

    /// <summary>
    /// Holds no state; each call creates its own HardwareManager from the configuration it is
    /// given.
    /// </summary>
    public static class EpromWriter
    {
        /// <summary>
        /// Returns 0 on a successful write and -1 on any failure. Showing the error box is
        /// suppressed when the flags contain 's'.
        /// </summary>
        public static int WriteEPROM(string command, IConfiguration configuration)
        {
            string deviceId = null;
            string deviceSerialNum = null;
            uint productId = 0;
            uint options = 0;
            uint features = 0;
            uint license = 0;
            uint oem = 0;
            // Declared before the try block and started as empty so the catch block can read it.
            // If the command is null, empty, or fails before the Flags key is parsed, IndexOf('s')
            // returns -1 and the error box appears.
            string flags = string.Empty;

            try
            {
                // An empty command only shows usage text and counts as success.
                if (string.IsNullOrEmpty(command))
                {
                    SuiteProps.WinMessageBox("Usage:\n\n-EPROM:\"Device=DevId, ProductId=NNN, Serial=serial, Features=NNN, License=NNN, Options=NNN, OEM=NNN, Flags=qps\"");
                    return 0;
                }

                // The using block restores the cursor when the scope is left, including after the
                // early return and after exceptions.
                using (WaitCursor waitCursor = new WaitCursor())
                {
                    deviceId = null;
                    deviceSerialNum = null;
                    productId = 0;
                    options = 0;
                    features = 0;
                    license = 0;
                    oem = 0;

                    CommandLineHelper cmdHelper = new CommandLineHelper();
                    // Both ',' and ';' separate key=value pairs. Keys are matched
                    // case-insensitively, and unknown keys are ignored.
                    cmdHelper.Separators = new char[] { ',', ';' };
                    // The callback runs once for each parsed pair. For example, "Device=X1,
                    // ProductId=12, Flags=qs" sets deviceId to X1, productId to 12 and flags to
                    // qs; options, features, license and oem stay at 0.
                    cmdHelper.Parse(command, (cmd, args) =>
                    {
                        switch (cmd.ToLower())
                        {
                            case "flags":
                                // Only the key is lowercased. The flags value is kept as given, so
                                // only a lowercase 's' suppresses the error box; "S" does not.
                                flags = args;
                                break;

                        case "device":
                            deviceId = args;
                            break;

                        case "serial":
                            deviceSerialNum = args;
                            break;

                        case "productid":
                                // A value that is missing or does not parse leaves the field at 0,
                                // because TryParse writes 0 on failure.
                                uint.TryParse(args, out productId);
                                break;

                            case "options":
                                uint.TryParse(args, out options);
                                break;

                            case "features":
                                uint.TryParse(args, out features);
                                break;

                            case "license":
                                uint.TryParse(args, out license);
                                break;

                            case "oem":
                                uint.TryParse(args, out oem);
                                break;
                        }
                        return null;
                    });

                    // Parsing has finished by this point, so this and every later exception is
                    // shown or suppressed according to the parsed flags.
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        throw new Exception("No Device specified");
                    }

                    HardwareManager manager = new HardwareManager(configuration);

                    // The device id is matched against connected devices without regard to case.
                    IHardware hw = manager.AvailableDevices.FirstOrDefault(d => deviceId.Equals(d.Id, StringComparison.InvariantCultureIgnoreCase));
                    // Null when no connected device's Id matches, including when no devices are
                    // available at all.
                    if (hw == null)
                    {
                        throw new Exception("Device " + deviceId + " not connected");
                    }

                    IProductInfo productInfo = hw.Device.GetInterface<IProductInfo>();
                    // A device that has no IProductInfo interface and one that reports CanWrite as
                    // false both fail with the same message.
                    if (productInfo == null || !productInfo.CanWrite)
                    {
                        throw new Exception("Cannot write to device EPROM");
                    }

                    // The device must be open for the write. The helper's dispose runs after the
                    // write, and also when the write throws.
                    using (var helper = new OpenDeviceHelper(hw.Device))
                    {
                        // The device could not be opened, so no write is attempted.
                        if (!helper.IsOpen)
                        {
                            throw new Exception("Cannot connect to device " + deviceId);
                        }

                        // Only the low 8 bits of ProductId are written, so a value of 300 is
                        // stored as 44.
                        productInfo.Write((byte)productId, options, features, deviceSerialNum, license, oem, flags);
                        // Returning here disposes the open helper first and then the wait cursor,
                        // before the caller gets 0.
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                // Flags is still empty if the failure happened before parsing completed, so the
                // message then always shows.
                if (flags.IndexOf('s') == -1)
                    SuiteProps.WinMessageBox(e.Message);
            }

            // Reached only through the catch block, whether or not a message was shown.
            return -1;
        }

        /// <summary>
        /// Example: "qs/Dev1:abc" gives flags "qs" and device "Dev1"; "Dev1,x" gives no flags and
        /// device "Dev1". With three or more '/'-separated parts, everything after the second part
        /// is ignored. A null command throws in Split, and since flags is still empty the error box
        /// appears.
        /// </summary>
        public static int WriteEPROM_Old(string command, IConfiguration configuration)
        {
            string flags = string.Empty;

            try
            {
                string deviceId;
                using (new WaitCursor())
                {
                    // For a form like "flags/device:..." the text before '/' supplies the flags.
                    // Otherwise the whole command is the device part, cut at the first ':' or ','.
                    string[] parts = command.Split('/');
                    if (parts.Length > 1)
                    {
                        // Unlike WriteEPROM, the flags are lowercased here, so an uppercase 'S'
                        // also suppresses the error box.
                        flags = parts[0].ToLower();
                        deviceId = parts[1].Split(':', ',')[0];
                    }
                    else
                    {
                        deviceId = command.Split(':', ',')[0];
                    }

                    // The lookup, interface check and open check from here on match WriteEPROM
                    // step for step.
                    HardwareManager manager = new HardwareManager(configuration);

                    IHardware hw = manager.AvailableDevices.FirstOrDefault(d => deviceId.Equals(d.Id, StringComparison.InvariantCultureIgnoreCase));
                    if (hw == null)
                    {
                        throw new Exception("Device " + deviceId + " not connected");
                    }

                    IProductInfo productInfo = hw.Device.GetInterface<IProductInfo>();
                    if (productInfo == null || !productInfo.CanWrite)
                    {
                        throw new Exception("Cannot write to device EPROM");
                    }

                    using (var helper = new OpenDeviceHelper(hw.Device))
                    {
                        if (!helper.IsOpen)
                        {
                            throw new Exception("Cannot connect to device " + deviceId);
                        }

                        // Only checks that the device can be found, is writable and opens; no data
                        // is written.
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                // Uses ErrorMessageBox, whereas WriteEPROM reports through WinMessageBox.
                if (flags.IndexOf('s') == -1)
                    SuiteProps.ErrorMessageBox(e.Message);
            }

            return -1;
        }
    }
#pragma warning restore CS0067,CS0612,CS0618
}
