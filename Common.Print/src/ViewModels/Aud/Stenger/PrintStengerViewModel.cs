/*
 * Builds a printable Stenger test element whose ear side is fixed at Both. Load creates a
 * StengerGraphViewModel and a StengerGraphView in icon and printing mode and places the view in
 * Content. It then fills AudiogramCurveViewModels from the tone audiometry data set of the Aud
 * session and puts the first Stenger curve in StengerCurveData. The graph view model is handed
 * this object, which supplies curves, Stenger data and settings through IStengerDataViewModel.
 * Changes to Sessions or the ear side rebuild both the curves and the graph.
 */
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Stenger;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Aud.Stenger;
using Common.ElvaNia.Module.Views.Aud.Stenger;
using Common.Print.ViewModels.Aud.Stenger;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using Common.Print;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Print.Data.Enums;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels.Aud.Stenger
{
    /// <summary>
    /// No member declared in this class carries JsonProperty, so opt-in serialization writes none
    /// of its own state.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintStengerViewModel : PrintElementEarsideViewModel, IStengerDataViewModel
    {
        /*--------------------------------------------------------------------*/
        #region Fields

        // --- Non-serialized ---
        private AudSettings m_audSettings;

        // --- Views ---
        private StengerGraphView m_audiogramView;

        // --- Other ---
        private ISession m_audSession;
        /// <summary>
        /// Assigned only through the StengerCurveData property, so each change raises a
        /// notification for IsStengerPositive as well.
        /// </summary>
        private StengerCurveData m_stengerCurveData;
        private readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();
        private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();
        
        #endregion

        /*--------------------------------------------------------------------*/
        #region Constructors

        public PrintStengerViewModel()
        {
            Name = PrintModuleResources.AUDStengerHeader;
            m_canSwapEarsides = false;
            // With the side fixed at Both and swapping turned off, the curve filter in
            // UpdateAudogramCurves keeps every audiometry curve.
            m_earside = Earside.Both;
            GroupId = Data.Enums.PrintElementGroupId.Aud;
            // The status text shows the same localized header as the name.
            StatusText = Name;
        }

        #endregion

        /*--------------------------------------------------------------------*/
        #region Properties

        public override double? DefaultWidth
        {
            get { return DefaultHalfPageWidth; }
        }

        /*--------------------------------------------------------------------*/

        public override double? DefaultHeight
        {
            // The element defaults to half the page width and a fixed height of 430.
            get { return 430; }
        }

        private void UpdateGraphView()
        {
            // A new view model is built on each call and takes the current m_earside only at
            // construction.
            var model = new StengerGraphViewModel(m_earside, this, null) { AsIcon = true, IsPrinting = true };
            m_audiogramView = new StengerGraphView(model);
            Content = m_audiogramView;
        }
 
        /*--------------------------------------------------------------------*/

        public override bool Load(bool printing)
        {
            base.Load(printing);
            m_audSettings = SettingsManager.GetSetting<AudSettings>();
            // The graph is built before the curves because UpdateAudogramCurves returns early
            // while Content is null.
            UpdateGraphView();
            UpdateAudogramCurves();

            // Only an empty settings view is offered, and only for on-screen use once Content
            // exists.
            if (Content != null && !printing && SettingsView == null)
            {
                SettingsView = new EmptyElementSettingsView();
            }
            return true;
        }

        /*--------------------------------------------------------------------*/

        public bool IsStengerPositive
        {
            // Looks the Stenger data set up again on each read instead of using StengerCurveData.
            // A null session, a missing data set or a data set of another type all give false.
            get { return (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Stenger) as StengerDataSet)?.IsStengerPositive() ?? false; }
        }

        // --- IStengerDataViewModel related properties ---

        public StengerCurveData StengerCurveData
        {
            get { return m_stengerCurveData; }
            // Raising the IsStengerPositive change lets anything bound to it re-read the computed
            // result when the curve changes.
            set { if (SetProperty(value, ref m_stengerCurveData)) OnPropertyChanged(nameof(IsStengerPositive)); }
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels
        {
            get { return m_audiogramCurveViewModels; }
        }

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels
        {
            get { return m_overlayAudiogramCurveViewModels; }
        }

        public AudSettings AudSettings
        {
            // Returns the copy taken in Load, so it is null before the first Load.
            get { return m_audSettings; }
        }

        /*--------------------------------------------------------------------*/

        protected override void OnEarsideChanged()
        {
            // The graph is rebuilt because its view model receives the ear side only in its
            // constructor.
            UpdateGraphView();
            UpdateAudogramCurves();
        }

        /*--------------------------------------------------------------------*/

        private void UpdateAudogramCurves()
        {
            // Cleared before the checks, so a missing session or data set leaves the list empty.
            m_audiogramCurveViewModels.Clear();
            if (Content == null || m_audSession == null) return;
            var audiometryDataSet = m_audSession.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) as AudiometryDataSet;
            if (audiometryDataSet == null) return;
            // For example, with m_earside Both every audiometry curve is included, and with a
            // single side only curves recorded for that side are included.
            foreach (var audiometryCurveData in audiometryDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
            {
                m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(audiometryCurveData, m_audSettings, null));
            }
            var stengerDataSet = (StengerDataSet)m_audSession.FirstOrDefault(n => n.TestId == TestId.Stenger);
            // Holds the first curve of the Stenger data set, or null when there is no such data
            // set or it has no curves.
            StengerCurveData = stengerDataSet?.FirstOrDefault();
        }

        /*--------------------------------------------------------------------*/

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public override System.Collections.Generic.IList<ISession> Sessions
        {
            get { return base.Sessions; }
            set
            {
                base.Sessions = value;
                // Takes the first Aud session. When Sessions is null, the previously found session
                // is kept.
                if (Sessions != null) m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                // Curves are rebuilt before the graph here, so they depend on Content from an
                // earlier Load or Sessions set.
                UpdateAudogramCurves();
                UpdateGraphView();
            }
        }
        /*--------------------------------------------------------------------*/
        #endregion
    }
}
