/*
 * Prints the audiogram graph for the chosen ear side. It gathers curve view models from the Aud
 * session's tone audiometry data and detects which frequency range those curves span. It then
 * builds a fresh AudiogramGraphView, passing itself to the graph view model. Changes of Sessions,
 * AudioMode and ear side each rerun UpdateAudogramCurves and then UpdateGraphView. Load builds the
 * view before collecting curves because collection returns early while Content is null. Tinnitus
 * points come from the sessions, overlay curves from the module controller's selected test, and
 * static helpers derive a frequency list and range from a data set.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Audiometry;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using Common.Interfaces.Core.Common;
using Common.Localization.Properties;

namespace Common.Print.ViewModels.Aud.Audiometry
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintAudiogramViewModel : PrintElementEarsideViewModel, IAudiometryDataViewModel
    {
        #region Fields

        /// <summary>
        /// Written by UpdateAudogramCurves and read by UpdateGraphView; it keeps its last value
        /// when the curve update returns early.
        /// </summary>
        private FrequencyRange m_frequencyRange;

        private AudSettings m_audSettings;
        private AudiogramGraphView m_audiogramView;
        private ISession m_audSession;

        /// <summary>
        /// Cleared and refilled in place, never replaced, so anything bound to
        /// AudiogramCurveViewModels keeps the same instance.
        /// </summary>
        private readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();
        /// <summary>
        /// May be null, since ResolveOrDefault is used; the overlay curves are then never taken.
        /// </summary>
        private readonly IModuleController m_moduleController;

        #endregion Fields

        #region Constants

        public const double AudDefaultWidth = 400;
        public const double AudDefaultHeight = 430;

        protected AudioMode m_AudioMode = AudioMode.HL;

        #endregion

        #region Public Constructors

        public PrintAudiogramViewModel()
        {
            Name = PrintModuleResources.AUDAudiogramGraphHeader;
            GroupId = PrintElementGroupId.Aud;
            m_moduleController = SeldavexServiceProvider.ResolveOrDefault<IModuleController>();
        }

        #endregion Public Constructors

        #region Public Properties

        ///<inheritdoc/>
        public override double? DefaultWidth => AudDefaultWidth;

        ///<inheritdoc/>
        public override double? DefaultHeight => AudDefaultHeight;

        #endregion Public Properties

        private void UpdateGraphView()
        {
            // Each call creates a new view model and view that replace the previous Content.
            var viewModel = new AudiogramGraphViewModel(Earside, this, null, null, false)
            {
                IsPrinting = true,
                AsIcon = true,
                AudioMode = AudioMode,
                FrequencyRange = m_frequencyRange,
                HearingLossRegionSettings = HearingLossRegionSettings
            };

            m_audiogramView = new AudiogramGraphView(viewModel);
            Content = m_audiogramView;
        }

        /// <summary>
        /// Static, so it is shared by every instance; each graph build reads its current value.
        /// </summary>
        public static HearingLossRegionSettings HearingLossRegionSettings { get; set; }

        ///<inheritdoc/>
        public override bool Load(bool printing)
        {
            base.Load(printing);
            // Refreshes the settings on every load; before Load, the AudSettings property fetches
            // them lazily.
            m_audSettings = SettingsManager.GetSetting<AudSettings>();
            UpdateGraphView();
            // Runs after the graph view so Content is set; UpdateAudogramCurves returns early
            // while Content is null. The graph view is then built again with the range it detected.
            UpdateAudogramCurves();
            // Rebuilds the view so it uses the frequency range just detected.
            UpdateGraphView();
            // The settings editor is created once and only when not printing.
            if (!printing && SettingsView == null)
            {
                SettingsView = new PrintAudiogramGraphSettingsView(this);
            }
            return true;
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get; set; }

        public IObservableCollection<TinnitusPoint> TinnitusPoints { get; private set; }

        public AudSettings AudSettings => m_audSettings ?? (m_audSettings = SettingsManager.GetSetting<AudSettings>());

        public AudiometryViewSettings AudiometryViewSettings => AudSettings?.AudiometryViewSettings;

        protected override void OnEarsideChanged()
        {
            UpdateAudogramCurves();
            UpdateGraphView();
        }

        private void UpdateAudogramCurves()
        {
            // Cleared first so that every early return leaves no curves.
            m_audiogramCurveViewModels.Clear();
            if (this.Content == null || m_audSession == null)
            {
                return;
            }

            // Null when there is no Tinnitus session or its Tinnitus data set is missing or of
            // another type.
            TinnitusPoints = Sessions?.FirstOrDefault(n => n.ModuleId == ModuleId.Tinnitus)
                ?.FirstOrDefault(n => n.TestId == TestId.Tinnitus) as TinnitusDataSet;

            var audDataSet = m_audSession.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) as AudiometryDataSet;
            if (audDataSet == null)
            {
                return;
            }

            // The range is taken from the curves of both ears, whatever the chosen ear side.
            m_frequencyRange = DetectFrequencyRange(audDataSet);

            foreach (var data in audDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
            {
                m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(data, AudSettings));
            }

            // Replaced only when the selected test implements IAudiometryDataViewModel; otherwise
            // the previous overlay stays.
            var overlayed = m_moduleController?.SelectedModule?.SelectedTest as IAudiometryDataViewModel;

            if (overlayed != null)
            {
                OverlayAudiogramCurveViewModels = overlayed.OverlayAudiogramCurveViewModels;
            }
        }

        /// <summary>
        /// Keeps each frequency of AudConstants.AllFrequencies that appears in any curve, in that
        /// list's order, falling back to AudConstants.Frequencies when none appears.
        /// </summary>
        internal static IList<int> DetectFrequencies(AudiometryDataSet audDataSet)
        {
            var frequencies = new List<int>();
            foreach (var frequency in AudConstants.AllFrequencies)
            {
                if (audDataSet.Any(n => n.Any(m => m.Frequency == frequency)))
                {
                    frequencies.Add(frequency);
                }
            }
            if (!frequencies.Any())
            {
                //Dummy page or no points
                frequencies = AudConstants.Frequencies.ToList();
            }
            return frequencies;
        }

        /// <summary>
        /// Examples: points at 500 and 14000 give Full; 8000 and 14000 give Extended, since 8000 is
        /// not below 8000; a highest point of 10000 gives Standard; nothing above 8000 gives
        /// Normal.
        /// </summary>
        internal static FrequencyRange DetectFrequencyRange(AudiometryDataSet audDataSet)
        {
            var frequencyRange = FrequencyRange.Normal;
            //Std + Extended freqs
            if (audDataSet.Any(n => n.Any(m => m.Frequency > 12500)))
            {
                frequencyRange = audDataSet.Any(n => n.Any(m => m.Frequency < 8000)) ? FrequencyRange.Full : FrequencyRange.Extended;
            }
            else if (audDataSet.Any(n => n.Any(m => m.Frequency > 8000 && m.Frequency <= 12500)))
            {
                frequencyRange = FrequencyRange.Standard;
            }
            return frequencyRange;
        }

        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;
                // A null list keeps the previous Aud session; no change notification is raised
                // here.
                if (Sessions != null)
                {
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }
                UpdateAudogramCurves();
                UpdateGraphView();
            }
        }

        [JsonProperty]
        public AudioMode AudioMode
        {
            get => m_AudioMode;
            set
            {
                // The curves and graph are rebuilt even when the value is unchanged.
                SetProperty(value, ref m_AudioMode);
                UpdateAudogramCurves();
                UpdateGraphView();
            }
        }
    }
}
