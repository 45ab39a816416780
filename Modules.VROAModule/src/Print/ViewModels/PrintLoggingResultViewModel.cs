/*
 * A print element that shows VRA logging results: it owns a VRALoggingViewModel, shows it through
 * VRALoggingControlView, and pushes its settings into it (frequency, transducer and ear filters,
 * hide-extra-data and the split options). Only members marked JsonProperty are saved. Just before
 * saving, the checked frequencies are copied into AvailableFrequencies, and Load turns that list
 * back into SelectedFrequency check states. Assigning Sessions selects the VROA session, and
 * LoadData hands the traditional VRA data set and the current filters to the logging model.
 * Toggling a nested SelectedFrequency or SelectedTransducer recomputes the checked set and writes
 * it into the logging model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Common.Data.VROA;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Modules.VROAModule.Print.Views;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.Views;
using Newtonsoft.Json;
using Common.Interfaces.ModuleInterface;

namespace Modules.VROAModule.Print.ViewModels
{
    /// <summary>
    /// OptIn limits JSON to JsonProperty members, so SelectedFrequencies and FrequenciesFilter are
    /// never saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintLoggingResultViewModel : PrintElementViewModel
    {
        #region Class Definition

        /// <summary>
        /// SelectedFrequencies is still null here, so UpdateSelectedFrequencies takes its creation
        /// branch and runs no IsSelected setters. That matters because no logging model exists yet.
        /// </summary>
        public PrintLoggingResultViewModel()
        {
            Name = "Logging Results";
            GroupId = PrintElementGroupId.VROA;
            StatusText = Name;
            UpdateSelectedFrequencies();
            
        }

        #endregion

        #region Private Variables
        /// <summary>
        /// The default transducer set used when none are saved or any saved entry is Unknown.
        /// </summary>
        private readonly TransducerType[] allTransducers = { TransducerType.None, TransducerType.AC, TransducerType.BC };
        private bool m_hideExtraData;
        private bool m_isSplitByFrequency;
        private bool m_isSplitByTransducer;
        /// <summary>
        /// The default checked frequencies, replaced by the saved list when one is deserialized.
        /// </summary>
        private IList<int> m_availableFrequencies = new List<int>(4) { 500, 1000, 2000, 4000 };
        private IList<SelectedTransducer> m_availableTransducers;
        private VRALoggingViewModel m_loggingViewModel;
        private List<int> m_frequenciesFilter = new List<int>();
        private ISession m_vroaSession;
        private Earside m_selectedEarside = Earside.None;
        private List<TransducerType> m_transducersFilter = new List<TransducerType>();

        #endregion

        #region Internal-by-Design Methods

        /// <summary>
        /// Json.NET honors this attribute, so the saved list mirrors the check boxes: with 1000 and
        /// 4000 checked it becomes [1000, 4000]. If SelectedFrequencies is null it becomes null.
        /// </summary>
        [OnSerializing]
        internal void OnSerializing(StreamingContext context)
        {
            AvailableFrequencies = SelectedFrequencies
                ?.Where(f => f.IsSelected)
                .Select(f => f.Frequency)
                .ToList();
        }

        #endregion

        /// <summary>
        /// The logging model is created before UpdateSelectedFrequencies because its update branch
        /// sets IsSelected, which writes into m_loggingViewModel. Content is rebuilt on every call,
        /// and every path returns true.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            if (m_loggingViewModel == null)
            {
                m_loggingViewModel = new VRALoggingViewModel(SeldavexServiceProvider.ResolveOrDefault<IModuleController>(), true);
            }

            Content = new VRALoggingControlView(m_loggingViewModel);

            bool updateEarSettings = false;

            UpdateSelectedFrequencies();
       
            // A list that was never deserialized, or that holds Unknown, is rebuilt from
            // allTransducers, and the ear and extra-data settings are reset to Left and hidden.
            if (m_availableTransducers == null || m_availableTransducers.Any(t => t.TransducerType == TransducerType.Unknown))
            {
                updateEarSettings = true;
                UpdateAvailableTransducers();
            }

            if (updateEarSettings)
            {
                HideExtraData = true;
                SelectedEarside = Earside.Left;
            }

            LoadData();

            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new Views.PrintLoggingResultSettingsView(this);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Uses the first data set of the VROA session whose TestId is TraditionalVRA, and changes
        /// nothing when that set is missing or empty.
        /// </summary>
        private void LoadData()
        {
            var vroaDataSet = m_vroaSession?.FirstOrDefault(n => n.TestId == TestId.TraditionalVRA) as VROADataSet;
            if (vroaDataSet == null || !vroaDataSet.Any())
            {
                return;
            }

            if (m_loggingViewModel == null)
            {
                m_loggingViewModel = new VRALoggingViewModel(SeldavexServiceProvider.ResolveOrDefault<IModuleController>(), true);
            }

            m_loggingViewModel.DataSet = vroaDataSet;
            m_loggingViewModel.HideExtraData = m_hideExtraData;
            m_loggingViewModel.FrequenciesFilter = SelectedFrequencies.Where(s => s.IsSelected).Select(f => f.Frequency).ToList();
            m_loggingViewModel.TransducersFilter = SelectedTransducers?.Where(s => s.IsSelected).Select(f => f.TransducerType).ToList();
            m_loggingViewModel.IsSplitByFrequency = m_isSplitByFrequency;
            m_loggingViewModel.IsSplitByTransducer = m_isSplitByTransducer;
            // Earside.None means no ear is singled out, so all three ear values are passed.
            m_loggingViewModel.EarsFilter = m_selectedEarside == Earside.None
                ? new List<Earside>(3){Earside.Left, Earside.Right, Earside.Both}
                : new List<Earside>(1){m_selectedEarside};
        }

        /// <summary>
        /// After the first call the list is reused and only the IsSelected values change. Each
        /// change fires the item's setter, which pushes the filter again.
        /// </summary>
        private void UpdateSelectedFrequencies()
        {
            if (SelectedFrequencies == null)
            {
                SelectedFrequencies = new List<SelectedFrequency>();

                foreach (var availableFrequency in AudConstants.Frequencies)
                {
                    SelectedFrequencies.Add(new SelectedFrequency(this, availableFrequency, m_availableFrequencies?.Contains(availableFrequency) ?? false));
                }
            }
            else
            {
                foreach (var f in SelectedFrequencies)
                {
                    f.IsSelected = (m_availableFrequencies?.Contains(f.Frequency)) ?? false;
                }
            }
        }

        /// <summary>
        /// For example, null input gives None, AC and BC, all unchecked. Input [AC checked, BC
        /// unchecked] with sessions present keeps AC and BC, with AC checked. Empty sessions or any
        /// Unknown entry switch to allTransducers, each matched by name against the input. Null
        /// Sessions does not count as empty.
        /// </summary>
        private void UpdateAvailableTransducers(IList<SelectedTransducer> selectedTransducerIds = null)
        {
            m_availableTransducers = new List<SelectedTransducer>();

            var ids = selectedTransducerIds?.Select(t => t.TransducerType).ToArray();

            var transducers = Sessions?.Count == 0 || selectedTransducerIds == null || selectedTransducerIds.Any(t => t.TransducerType == TransducerType.Unknown) ?
                    allTransducers : ids;

            if (selectedTransducerIds == null)
            {
                foreach (var transducerType in transducers)
                {
                    m_availableTransducers.Add(new SelectedTransducer(this, transducerType));
                }

                return;
            }

            foreach (var transducer in transducers)
            {
                var curTransducer = selectedTransducerIds.FirstOrDefault(f => f.TransducerName == transducer.ToString());

                m_availableTransducers.Add(new SelectedTransducer(this, transducer, curTransducer?.IsSelected ?? false));
            }
        }

        #region Public Properties
        public override double? DefaultHeight => 600;

        public override double? DefaultWidth => 750;

        /// <summary>
        /// Replace makes Json.NET create a new list rather than add saved values to the four
        /// defaults.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public IList<int> AvailableFrequencies 
        {
            get => m_availableFrequencies;
            set => SetProperty(value, ref m_availableFrequencies);
        }

        [JsonIgnore]
        public List<int> FrequenciesFilter
        {
            get => m_frequenciesFilter;
            set
            {
                if (SetProperty(value, ref m_frequenciesFilter) && m_loggingViewModel != null)
                {
                    m_loggingViewModel.FrequenciesFilter = value;
                }
            }
        }

        [JsonIgnore, CloneIgnore]
        public IList<SelectedFrequency> SelectedFrequencies { get; private set; }

        /// <summary>
        /// The push also happens when the value is unchanged but the logging model disagrees, which
        /// brings a newly created model into line.
        /// </summary>
        [JsonProperty]
        public bool HideExtraData
        {
            get => m_hideExtraData;
            set
            {
                if (SetProperty(value, ref m_hideExtraData) || m_loggingViewModel?.HideExtraData != value)
                {
                    if (m_loggingViewModel != null)
                    {
                        m_loggingViewModel.HideExtraData = value;
                    }
                }
            }
        }

        [JsonProperty]
        public bool IsSplitByFrequency
        {
            get => m_isSplitByFrequency;
            set
            {
                if (SetProperty(value, ref m_isSplitByFrequency) && m_loggingViewModel != null)
                {
                    m_loggingViewModel.IsSplitByFrequency = value;
                }
            }
        }

        [JsonProperty]
        public bool IsSplitByTransducer
        {
            get => m_isSplitByTransducer;
            set
            {
                if (SetProperty(value, ref m_isSplitByTransducer) && m_loggingViewModel != null)
                {
                    m_loggingViewModel.IsSplitByTransducer = value;
                }
            }
        }

        /// <summary>
        /// None is expanded into Left, Right and Both, matching LoadData.
        /// </summary>
        [JsonProperty]
        public Earside SelectedEarside
        {
            get => m_selectedEarside;
            set
            {
                if (SetProperty(value, ref m_selectedEarside) && m_loggingViewModel != null)
                {
                    if (m_selectedEarside == Earside.None)
                    {
                        m_loggingViewModel.EarsFilter = new List<Earside>(3){Earside.Left, Earside.Right, Earside.Both};
                    }
                    else
                    {
                        m_loggingViewModel.EarsFilter = new List<Earside> { m_selectedEarside };
                    }
                }
            }
        }

        /// <summary>
        /// The setter stores nothing directly; it rebuilds m_availableTransducers from the given
        /// items, which is how deserialized transducers are restored.
        /// </summary>
        [JsonProperty]
        public IList<SelectedTransducer> SelectedTransducers
        {
            get => m_availableTransducers;
            set => UpdateAvailableTransducers(value);
        }

        [JsonProperty]
        public List<TransducerType> TransducersFilter
        {
            get => m_transducersFilter;
            set
            {
                if (SetProperty(value, ref m_transducersFilter) && m_loggingViewModel != null)
                {
                    m_loggingViewModel.TransducersFilter = value;
                }
            }
        }

        /// <summary>
        /// LoadData runs only when a VROA session is found; otherwise the previous m_vroaSession
        /// value remains.
        /// </summary>
        [CloneIgnore]
        public override IList<ISession> Sessions 
        { 
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                if (Sessions != null)
                {
                    m_vroaSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.VROA);
                    if (m_vroaSession != null)
                    {
                        LoadData();
                    }
                }
            }
        }

        #endregion

        #region Nested type: SelectedFrequency

        /// <summary>
        /// Keeps a reference to its owner so a toggle can rebuild the frequency filter from all
        /// sibling items.
        /// </summary>
        public class SelectedFrequency : PropertyChangeHelper
        {
            private readonly PrintLoggingResultViewModel m_editor;
            private bool m_isSelected;

            public SelectedFrequency(PrintLoggingResultViewModel editor, int frequency, bool isSelected = false)
            {
                m_editor = editor;
                m_isSelected = isSelected;
                Frequency = frequency;
            }

            public int Frequency { get; set; }

            public bool IsSelected
            {
                get => m_isSelected;
                set
                {
                    if (SetProperty(value, ref m_isSelected))
                    {
                        m_editor.m_loggingViewModel.FrequenciesFilter = m_editor.SelectedFrequencies
                            .Where(s => s.IsSelected)
                            .Select(f => f.Frequency)
                            .ToList();
                    }
                }
            }
        }

        #endregion

        #region Nested type: SelectedTransducer

        /// <summary>
        /// A toggle goes through the owner's TransducersFilter setter, which reaches the logging
        /// model only once it exists.
        /// </summary>
        public class SelectedTransducer : PropertyChangeHelper
        {
            private readonly PrintLoggingResultViewModel m_editor;
            private bool m_isSelected;
            private TransducerType m_transducer;

            public SelectedTransducer(PrintLoggingResultViewModel editor, TransducerType t, bool isSelected = false)
            {
                m_editor = editor;
                m_isSelected = isSelected;
                m_transducer = t;
            }

            public bool IsSelected
            {
                get => m_isSelected;
                set
                {
                    if (SetProperty(value, ref m_isSelected))
                    {
                        var result = m_editor.SelectedTransducers.Where(s => s.IsSelected);
                        m_editor.TransducersFilter = result.Select(i => i.m_transducer).ToList();                  
                    }
                }
            }

            [JsonIgnore]
            public string TransducerName => m_transducer.ToString();

            public TransducerType TransducerType
            {
                get => m_transducer;
                set => SetProperty(value, ref m_transducer);
            }
        }

        #endregion
    }

    /// <summary>
    /// Adds nothing to its base class, so it behaves identically under a second type name.
    /// </summary>
    public class LoggingResultViewModel : PrintLoggingResultViewModel
    {
        public LoggingResultViewModel()
        {
        }
    }
}
