/*
 * Builds the calibration notice for a transducer. The constructor reads the calibration settings
 * and sets the dialog title and icon. Assigning Transducer uses the transducer's last calibration
 * and the configured periods to decide whether it was never calibrated, is close to expiry or has
 * expired, then sets Message and extends Title to match. OpenWebPageCommand opens the calibrator
 * homepage from the same settings, and GenerateView gives the dialog its view bound to this
 * instance.
 */
using Seldavex.MvvmTools.Commands;
using Modules.AudBaseModule.Views;
using System;
using System.Windows;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Common.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Collections;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Converters;
using Common.Interfaces.Enums;
using Common.Icons;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Extensions;
using Common.Config.TestSettings.Common;

namespace Modules.AudBaseModule.ViewModels
{
    public class CalibrationMessageDialogViewModel : BaseDialogViewModel
    {
        private readonly CalibrationSettings m_settings;
        private ITransducer m_transducer;
        private string m_message;
        private bool m_showInfo;

        public CalibrationMessageDialogViewModel(CalibrationSettings settings)
        {
            m_settings = settings;
            OpenWebPageCommand = new ManualCommand(OpenWebPage);
            // Contact info is shown when at least one of address, homepage or phone number is
            // non-null, and an empty string still counts as present.
            m_showInfo = m_settings.CalibratorAddress != null || m_settings.CalibratorHomepage != null || m_settings.CalibratorPhoneNumber != null;

            m_title = Common.Localization.Properties.Resources.Calibration;
            m_icon = new CalibrationIcon();
        }

        private void OpenWebPage()
        {
            var value = m_settings.CalibratorHomepage;
            System.Diagnostics.Process.Start(value.StartsWith("http", true, null) ? value : "http://" + value);
        }

        public CalibrationSettings Settings
        {
            get { return m_settings; }
        }

        public ITransducer Transducer
        {
            get { return m_transducer;}
            set
            {
                // An equal reference returns early, so assigning the same transducer again neither
                // rebuilds the message nor appends to Title a second time.
                if (value == m_transducer) return;
                m_transducer = value;

                var calibration = m_transducer.Calibration;
                if (!calibration.IsCalibrated())
                    Message = Common.Localization.Properties.Resources.Transducer_Never_Calibrated + ": " + Transducer.LongLocalName;
                else
                {
                    // The due date is the calibration day plus CalibrationPeriod months, so a
                    // 12-month period puts it a year after that day. The time of day is dropped,
                    // so the comparisons below work in whole days.
                    var calDate = calibration.GetTime().Date.AddMonths(m_settings.CalibrationPeriod);
                    if (DateTime.Now.Date < calDate)
                    {
                        // Not expired

                        var message = string.Empty;
                        // Warns when the due date falls before today plus CalibrationWarningPeriod
                        // days: with a 30-day warning period and 20 days left, the due date is
                        // earlier than that limit. With more days left than the warning period, no
                        // message is set.
                        if (calDate.CompareTo(DateTime.Now.Date.AddDays(m_settings.CalibrationWarningPeriod)) < 0)
                        {
                            // Expiring within specified warning period.
                            Title += " - " + Common.Localization.Properties.Resources.Warning;

                            message = Transducer.LongLocalName + " " + Common.Localization.Properties.Resources.Calibration_NeedToBeCalibratedBeforeDate.Trim() + " " + calDate.ToLongDateString();
                            if (m_settings.DenyExpired)
                                message += "\n\n" + Common.Localization.Properties.Resources.Calibration_DisabledAfterExpiration;

                            Message = message;
                        }
                    }
                    else
                    {
                        // Expired
                        Title += " - " + Common.Localization.Properties.Resources.Expired;

                        // With DenyExpired on and the grace period not yet over, the message gives
                        // the days that remain: a due date 4 days ago and a 14-day grace period
                        // gives 10. After the grace period, or with DenyExpired off, the plain
                        // overdue text is used.
                        if (m_settings.DenyExpired && DateTime.Now.Date < calDate.AddDays(m_settings.DenyExpiredGracePeriod))
                        {
                            Message = string.Format(Common.Localization.Properties.Resources.Calibration_ExpiredWillBeDeniedFmt,
                              Transducer.LongLocalName, (calDate.AddDays(m_settings.DenyExpiredGracePeriod) - DateTime.Now.Date).TotalDays);
                        }
                        else
                            Message = Transducer.LongLocalName + " " + Common.Localization.Properties.Resources.Calibration_ShouldHaveBeenCalibratedBeforeDate.Trim() + " " + calDate.ToLongDateString();
                    }
                }

                OnPropertyChanged("Transducer");
            }
        }    

        public string Message
        {
            get { return m_message; }
            set { SetProperty(value, ref m_message); }
        }  

        public bool ShowInfo
        {
            get { return m_showInfo; }
            set { SetProperty(value, ref m_showInfo); }
        }

        public ICommand OpenWebPageCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new CalibrationMessageDialogView(this);
        }
    }
}
