/*
 * Drives the Vo module screen. It reads VoSettings, creates the single VoTestViewModel that
 * becomes the selected test, and registers camera toggle and adjustment actions plus a video
 * capture control bound to that test. It keeps its own single-side earside controller and sets it
 * from the base controller on each activation. Saving and opening send image files to the test's
 * picture save and load, and all other files to the resolved IFileExportImport. Capture, pause,
 * delete and side-toggle commands go to the test view model, and other commands go to the base
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Common.Config.TestSettings.Vo;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Microsoft.Win32;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.VoModule.Views;
using System.IO;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Modules.VoModule.ViewModels
{
    public class VoModuleViewModel : BaseModuleViewModel
    {
        /// <summary>
        /// Starts as Undefined; Activate overwrites it on every activation.
        /// </summary>
        private readonly EarsideController m_earsideController = new EarsideController(null, Earside.Undefined);
        private readonly VoSettings m_settings;
        private readonly VoTestViewModel m_voTestViewModel;

        public VoModuleViewModel(Module module) : base(module)
        {
            m_settings = m_moduleController.SettingsManager.GetSetting<VoSettings>();

            m_voTestViewModel = new VoTestViewModel(m_moduleController, this);
            SelectedTest = m_voTestViewModel;

            // Both camera buttons share one toggle command and differ only in icon and in the
            // bound property, CanToggleCamera1 or CanToggleCamera2.
            m_actions.Add(new BaseAction(null, VoTestViewModel.ToggleCamerasCommand, new VoCamera1Icon(), null, new Binding(nameof(VoTestViewModel.CanToggleCamera1)) {Source=VoTestViewModel}));
            m_actions.Add(new BaseAction(null, VoTestViewModel.ToggleCamerasCommand, new VoCamera2Icon(), null, new Binding(nameof(VoTestViewModel.CanToggleCamera2)) { Source = VoTestViewModel }));
            // The adjustments action is tied to IsValidCamera on the test view model.
            m_extraActions.Add(new BaseAction(null, VoTestViewModel.ShowWdmPropsCommand, new VoAdjustmentsIcon(), new Binding(nameof(VoTestViewModel.IsValidCamera)) { Source = VoTestViewModel }));
            m_toolControls = new VideoCaptureControl(m_voTestViewModel);
        }

        public override IEarsideController EarsideController => m_earsideController;

        public VoSettings Settings => m_settings;

        public VoTestViewModel VoTestViewModel => m_voTestViewModel;

        public override void Activate()
        {
            // Narrows the base controller's side to one value, passing Left as the default to
            // SingleOrDefault.
            m_earsideController.Earside = base.EarsideController.Earside.SingleOrDefault(Earside.Left);

            base.Activate();
        }

        protected override void SaveToFile()
        {
            try
            {
                IFileExportImport export = SuiteProps.Resolve<IFileExportImport>();
                SaveFileDialog sfd = new SaveFileDialog
                {
                    DefaultExt = export.DefaultExtension,
                    OverwritePrompt = true,
                    AddExtension = true,
                    ValidateNames = true
                };

                // Stays null when no image is selected, which later forces the session export
                // path.
                IList<string> imageFilters = null;
                if(VoTestViewModel.SelectedImage?.DataImage?.Image != null)
                {
                    imageFilters = BitmapHelper.GetImageFileFilters(true);
                    // Image formats are offered after the export filter only when there is a
                    // selected image to save.
                    sfd.Filter = $"{export.DefaultFilter}|{string.Join("|", imageFilters)}";
                }
                else
                {
                    sfd.Filter = export.DefaultFilter ?? string.Empty;
                }

                if(!sfd.ShowDialog().GetValueOrDefault())
                {
                    return;
                }

                // Picture save is chosen when the file's extension appears, ignoring case, in any
                // image filter string; for example "x.PNG" matches a filter containing "*.png". A
                // name with no extension gives an empty string, which IndexOf finds in every
                // filter, so it also goes to picture save.
                if (imageFilters != null && imageFilters.Any(f => f.IndexOf(Path.GetExtension(sfd.FileName), StringComparison.CurrentCultureIgnoreCase) != -1))
                {
                    VoTestViewModel.SavePicture(sfd.FileName);
                }
                else
                {
                    // Any other extension exports the session built from the tests shown.
                    export.Save(
                        sfd.FileName, 
                        GetSessionBasedOnTestsShown(),
                        null);
                }
            }
            catch(Exception e)
            {
                // Any failure from the dialog, the picture save or the export is shown as an error
                // message instead of being thrown on.
                SuiteProps.ErrorMessageBox(e.Message);
            }
        }

        protected override void OpenFromFile()
        {
            try
            {
                IFileExportImport export = SuiteProps.Resolve<IFileExportImport>();
                _ = BitmapHelper.GetImageFileExtensions();
                IList<string> imageFilters = BitmapHelper.GetImageFileFilters();

                // The filter lists the export format, then each image format, then a combined
                // image entry and an all-files entry. The selected filter index is not read, so
                // the branch below depends only on the extension.
                OpenFileDialog ofd = new OpenFileDialog
                {
                    DefaultExt = export.DefaultExtension,
                    Filter = $"{export.DefaultFilter}|{string.Join("|", imageFilters)}|{Resources.File_ImageFiles}|{BitmapHelper.GetImageFileExtensions()}|{Resources.File_AllFiles} (*.*)|*",
                    CheckFileExists = true
                };

                if (!ofd.ShowDialog().GetValueOrDefault())
                {
                    return;
                }

                if (imageFilters.Any(f => f.IndexOf(Path.GetExtension(ofd.FileName), StringComparison.CurrentCultureIgnoreCase) != -1))
                {
                    // Loaded pictures get no ear side (Undefined).
                    VoTestViewModel.LoadPicture(ofd.FileName, Earside.Undefined);
                }
                else
                {
                    export.Load(
                        ofd.FileName, 
                        GetSessionBasedOnTestsShown());
                }
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }
        }

        /// <summary>
        /// Returns true for each command handled here; the base class gets all other commands.
        /// </summary>
        protected override bool CommandExecuter(Commands command)
        {
            switch(command)
            {
                case Commands.CaptureImage:
                    m_voTestViewModel.CaptureImage();
                    return true;
                case Commands.CaptureImageLeft:
                    m_voTestViewModel.CaptureImageEx(Earside.Left);
                    return true;
                case Commands.CaptureImageRight:
                    m_voTestViewModel.CaptureImageEx(Earside.Right);
                    return true;
                case Commands.PauseCamera:
                    // Each press flips the pause state.
                    m_voTestViewModel.PauseCamera = !m_voTestViewModel.PauseCamera;
                    return true;
                case Commands.DeleteImage:
                    m_voTestViewModel.DeleteImage();
                    return true;
                case Commands.ToggleEarside:
                    // Swaps Left and Right; any other side, such as Undefined, becomes Left.
                    Earside = Earside == Earside.Left ? Earside.Right : Earside.Left;
                    return true;
            }

            return base.CommandExecuter(command);
        }
    }
}
