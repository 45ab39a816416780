using System.Windows;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Localization.Properties;
using Cores.Core.Aud;
using Modules.AudBaseModule.Views;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// The talk forward dialog: while it is shown the operator's microphone goes to the patient
    /// through the audiometer's talk forward; closing it switches talk forward off. The monitors
    /// give the talk back controls beside it.
    /// </summary>
    public class TalkForwardViewModel : BaseDialogViewModel
    {
        private readonly MonitorsViewModel m_monitorsViewModel;
        private readonly MonitorSettings m_monitorSettings;
        private IAudiometer m_audiometer;
        private TalkForward m_talkForward;

        public TalkForwardViewModel(MonitorsViewModel monitorsViewModel, MonitorSettings monitorSettings, BaseAudViewModel audViewModel)
        {
            m_monitorsViewModel = monitorsViewModel;
            m_monitorSettings = monitorSettings;
            m_title = Resources.StartTalkForward;
        }

        public MonitorsViewModel MonitorsViewModel => m_monitorsViewModel;

        public ITalkForward TalkForward => m_talkForward;

        /// <summary>
        /// A new audiometer gets a new talk forward; one that was on is switched off on the old
        /// device and on again on the new one.
        /// </summary>
        public IAudiometer Audiometer
        {
            get => m_audiometer;
            set
            {
                if (value == m_audiometer)
                    return;
                var wasActive = m_talkForward?.IsActive == true;
                if (m_talkForward != null)
                    m_talkForward.IsActive = false;
                m_audiometer = value;
                m_talkForward = m_audiometer != null ? new TalkForward(m_audiometer, m_monitorSettings) : null;
                if (m_talkForward != null)
                    m_talkForward.IsActive = wasActive;
                OnPropertyChanged(nameof(Audiometer));
                OnPropertyChanged(nameof(TalkForward));
            }
        }

        protected override void Activate()
        {
            if (m_talkForward != null)
                m_talkForward.IsActive = true;
        }

        protected override void Deactivate()
        {
            if (m_talkForward != null)
                m_talkForward.IsActive = false;
        }

        protected override FrameworkElement GenerateView()
        {
            return new TalkForwardView(this);
        }
    }
}
