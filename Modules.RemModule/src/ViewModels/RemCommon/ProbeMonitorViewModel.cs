using System.Windows;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Dialog for the device's probe monitor (listening to the probe microphone): on or off and its
    /// level, set on the monitor and kept in the settings for the next activation.
    /// </summary>
    public class ProbeMonitorViewModel : BaseDialogViewModel
    {
        private readonly ProbeMonitorSettings m_settings;
        private readonly IProbeMonitor m_monitor;

        public ProbeMonitorViewModel(ProbeMonitorSettings settings, IProbeMonitor monitor)
        {
            m_settings = settings;
            m_monitor = monitor;
            m_title = Resources.Probe_Monitor;
        }

        public bool IsEnabled
        {
            get => m_monitor.IsEnabled;
            set
            {
                if (value == m_monitor.IsEnabled)
                    return;
                m_monitor.IsEnabled = m_settings.IsEnabled = value;
                OnPropertyChanged();
            }
        }

        public int Level
        {
            get => m_monitor.Level;
            set
            {
                if (value == m_monitor.Level)
                    return;
                m_monitor.Level = m_settings.Level = value;
                OnPropertyChanged();
            }
        }

        protected override FrameworkElement GenerateView() => new ProbeMonitorView(this);
    }
}
