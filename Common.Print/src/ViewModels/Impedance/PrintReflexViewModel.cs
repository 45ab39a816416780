/*
 * Turns impedance reflex data into printable rows and data sets. ReflexSummaryTableLineModel
 * builds the text cells for one ear, with one cell per frequency, from the reflex data lines.
 * PrintReflexViewModel copies the reflex data set of the left and right Imp sessions into two
 * collections each time Sessions is set. Those collections are exposed to the reflex view that
 * Load creates. Clone copies a set of properties, and the clone refills its own collections
 * through its Sessions setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Impedance;
using Common.Data.Common;
using Common.Data.Impedance.Reflex;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Impedance;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Localization.Properties;

namespace Common.Print.ViewModels.Impedance
{
    // Inside the namespace, so Resources names the suite strings, not the namespace Common.Print.Resources.
    using Resources = Common.Localization.Properties.Resources;

    public class ReflexSummaryTableLineModel
    {
        private readonly Earside m_earside;
        private readonly List<ReflexDataLine> m_reflexData;
        private readonly ImpOutputType m_outputType;
        /// <summary>
        /// The frequencies fix the column order. Each frequency adds exactly one cell to Data, even
        /// when it is repeated or has no data, so cell positions always line up with the
        /// frequencies.
        /// </summary>
        private readonly ObservableCollection<int> m_frequencies= new ObservableCollection<int>();

        public List<string> Data { get; } = new List<string>();

        public ReflexSummaryTableLineModel(List<ReflexDataLine> reflexData, IEnumerable<int> frequencies, Earside earside, ImpOutputType outputType)
        {
            if (frequencies != null)
            {
                m_frequencies.AddRange(frequencies);
            }
            
            m_reflexData = reflexData;

            m_earside = earside;
            m_outputType = outputType;

            foreach (var frequency in m_frequencies)
            {
                // Takes the first line for this frequency; with null reflex data or no matching
                // line the cell is empty.
                var reflexDataLine = m_reflexData?.Where(n => n.Frequency == frequency).FirstOrDefault();

                if (reflexDataLine == null)
                {
                    Data.Add("");
                }
                else
                {
                    // A found reflex wins. Its cell shows the level, the dB text and the maximum
                    // impedance level formatted with N2, so 0.0345 prints as 0.03 in a culture
                    // using a decimal point.
                    var reflexCurveData = reflexDataLine.Where(n => n.Status == ReflexStatus.Found).FirstOrDefault();

                    if (reflexCurveData != null)
                    {
                        Data.Add($"{reflexCurveData.Level} {Common.Localization.Properties.Resources.dB} ({(reflexCurveData.MaxImpedanceLevel).ToString("N2")} {Resources.MilliLitre_Symbol})");
                    }
                    else
                    {
                        // With no found reflex, the not-found entry with the highest level is
                        // shown after the short no-response text.
                        reflexCurveData = reflexDataLine
                            .Where(n => n.Status == ReflexStatus.NotFound)
                            .OrderByDescending(y => y.Level)
                            .FirstOrDefault();

                        // A line with neither a present nor a not-present entry gets an empty
                        // cell, so the later values stay in their columns.
                        Data.Add(reflexCurveData != null
                            ? $"{EnumResources.short_Common_Interfaces_Enums_AudStatus_NoResponse} ({reflexCurveData.Level} {Resources.dB}/{(reflexCurveData.MaxImpedanceLevel).ToString("N2")} {Resources.MilliLitre_Symbol})"
                            : "");
                    }
                }
            }
        }

        public Earside Earside => m_earside;

        public ImpOutputType OutputType => m_outputType;

        /// <summary>
        /// Falls back to Probe226 when the reflex data is null or empty.
        /// </summary>
        public ImpSignalType SignalType => m_reflexData?.FirstOrDefault()?.SignalType ?? ImpSignalType.Probe226;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PrintReflexViewModel : PrintElementViewModel
    {
        private PrintReflexView m_reflexView;
        /// <summary>
        /// Index 0 backs LeftDataSet and index 1 backs RightDataSet.
        /// </summary>
        private readonly IObservableCollection<ReflexDataLine>[] m_dataSets = {new AsyncObservableCollection<ReflexDataLine>(), new AsyncObservableCollection<ReflexDataLine>() };

        public PrintReflexViewModel()
        {
            Name = PrintModuleResources.IMPReflexHeader;
            GroupId = PrintElementGroupId.Imp;
            // Read once at construction; it stays null when no ImpSettings are available.
            TympSettings = SuiteProps.GetSetting<ImpSettings>()?.TympSettings;
            StatusText = EnumLocalizationConverter.Convert(TestId.Reflex, null);
            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        public TympSettings TympSettings { get; }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 270;

        /// <summary>
        /// Read from the general settings on every get, so a changed setting applies without
        /// reloading.
        /// </summary>
        public bool SwapEarsides => SettingsManager.GetSetting<GeneralSettings>().SwitchDualGraphs;

        public override bool Load(bool printing)
        {
            m_reflexView = new PrintReflexView(this);
            Content = m_reflexView;

            if (Content != null)
            {
                if (!printing)
                    SettingsView = new EmptyElementSettingsView(this);

                return true;
            }

            return false;
        }
        

        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;
                UpdateTympCurves();
            }
        }

        private void UpdateTympCurves()
        {
            // With no sessions, tympSessions is null and both collections are cleared and left
            // empty.
            var tympSessions = Sessions?.Where(n => n.ModuleId == ModuleId.Imp);

            for (int i = 0; i < 2; ++i)
            {
                
                m_dataSets[i].Clear();
                // For each ear, the first Imp session of that ear is used, and within it the first
                // data set with the Reflex test id. That set is only copied when it is a
                // ReflexDataSet.
                if (tympSessions?.FirstOrDefault(n=>n.Earside==EarsideExtensions.ToEarside(i))?.FirstOrDefault(n => n.TestId == TestId.Reflex) is ReflexDataSet dataSet)
                {
                    foreach (var reflexDataLine in dataSet)
                    {
                        m_dataSets[i].Add(reflexDataLine);
                    }
                }
            }
        }

        public IObservableCollection<ReflexDataLine> LeftDataSet => m_dataSets[0];

        public IObservableCollection<ReflexDataLine> RightDataSet => m_dataSets[1];

        /// <summary>
        /// The clone shares the content, settings view and view objects by reference. Assigning
        /// Sessions through the setter fills the clone's own left and right collections.
        /// </summary>
        public override object Clone()
        {
            var element = new PrintReflexViewModel();

            element.Content = Content;
            element.HasUnsavedData = HasUnsavedData;
            element.Sessions = Sessions;
            element.Client = Client;
            element.User = User;
            element.MinWidth = MinWidth;
            element.MinHeight = MinHeight;
            element.SettingsView = SettingsView;
            element.View = View;
            element.GroupId = GroupId;
            element.Name = Name;

            return element;
        }
    }
}
