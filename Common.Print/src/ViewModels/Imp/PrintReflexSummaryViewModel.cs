/*
 * Builds a reflex summary table for printing from impedance sessions. Assigning Sessions rebuilds
 * the table lines: each impedance session adds one line per output type found in its first reflex
 * data set. Every line receives the same four-frequency list and the session's ear side. Load only
 * creates the table view and, when not printing, an empty settings view, so the lines can be built
 * before or after it.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Impedance;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Impedance;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Impedance.Reflex;
using Seldavex.MvvmTools.Converters;

namespace Common.Print.ViewModels.Imp
{
    /// <summary>
    /// View model for a PrintReflexSummaryView.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PrintReflexSummaryViewModel : PrintElementViewModel
    {
        private readonly IObservableCollection<ReflexSummaryTableLineModel> m_tableLines = new AsyncObservableCollection<ReflexSummaryTableLineModel>();
        /// <summary>
        /// Fixed frequency columns; this same list instance is passed to every table line and
        /// exposed through Frequencies.
        /// </summary>
        private readonly List<int> m_frequencies = new List<int>() { 500, 1000, 2000, 4000 };

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintReflexSummaryViewModel"/> class.
        /// </summary>
        public PrintReflexSummaryViewModel()
        {
            Name = Localization.Properties.PrintModuleResources.IMPReflexSummaryHeader;
            GroupId = PrintElementGroupId.Imp;

            // The status text is the localized name of the reflex test, while Name uses the
            // resource header.
            StatusText = EnumLocalizationConverter.Convert(TestId.Reflex);

            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        /// <summary>
        /// Gets the default width of this PrintElementViewModel.
        /// </summary>
        public override double? DefaultWidth => DefaultHalfPageWidth;

        /// <summary>
        /// Gets the default height of this PrintElementViewModel.
        /// </summary>
        public override double? DefaultHeight => 150;

        /// <summary>
        /// Creates the content view and, when not printing, the settings view.
        /// </summary>
        /// <param name="printing"> A bool. </param>
        /// <returns>
        /// True if it succeeds, false otherwise.
        /// </returns>
        public override bool Load(bool printing)
        {
            // No table lines are built here; they come only from the Sessions setter.
            Content = new PrintReflexSummaryView(this);

            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new EmptyElementSettingsView(this);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the sessions.
        /// </summary>
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                // Every assignment rebuilds the table lines from the new list.
                UpdateTympCurves();
            }
        }

        public IList<ReflexSummaryTableLineModel> TableLines => m_tableLines;

        public List<int> Frequencies => m_frequencies;

        private void UpdateTympCurves()
        {
            // Make sure Session is defined
            if (Sessions == null)
            {
                // Returning before the Clear means that assigning null leaves the earlier table
                // lines in place.
                return;
            }

            m_tableLines.Clear();

            var sessions = Sessions.Where(n => n.ModuleId == ModuleId.Imp)?.ToList();

            if (sessions == null)
            {
                return;
            }

            foreach (var session in sessions)
            {
                // Only the first data set with the reflex test ID is read; a missing set, or one
                // that is not a ReflexDataSet, gives null and that session adds no line.
                var set = session?.FirstOrDefault(x => x.TestId == TestId.Reflex) as ReflexDataSet;

                if (set != null)
                {
                    // GroupBy keeps the order in which output types first appear, so items with
                    // output types A, B, A make two lines: A with two items, then B with one.
                    foreach (var group in set.GroupBy(x => x.OutputType).Select(y =>
                    {
                        var outputType = y.Key;
                        var items = from z in y
                                    select z;
                        return new { outputType, items = items?.ToList() };
                    }))
                    {
                        if (group?.items != null && group.items.Any())
                        {
                            // Lines follow the order of Sessions, then the output-type order
                            // within each session.
                            m_tableLines.Add(new ReflexSummaryTableLineModel(group.items, m_frequencies, session.Earside, group.outputType));
                        }
                    }
                }
            }
        }
    }
}
