/*
 * Builds the tone-audiometry table for printing: one line per curve, plus a masking line for each
 * curve that has masked points, each with one cell per shown frequency.
 * PrintAudiometryTableViewModel finds the tone-audiometry data set in the Aud session and chooses
 * the frequency columns. It then builds a PrintAudiometryTableLineViewModel for each curve, which
 * turns the points into rounded levels and composes the row label. The table is rebuilt on Load
 * and whenever the earside, the selected frequency range or the sessions change. Both static
 * properties are shared by every table and take precedence over the selected range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Audiometry;
using Common.Print.Views.Aud.Audiometry.Settings;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Audiometry
{
    // Inside the namespace, so Resources names the suite strings, not the namespace Common.Print.Resources.
    using Resources = Common.Localization.Properties.Resources;

    /// <summary>
    /// One table row: Points lines up index for index with the frequencies given to the
    /// constructor, holding null where the curve has no point at that frequency.
    /// </summary>
    public class PrintAudiometryTableLineViewModel
    {
        private readonly ObservableCollection<int> m_frequencies;
        private readonly List<PrintAudiometryPointViewModel> m_points;
        private readonly string m_label;
        private readonly bool m_isMasking;

        public PrintAudiometryTableLineViewModel(AudiometryCurveData curveData, IEnumerable<int> frequencies,
            bool showEarSide, bool isMasking)
        {
            m_frequencies = new ObservableCollection<int>();
            m_points = new List<PrintAudiometryPointViewModel>();
            // The loop runs over the row's own collection, so each given frequency, including a
            // repeated one, gets exactly one cell.
            m_frequencies.AddRange(frequencies);
            m_isMasking = isMasking;

            foreach (int frequency in m_frequencies)
            {
                // When a frequency has several points, the masked one wins; if none of them is
                // masked, the first one is used.
                List<AudiometryDataPoint> allDataPoints = curveData.Where(n => n.Frequency == frequency).ToList();
                AudiometryDataPoint dataPoint = null;
                // A single point is used whether or not it is masked, and no point at all leaves
                // dataPoint null.
                if (allDataPoints.Count > 1)
                    dataPoint = allDataPoints.FirstOrDefault(p => p.IsMasked) ?? allDataPoints.First();
                else if (allDataPoints.Count == 1)
                    dataPoint = allDataPoints.First();

                if (dataPoint != null)
                {
                    // A masking row shows the masking level and a threshold row the measured
                    // level, and a null level stays null. Rounding is half away from zero, so 42.5
                    // prints as 43 and -2.5 as -3. Status is kept only on threshold rows, and only
                    // when it is not like a valid result.
                    double? level = isMasking ? dataPoint.MaskingLevel : dataPoint.Level;
                    m_points.Add(new PrintAudiometryPointViewModel
                    {
                        Level = level != null ? (int?)Math.Round(level.Value, MidpointRounding.AwayFromZero) : null,
                        Status = !isMasking && !dataPoint.Status.IsLikeValid() ? dataPoint.Status : (AudStatus?)null
                    });
                }
                else
                {
                    // The null entry keeps the following cells under their own frequency columns.
                    m_points.Add(null);
                }
            }

            if (isMasking)
            {
                // Uses the masking transducer's long name, falling back to the curve's transducer.
                // If both are missing, the label starts with just the separator and the masking
                // text.
                string label = (curveData.MaskingTransducerData ?? curveData.TransducerData)?.Transducer?.LongLocalName;
                // Label parts are joined with a thin space (U+2009), here and below.
                m_label = label + "\u2009" + Resources.Masking_String;
            }
            else
            {
                m_label = curveData.TransducerData?.Transducer?.LocalName + "\u2009" + curveData.ThresholdType;
            }

            if (curveData.AudioMode == AudioMode.Listen)
            {
                m_label += "\u2009" + curveData.AudioMode;
            }

            // The earside is named only on threshold rows, and only when the table shows both
            // ears.
            if (showEarSide && !isMasking)
            {
                m_label += "\u2009" + curveData.Earside;
            }

            // A parenthesized earside is appended only to masking rows, and only when the earside
            // derived from the curve's earside and masking earside is not None.
            if (isMasking && curveData.Earside.ToMaskingEarside(curveData.MaskingEarside) != Earside.None)
            {
                m_label += $"\u2009({curveData.Earside.ToMaskingEarside(curveData.Earside.ToMaskingEarside(curveData.MaskingEarside))})";
            }
        }

        public List<PrintAudiometryPointViewModel> Points => m_points;

        public string Label => m_label;

        public bool IsMasking => m_isMasking;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PrintAudiometryTableViewModel : PrintElementEarsideViewModel
    {
        private AudiometryGeneralSettings m_audiometryGeneralSettings;
        private PrintAudiometryTableView m_printAudiometryTableView;
        private static readonly List<int> m_allFrequencies = AudConstants.AllFrequencies.ToList();
        private Interfaces.Data.ISession m_audSession;
        private readonly IObservableCollection<PrintAudiometryTableLineViewModel> m_tableLines = new AsyncObservableCollection<PrintAudiometryTableLineViewModel>();
        private Interfaces.Enums.FrequencyRange m_frequencyRange;
        private IList<int> m_frequencies = new List<int>();

        public PrintAudiometryTableViewModel()
        {
            Name = PrintModuleResources.AUDAudiogramTableHeader;
            GroupId = PrintElementGroupId.Aud;
            HasFontSize = true;
            HasHorizontalAlignment = true;
            // Until data is loaded, the columns default to all frequencies up to and including
            // 8000.
            Frequencies = m_allFrequencies.Where(n => n <= 8000).ToList();
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 275;

        /// <summary>
        /// Static, so setting it affects every table on its next rebuild. When true, it overrides
        /// ShowOnlyFrequencies and the selected range.
        /// </summary>
        public static bool ShowOnlyTestedFrequencies { get; set; }

        /// <summary>
        /// Also static. When not null and ShowOnlyTestedFrequencies is false, these columns are
        /// used as given instead of the range.
        /// </summary>
        public static int[] ShowOnlyFrequencies { get; set; }

        /// <summary>
        /// The view is assigned before the lines are rebuilt, so Content is set when checked below.
        /// The editing settings view is only created when not printing.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            m_printAudiometryTableView = new PrintAudiometryTableView(this);
            Content = m_printAudiometryTableView;
            m_audiometryGeneralSettings = SettingsManager.GetSetting<AudSettings>().AudiometryGeneralSettings;
            UpdateAudiogramCurves();

            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new PrintAudiometryTableSettingsView(this);
                }
                return true;
            }

            return false;
        }

        public IList<PrintAudiometryTableLineViewModel> TableLines => m_tableLines;

        public AudiometryGeneralSettings AudiometryGeneralSettings => m_audiometryGeneralSettings;

        protected override void OnEarsideChanged()
        {
            UpdateAudiogramCurves();
        }

        private void UpdateAudiogramCurves()
        {
            // Lines are cleared first, so without an Aud session or tone-audiometry data the table
            // ends up empty while Frequencies keeps its last value.
            m_tableLines.Clear();

            var audiometryDataSet = m_audSession?.FirstOrDefault(n => n.TestId == Interfaces.Enums.TestId.ToneAudiometry)
                as AudiometryDataSet;
            if (audiometryDataSet == null)
                return;

            if (ShowOnlyTestedFrequencies)
            {
                Frequencies = PrintAudiogramViewModel.DetectFrequencies(audiometryDataSet);
            }
            else if (ShowOnlyFrequencies != null)
            {
                Frequencies = ShowOnlyFrequencies;
            }
            else
            {
                // Undefined means the range is detected from the recorded data rather than taken
                // from the user's choice.
                var frequencyRange = SelectedFrequencyRange == Interfaces.Enums.FrequencyRange.Undefined
                    ? PrintAudiogramViewModel.DetectFrequencyRange(audiometryDataSet)
                    : SelectedFrequencyRange;

                switch (frequencyRange)
                {
                    case Interfaces.Enums.FrequencyRange.Undefined:
                    case Interfaces.Enums.FrequencyRange.Normal:
                        Frequencies = m_allFrequencies.Where(n => n <= 8000).ToList();
                        break;
                    case Interfaces.Enums.FrequencyRange.Extended:
                        // 8000 belongs to both the Normal and the Extended columns, since both
                        // comparisons include it.
                        Frequencies = m_allFrequencies.Where(n => n >= 8000).ToList();
                        break;
                    case Interfaces.Enums.FrequencyRange.Mid:
                    case Interfaces.Enums.FrequencyRange.Standard:
                        {
                            var frequencies = m_allFrequencies.Where(n => n <= 8000).ToList();

                            // Appends the mid frequencies after the normal ones. For a detected
                            // range (SelectedFrequencyRange is Undefined), only frequencies with a
                            // recorded point in any curve are added, while a range chosen by the
                            // user adds all of them. So with a detected Standard range, a mid
                            // frequency that no curve measured gets no column.
                            void SetFrequencies(int[] newFrequencies)
                            {
                                foreach (var f in newFrequencies)
                                {
                                    if (SelectedFrequencyRange == Interfaces.Enums.FrequencyRange.Undefined)
                                    {
                                        if (audiometryDataSet.Any(n => n.Any(m => m.Frequency == f)))
                                            frequencies.Add(f);
                                    }
                                    else
                                        frequencies.Add(f);
                                }
                            }
                            SetFrequencies(AudConstants.MidFrequencies);

                            Frequencies = frequencies;
                            break;
                        }
                    case Interfaces.Enums.FrequencyRange.High:
                    case Interfaces.Enums.FrequencyRange.Full:
                        {
                            var frequencies = m_allFrequencies.Where(n => n <= 8000).ToList();

                            // Works like the Mid and Standard case, but appends the high
                            // frequencies.
                            void SetFrequencies(int[] newFrequencies)
                            {
                                foreach (var f in newFrequencies)
                                {
                                    if (SelectedFrequencyRange == Interfaces.Enums.FrequencyRange.Undefined)
                                    {
                                        if (audiometryDataSet.Any(n => n.Any(m => m.Frequency == f)))
                                            frequencies.Add(f);
                                    }
                                    else
                                        frequencies.Add(f);
                                }
                            }
                            SetFrequencies(AudConstants.HighFrequencies);

                            Frequencies = frequencies;
                            break;
                        }
                }
            }

            // With Both, every curve is listed, ordered by earside value and labeled with its ear;
            // otherwise only curves of the current earside appear. Each masking row follows
            // directly after its curve's threshold row.
            foreach (var curveData in audiometryDataSet.Where(n => n.Earside == m_earside || m_earside == Interfaces.Enums.Earside.Both).OrderBy(n => n.Earside))
            {
                m_tableLines.Add(new PrintAudiometryTableLineViewModel(curveData, m_frequencies,
                    m_earside == Interfaces.Enums.Earside.Both, false));
                if (curveData.HaveMasked)
                    m_tableLines.Add(new PrintAudiometryTableLineViewModel(curveData, m_frequencies,
                        m_earside == Interfaces.Enums.Earside.Both, true));
            }
        }

        public Interfaces.Enums.FrequencyRange SelectedFrequencyRange
        {
            get => m_frequencyRange;
            set
            {
                // The table is rebuilt even when the value is unchanged, since the result of
                // SetProperty is not checked.
                SetProperty(value, ref m_frequencyRange);
                UpdateAudiogramCurves();
            }
        }

        public override IList<Interfaces.Data.ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                if (Sessions != null)
                {
                    // A null list leaves the earlier session in place, and the rebuild still runs.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == Interfaces.Enums.ModuleId.Aud);
                }

                UpdateAudiogramCurves();
            }
        }

        public IList<int> Frequencies
        {
            get => m_frequencies;
            private set
            {
                // For List<int> and arrays, Equals compares references. So a freshly built list
                // always raises PropertyChanged even with the same contents, while assigning the
                // same ShowOnlyFrequencies array again raises nothing.
                if (Equals(value, m_frequencies))
                    return;

                m_frequencies = value;
                OnPropertyChanged();
            }
        }
    }
}
