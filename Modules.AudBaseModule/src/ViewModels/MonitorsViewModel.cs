/*
 * The monitor settings hold every switch and level, and the dialog's properties only read and
 * write them. The constructor copies all six settings onto the hardware monitor, then subscribes
 * to the settings. From then on each settings change is forwarded to the monitor and announced
 * again under the dialog's own property name. Without a monitor the dialog still edits the
 * settings, but no level is offered and the ranges are null. Which level sliders appear depends on
 * the monitor's capability flags and on MonoLevelControl.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Modules.AudBaseModule.Views;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// The operator's monitor dialog: switches and levels for listening to signal, masking and
    /// talk back. The monitor settings hold the values; every change of them, from this dialog or
    /// from a test, goes on to the hardware monitor.
    /// </summary>
    public class MonitorsViewModel : BaseDialogViewModel
    {
        private readonly MonitorSettings m_monitorSettings;
        private readonly IHardwareMonitor m_monitor;
        private bool m_monoLevelControl;

        public MonitorsViewModel(MonitorSettings monitorSettings, IHardwareMonitor monitor)
        {
            m_monitorSettings = monitorSettings;
            m_monitor = monitor;
            m_title = Resources.ShowMonitorSettings;

            if (m_monitor != null)
            {
                // The six initial values are written within one SuspendUpdate scope, which is
                // disposed when the block ends, before any settings event is handled here.
                using (new SuspendUpdate(m_monitor))
                {
                    m_monitor.IsSignalEnabled = m_monitorSettings.IsMonitoringSignal;
                    m_monitor.SignalLevel = m_monitorSettings.SignalLevel;
                    m_monitor.IsMaskingEnabled = m_monitorSettings.IsMonitoringMasking;
                    m_monitor.MaskingLevel = m_monitorSettings.MaskingLevel;
                    m_monitor.IsTalkBackEnabled = m_monitorSettings.IsMonitoringTalkBack;
                    m_monitor.TalkBackLevel = m_monitorSettings.TalkBackLevel;
                }
            }

            // Subscribed only after the initial copy, so the monitor starts from the settings and
            // every later change follows.
            m_monitorSettings.PropertyChanged += OnMonitorSettingsPropertyChanged;
        }

        public MonitorSettings MonitorSettings => m_monitorSettings;
        public IHardwareMonitor Monitor => m_monitor;

        /// <summary>
        /// True when the capabilities share any bit with caps. For example, Capabilities holding
        /// only HaveSignalLevel gives HaveSignalLevel true and both other levels false. Always
        /// false with no monitor.
        /// </summary>
        private bool Has(MonitorCaps caps) => m_monitor != null && (m_monitor.Capabilities & caps) != 0;

        public bool HaveSignalLevel => Has(MonitorCaps.HaveSignalLevel);
        /// <summary>
        /// Mono control hides the masking and talk back levels, never the signal level.
        /// </summary>
        public bool HaveMaskingLevel => Has(MonitorCaps.HaveMaskingLevel) && !m_monoLevelControl;
        public bool HaveTalkBackLevel => Has(MonitorCaps.HaveTalkBackLevel) && !m_monoLevelControl;

        /// <summary>
        /// While set, the dialog offers the signal level alone (a test that presents one signal
        /// to both monitor sides uses it).
        /// </summary>
        public bool MonoLevelControl
        {
            get => m_monoLevelControl;
            set
            {
                // Both flags read m_monoLevelControl, so the view is told to read them again
                // whenever SetProperty reports a change.
                if (SetProperty(value, ref m_monoLevelControl))
                {
                    OnPropertyChanged(nameof(HaveMaskingLevel));
                    OnPropertyChanged(nameof(HaveTalkBackLevel));
                }
            }
        }

        /// <summary>
        /// These setters raise no notification themselves. Setting SignalLevel to 40 writes 40 into
        /// the settings, and only when the settings report that change does the handler below pass
        /// 40 to the monitor and announce SignalLevel.
        /// </summary>
        public bool IsSignalEnabled
        {
            get => m_monitorSettings.IsMonitoringSignal;
            set => m_monitorSettings.IsMonitoringSignal = value;
        }

        public bool IsMaskingEnabled
        {
            get => m_monitorSettings.IsMonitoringMasking;
            set => m_monitorSettings.IsMonitoringMasking = value;
        }

        public bool IsTalkBackEnabled
        {
            get => m_monitorSettings.IsMonitoringTalkBack;
            set => m_monitorSettings.IsMonitoringTalkBack = value;
        }

        public double SignalLevel
        {
            get => m_monitorSettings.SignalLevel;
            set => m_monitorSettings.SignalLevel = value;
        }

        public double MaskingLevel
        {
            get => m_monitorSettings.MaskingLevel;
            set => m_monitorSettings.MaskingLevel = value;
        }

        public double TalkBackLevel
        {
            get => m_monitorSettings.TalkBackLevel;
            set => m_monitorSettings.TalkBackLevel = value;
        }

        /// <summary>
        /// Null when there is no monitor.
        /// </summary>
        public Tuple<double, double> SignalLevelRange => m_monitor?.SignalLevelRange;
        public Tuple<double, double> MaskingLevelRange => m_monitor?.MaskingLevelRange;
        public Tuple<double, double> TalkBackLevelRange => m_monitor?.TalkBackLevelRange;

        /// <summary>
        /// The view is notified even when no monitor is attached; other property names of the
        /// settings are ignored.
        /// </summary>
        private void OnMonitorSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(MonitorSettings.IsMonitoringSignal):
                    if (m_monitor != null)
                        m_monitor.IsSignalEnabled = m_monitorSettings.IsMonitoringSignal;
                    OnPropertyChanged(nameof(IsSignalEnabled));
                    break;
                case nameof(MonitorSettings.IsMonitoringMasking):
                    if (m_monitor != null)
                        m_monitor.IsMaskingEnabled = m_monitorSettings.IsMonitoringMasking;
                    OnPropertyChanged(nameof(IsMaskingEnabled));
                    break;
                case nameof(MonitorSettings.IsMonitoringTalkBack):
                    if (m_monitor != null)
                        m_monitor.IsTalkBackEnabled = m_monitorSettings.IsMonitoringTalkBack;
                    OnPropertyChanged(nameof(IsTalkBackEnabled));
                    break;
                case nameof(MonitorSettings.SignalLevel):
                    if (m_monitor != null)
                        m_monitor.SignalLevel = m_monitorSettings.SignalLevel;
                    OnPropertyChanged(nameof(SignalLevel));
                    break;
                case nameof(MonitorSettings.MaskingLevel):
                    if (m_monitor != null)
                        m_monitor.MaskingLevel = m_monitorSettings.MaskingLevel;
                    OnPropertyChanged(nameof(MaskingLevel));
                    break;
                case nameof(MonitorSettings.TalkBackLevel):
                    if (m_monitor != null)
                        m_monitor.TalkBackLevel = m_monitorSettings.TalkBackLevel;
                    OnPropertyChanged(nameof(TalkBackLevel));
                    break;
            }
        }

        /// <summary>
        /// The view takes this view model as its DataContext.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new MonitorsView(this);
        }
    }
}
