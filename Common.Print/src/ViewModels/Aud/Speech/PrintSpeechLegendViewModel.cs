/*
 * Builds the printable speech legend from the audiology session's speech recognition and word
 * recognition curves. Load creates the view and two empty line collections, adds a settings view
 * only when not printing, then fills the collections through UpdateLines. The Sessions setter
 * caches the first session with the Aud module id, and UpdateLines reads that session. Any
 * notification raised through the overridden OnPropertyChanged rebuilds the lines, and so does an
 * ear side change. Each rebuild then re-announces the three ear-availability flags.
 */
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Common.Print.Views.Aud.Speech;
using Common.Print.Views.Aud.Speech.Settings;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Localization.Properties;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common.Interfaces.Data;
using Common.Print.Data.Enums;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Speech
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintSpeechLegendViewModel : PrintSpeechGraphViewModel
    {
        /// <summary>
        /// Assigned only in the Sessions setter. While it is null, UpdateLines returns without
        /// touching the collections.
        /// </summary>
        private ISession m_audSession;

        public PrintSpeechLegendViewModel()
        {
            Name = PrintModuleResources.AUDSpeechLegendHeader;
            GroupId = PrintElementGroupId.Aud;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;
        public override double? DefaultHeight => 135;

        /// <summary>
        /// Both collections are created before UpdateLines runs, because UpdateLines does nothing
        /// while either of them is null. The method returns false only when Content is null.
        /// </summary>
        public override bool Load(bool printing)
        {
            Content = new PrintSpeechLegendView(this);
            SrtLines = new ObservableCollection<SpeechRecognitionLegendItemViewModel>();
            WrLines = new ObservableCollection<WordRecognitionLegendItemViewModel>();

            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new PrintSpeechGraphSettingsView(this);
                }
                
                UpdateLines();

                return true;
            }
            return false;
        }

        public override IList<ISession> Sessions
        {
            get { return base.Sessions; }
            set
            {
                base.Sessions = value;
                if (value != null)
                {
                    // Only the first session whose module id is Aud is kept. Other sessions in the
                    // list are ignored by the legend.
                    m_audSession = value.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }
                // This goes through the override below, so setting new sessions also rebuilds the
                // legend lines.
                OnPropertyChanged(nameof(Sessions));
            }
        }

        private ObservableCollection<SpeechRecognitionLegendItemViewModel> m_srtLegendItemVms;
        public ObservableCollection<SpeechRecognitionLegendItemViewModel> SrtLines
        {
            get { return m_srtLegendItemVms; }
            set { SetProperty(value, ref m_srtLegendItemVms); }
        }

        private ObservableCollection<WordRecognitionLegendItemViewModel> m_wrLegendItemVms;
        public ObservableCollection<WordRecognitionLegendItemViewModel> WrLines
        {
            get { return m_wrLegendItemVms; }
            set { SetProperty(value, ref m_wrLegendItemVms); }
        }

        /// <summary>
        /// True if any legend item in either list holds SpeechCurveData on the right ear. Items
        /// whose curve data is missing or of another type do not count, and a null list counts as
        /// false.
        /// </summary>
        public bool RightEarDataAvailable
        {
            get
            {
                return (WrLines?.Any(x => (x.CurveViewModel?.CurveData as SpeechCurveData)?.Earside == Earside.Right) ?? false) ||
                       (SrtLines?.Any(x => (x.CurveViewModel?.CurveData as SpeechCurveData)?.Earside == Earside.Right) ?? false);
            }
        }

        public bool LeftEarDataAvailable
        {
            get
            {
                return (WrLines?.Any(x => (x.CurveViewModel?.CurveData as SpeechCurveData)?.Earside == Earside.Left) ?? false) ||
                       (SrtLines?.Any(x => (x.CurveViewModel?.CurveData as SpeechCurveData)?.Earside == Earside.Left) ?? false);
            }
        }

        public bool BothEarDataAvailable
        {
            get
            {
                return (WrLines?.Any(x => (x.CurveViewModel?.CurveData as SpeechCurveData)?.Earside == Earside.Both) ?? false) ||
                       (SrtLines?.Any(x => (x.CurveViewModel?.CurveData as SpeechCurveData)?.Earside == Earside.Both) ?? false);
            }
        }

        /// <summary>
        /// Clears both lists and refills them from the cached session, keeping only curves that
        /// match the ear filter and the current audio mode. Each section runs only when its test is
        /// shown in the settings.
        /// </summary>
        public virtual void UpdateLines()
        {
            if (m_audSession == null || SettingsManager == null || WrLines == null || SrtLines == null)
            {
                return;
            }

            WrLines.Clear();
            SrtLines.Clear();

            if (IsSpeechRecognitionShown)
            {
                if (m_audSession.FirstOrDefault(n => n.TestId == TestId.SpeechRecognition) is SpeechRecognitionDataSet srtData)
                {
                    // A curve passes when it is on the selected ear or when the selected ear is
                    // Both. For example, with Left selected, a curve recorded on Both is skipped.
                    // With Both selected, Left, Right and Both curves all pass.
                    foreach (SpeechRecognitionCurveData curveData in srtData.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
                    {
                        if (curveData.MatchAudioMode(AudioMode))
                        {
                            SrtLines.Add(CreateSrtLegendItemViewModel(curveData));
                        }
                    }
                }
            }

            if (IsWordRecognitionShown)
            {
                if (m_audSession.FirstOrDefault(n => n.TestId == TestId.WordRecognition) is WordRecognitionDataSet wrData)
                {
                    foreach (WordRecognitionCurveData curveData in wrData.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
                    {
                        if (curveData.MatchAudioMode(AudioMode))
                        {
                            WrLines.Add(CreateWrLegendItemViewModel(curveData));
                        }
                    }
                }
            }

            // The base method is called directly here. Calling the override would run UpdateLines
            // again and recurse without end.
            base.OnPropertyChanged(nameof(RightEarDataAvailable));
            base.OnPropertyChanged(nameof(LeftEarDataAvailable));
            base.OnPropertyChanged(nameof(BothEarDataAvailable));
        }

        public SpeechRecognitionLegendItemViewModel CreateSrtLegendItemViewModel(SpeechRecognitionCurveData curveData)
        {
            // Each curve gets its own curve view model with this view model as owner, wrapped in a
            // legend item.
            return new SpeechRecognitionLegendItemViewModel(new SpeechRecognitionCurveViewModel(curveData, this, null));
        }

        public WordRecognitionLegendItemViewModel CreateWrLegendItemViewModel(WordRecognitionCurveData curveData)
        {
            return new WordRecognitionLegendItemViewModel(new WordRecognitionCurveViewModel(curveData, this, null));
        }

        /// <summary>
        /// Every property notification routed through here rebuilds the lines first. As a result,
        /// listeners see the change only after the legend matches the new settings.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            UpdateLines();
            base.OnPropertyChanged(propertyName);
        }

        protected override void OnEarsideChanged()
        {
            UpdateLines();
        }
    }

}
