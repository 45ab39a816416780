/*
 * Provides the print element that shows speech audiometry results as a table of six rows. The rows
 * are unmasked and masked for the first ear, the same for the opposite ear, and the same for both
 * ears. Load reads the audiometry settings into the two calculators that all rows share, then
 * rebuilds the row data and the view. Setting Sessions hands the audiometry session to every row
 * and refreshes its data. Changing AudioMode refreshes both data and view. The ear-side toggles
 * show or hide rows, and they are stored together with AudioMode when the element is serialized.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Data.Helpers.Calc;
using Common.Interfaces;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Speech;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Localization.Properties;

namespace Common.Print.ViewModels.Aud.Speech
{
    /// <summary>
    /// Opt-in serialization stores only the members marked JsonProperty: the three ear toggles and
    /// AudioMode.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SpeechResultPrintElementViewModel : PrintElementViewModel
    {
        #region Fields

        private readonly List<SpeechResultLineViewModel> m_lines = new List<SpeechResultLineViewModel>();
        private ISession m_audSession;
        private GeneralAudSettings m_generalAudSettings;
        private GeneralSpeechSettings m_generalSpeechSettings;
        private readonly SrtCalculator m_srtCalculator;
        private readonly WrCalculator m_wrCalculator;
        private SpeechRecognitionSettings m_speechRecognitionSettings;
        private WordRecognitionSettings m_wordRecognitionSettings;
        /// <summary>
        /// The ear toggles are indexed as 0 for right, 1 for left and 2 for both ears.
        /// </summary>
        private readonly bool[] m_isVisible = {true, true, true};
        /// <summary>
        /// This initializer runs before the constructor body, so the rows are created with HL.
        /// </summary>
        protected AudioMode m_audioMode = AudioMode.HL;

        #endregion

        public SpeechResultPrintElementViewModel()
        {
            m_srtCalculator = new SrtCalculator();
            m_wrCalculator = new WrCalculator();

            // The first ear is left unless SwitchDualGraphs is set. A missing general settings
            // object counts as false.
            var earside = (SettingsManager.GetSetting<GeneralSettings>()?.SwitchDualGraphs ?? false) ? Earside.Right : Earside.Left;

            m_lines.Add(new SpeechResultLineViewModel(m_srtCalculator, m_wrCalculator, earside, false, AudioMode));
            m_lines.Add(new SpeechResultLineViewModel(m_srtCalculator, m_wrCalculator, earside, true, AudioMode));
            earside = earside.Opposite();
            m_lines.Add(new SpeechResultLineViewModel(m_srtCalculator, m_wrCalculator, earside, false, AudioMode));
            m_lines.Add(new SpeechResultLineViewModel(m_srtCalculator, m_wrCalculator, earside, true, AudioMode));

            m_lines.Add(new SpeechResultLineViewModel(m_srtCalculator, m_wrCalculator, Earside.Both, false, AudioMode));
            m_lines.Add(new SpeechResultLineViewModel(m_srtCalculator, m_wrCalculator, Earside.Both, true, AudioMode));

            Name = PrintModuleResources.AUDSpeechResultsHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;

            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        /// <summary>
        /// These two flags are derived from the rows' data and have no backing field.
        /// UpdateTableData raises their change events after the rows are rebuilt.
        /// </summary>
        public bool HasAidedWr => m_lines.Any(l => !string.IsNullOrEmpty(l?.SpeechData?.WrAided));

        public bool HasSdt => m_lines.Any(l => !string.IsNullOrEmpty(l?.SpeechData?.Sdt));

        public override bool Load(bool printing)
        {
            base.Load(printing);
            m_generalAudSettings = SettingsManager.GetSetting<AudSettings>().GeneralAudSettings;
            m_generalSpeechSettings = SettingsManager.GetSetting<AudSettings>().GeneralSpeechSettings;
            m_speechRecognitionSettings = SettingsManager.GetSetting<AudSettings>().SpeechRecognitionSettings;
            m_wordRecognitionSettings = SettingsManager.GetSetting<AudSettings>().WordRecognitionSettings;
            // The calculators must be configured before UpdateTableData, because every row
            // computes its results through them.
            m_srtCalculator.SrtCalculationMethod = m_speechRecognitionSettings.SrtCalcualtionMethod;
            // The first curve of the selected norm curve set is used, or null when there is no
            // selection or no curves.
            m_srtCalculator.NormCurve = m_generalSpeechSettings.NormCurveSettings.SelectedCurve?.Curves?.FirstOrDefault();
            m_wrCalculator.WrCalculationMethod = m_wordRecognitionSettings.WrCalcualtionMethod;
            m_wrCalculator.WrCalculationScore = m_wordRecognitionSettings.WrCalculationScore;
            UpdateTableData();
            UpdateTableView();
            // The settings view is only created for on-screen use, not when printing.
            if (!printing)
            {
                SettingsView = new PrintElmentEarsideToggleSettingsView(this);
            }

            return true;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 70;

        /// <summary>
        /// If Sessions is set to null, the previous audiometry session is kept and pushed to the
        /// rows again. Only the first session with the Aud module id is used.
        /// </summary>
        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }
                foreach (var line in Lines)
                {
                    line.AudSession = m_audSession;
                }
                UpdateTableData();
            }
            get => base.Sessions;
        }

        public List<SpeechResultLineViewModel> Lines => m_lines;

        #region json properties

        [JsonProperty]
        public bool RightEarsideChecked
        {
            get => m_isVisible[0];
            set
            {
                // SetProperty reports whether the value changed. Rows are only revisited on a real
                // change.
                if (SetProperty(value, ref m_isVisible[0]))
                {
                    // Both rows of this ear, unmasked and masked, follow the toggle; a row without
                    // results stays hidden.
                    foreach (var line in m_lines.Where(x => x.Earside == Earside.Right))
                    {
                        line.IsVisible = value && line.SpeechData != null;
                    }
                }
            }
        }

        [JsonProperty]
        public bool LeftEarsideChecked
        {
            get => m_isVisible[1];
            set
            {
                if (SetProperty(value, ref m_isVisible[1]))
                {
                    foreach (var line in m_lines.Where(x => x.Earside == Earside.Left))
                    {
                        line.IsVisible = value && line.SpeechData != null;
                    }
                }
            }
        }

        [JsonProperty]
        public bool BothEarsideChecked
        {
            get => m_isVisible[2];
            set
            {
                if (SetProperty(value, ref m_isVisible[2]))
                {
                    foreach (var line in m_lines.Where(x => x.Earside == Earside.Both))
                    {
                        line.IsVisible = value && line.SpeechData != null;
                    }
                }
            }
        }

        [JsonProperty]
        public AudioMode AudioMode
        {
            get => m_audioMode;
            set
            {
                // The data and view are rebuilt even when the value did not change.
                SetProperty(value, ref m_audioMode);
                UpdateTableData();
                UpdateTableView();
            }
        }
        #endregion
        /// <summary>
        /// Each call creates a new view bound to this element.
        /// </summary>
        private void UpdateTableView()
        {
            Content = new SpeechResultPrintElementView(this);
        }
        private void UpdateTableData()
        {
            foreach (var line in Lines)
            {
                line.ResetData();
                // The mode is set before Update because it is part of each row's curve filter.
                line.AudioMode = AudioMode;
                line.Update();
                // Update shows every row with results; the rows of an ear switched off stay hidden.
                line.IsVisible &= m_isVisible[line.Earside == Earside.Right ? 0 : line.Earside == Earside.Left ? 1 : 2];
            }

            OnPropertyChanged(nameof(HasAidedWr));
            OnPropertyChanged(nameof(HasSdt));
        }

        public override object Clone()
        {
            // Assigning Sessions in the initializer runs its setter. That fills the clone's own
            // rows, which are then discarded below.
            var ret = new SpeechResultPrintElementViewModel
            {
                Content = Content,
                HasUnsavedData = HasUnsavedData,
                Sessions = Sessions,
                Client = Client,
                User = User,
                MinWidth = MinWidth,
                MinHeight = MinHeight,
                SettingsView = SettingsView,
                View = View,
                GroupId = GroupId,
                Name = Name
            };
            // The clone's own rows are replaced by the original's row objects, so both elements
            // hold the same row instances.
            ret.Lines.Clear();
            ret.Lines.AddRange(Lines);

            return ret;
        }
    }
}
