/*
 * Lets the user pick a speech material in a dialog, holding the pick in SelectedSpeechMaterial
 * until Apply copies it to the shared SpeechMaterialViewModel. That view model creates this dialog
 * and seeds SelectedSpeechMaterial before showing it. Refresh reloads the materials through the
 * shared view model and then mirrors the selection it settled on. Close handles Apply and Refresh
 * itself and passes every other button to the base close.
 */
using Common.Icons;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudBaseModule.Views;
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Common.Localization.Properties;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// Dialog for choosing the speech material; the choice only reaches the shared view model when
    /// applied.
    /// </summary>
    public class SpeechMaterialSelectorViewModel : BaseDialogViewModel
    {
        private readonly SpeechMaterialViewModel m_speechMaterialViewModel;
        private ISpeechMaterial m_selectedSpeechMaterial;

        public SpeechMaterialSelectorViewModel(SpeechMaterialViewModel speechMaterialViewModel)
        {
            m_speechMaterialViewModel = speechMaterialViewModel;
            // Only Apply and Cancel are offered as buttons, though Close still handles Refresh
            // when called with it.
            m_buttons = new List<DialogButton>
            {
                new DialogButton(ButtonType.Apply),
                new DialogButton(ButtonType.Cancel)
            };

            m_title = Resources.SpeechMaterials_Title;
            m_icon = new CdIcon();
        }

        protected override FrameworkElement GenerateView()
        {
            // The view binds to this dialog directly as its data context.
            return new SpeechMaterialSelectorView {DataContext = this};
        }

        public ISpeechMaterial SelectedSpeechMaterial
        {
            get { return m_selectedSpeechMaterial; }
            set { SetProperty(value, ref m_selectedSpeechMaterial); }
        }

        public void Refresh()
        {
            m_speechMaterialViewModel.Refresh();
            // Copies back whatever the shared view model selected after reloading, which may be
            // the first material if the remembered one is gone.
            SelectedSpeechMaterial = m_speechMaterialViewModel.SelectedSpeechMaterial;
        }

        public override void Close(ButtonType buttonType = ButtonType.None)
        {
            switch (buttonType)
            {
                case ButtonType.Apply:
                    try
                    {
                        // The setter throws when the material's schema is newer than supported;
                        // the dialog then stays open with a warning.
                        m_speechMaterialViewModel.SelectedSpeechMaterial = m_selectedSpeechMaterial;
                    }
                    catch (Exception ex)
                    {
                        SuiteProps.WarningMessageBox(ex.Message);
                        return;
                    }
                    break;
                // Refresh reloads the materials and keeps the dialog open instead of closing it.
                case ButtonType.Refresh:
                    Refresh();
                    return;
            }
            // Reached after a successful Apply, or for Cancel and any other button, which close
            // without changing the shared selection.
            base.Close(buttonType);
        }

        /// <summary>
        /// A new command is built on each read; it applies the current pick the same way as the
        /// Apply button.
        /// </summary>
        public ICommand SelectAndCloseCommand => new Command(() => Close(ButtonType.Apply));

        public SpeechMaterialViewModel SpeechMaterialViewModel => m_speechMaterialViewModel;
    }
}
