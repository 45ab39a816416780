/*
 * Shows a CalibrationSettings object that the dialog edits directly. OnInitDialog takes a clone as
 * a snapshot, and Cancel passes that snapshot back into the edited object through JsonTools.Copy.
 * OK saves through the settings manager only for a calibrator, so for anyone else OK closes
 * without saving. The buttons are rebuilt whenever IsCalibrator changes: OK always, Cancel only
 * for a calibrator.
 */
using System.Windows;

using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

using Common.Config.Suite;
using Common.SuiteTools;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Shows who calibrates the audiometer and how often. Opened by the calibrator (from the
    /// transducer selection) the details can be edited: OK saves them and Cancel restores them.
    /// </summary>
    public class CalibrationInfoViewModel : BaseDialogViewModel
    {
        readonly CalibrationSettings m_calibrationSettings;
        /// <summary>
        /// Set by OnInitDialog, so Cancel depends on that having run first.
        /// </summary>
        CalibrationSettings m_saved;
        bool m_isCalibrator;

        public CalibrationInfoViewModel(CalibrationSettings calibrationSettings)
        {
            m_calibrationSettings = calibrationSettings;
            Title = SuiteProps.ResourceString("Calibration");
            UpdateButtons();
        }

        public CalibrationSettings CalibrationSettings => m_calibrationSettings;

        public bool IsCalibrator
        {
            get => m_isCalibrator;
            set
            {
                if (SetProperty(value, ref m_isCalibrator))
                {
                    UpdateButtons();
                }
            }
        }

        void UpdateButtons()
        {
            Buttons.Clear();
            AddButton(ButtonType.OK);
            if (m_isCalibrator)
            {
                AddButton(ButtonType.Cancel);
            }
            // Tells the dialog the button list changed after it was rebuilt.
            ButtonsUpdated();
        }

        protected override bool OnInitDialog()
        {
            // The clone must be taken before any edit, because the view edits the shared settings
            // object itself.
            m_saved = (CalibrationSettings)m_calibrationSettings.Clone();
            return true;
        }

        protected override bool OnOK()
        {
            if (m_isCalibrator)
            {
                SuiteProps.Configuration.SettingsManager.SaveSetting(m_calibrationSettings);
            }
            return true;
        }

        protected override void OnCancel()
        {
            JsonTools.Copy(m_saved, m_calibrationSettings);
        }

        protected override FrameworkElement GenerateView()
        {
            return new Views.CalibrationInfoView(this);
        }
    }
}
