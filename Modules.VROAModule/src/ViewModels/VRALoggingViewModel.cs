/*
 * Builds the grouped, filtered list of responses logged by the traditional VRA test. It either
 * follows a running test, rebuilding when a point is logged or the test's data set changes, or it
 * shows stored data handed in through DataSet. Every setter of the data, filters and split flags
 * calls Update. Update clears Groups and builds them again from Points: the curves' logs are
 * flattened and ordered by time, filtered, grouped by ear and, when split, by frequency and
 * transducer, sorted and titled. VRALoggingPoint turns each response into the text shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;
using Newtonsoft.Json.Linq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using VRALogData = Modules.VROAModule.ViewModels.TraditionalVRATestViewModel.VRALogData;
using VRAPoint = Modules.VROAModule.ViewModels.TraditionalVRATestViewModel.VRAPoint;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// The responses logged in the traditional VRA test, in groups per ear (and per frequency and
    /// transducer when split), filtered by ear, frequency and transducer: the log window of the
    /// test and the logging result element of the print.
    /// </summary>
    public class VRALoggingViewModel : BaseViewModel, IWindowViewModel, IDisposable
    {
        /// <summary>
        /// Null when the stored-data constructor is used; Dispose checks this before unsubscribing.
        /// </summary>
        private readonly TraditionalVRATestViewModel m_testViewModel;
        private AudiometryDataSet m_dataSet;
        private bool m_hideExtraData;
        private bool m_isSplitByFrequency;
        private bool m_isSplitByTransducer;
        private List<int> m_frequenciesFilter;
        private List<TransducerType> m_transducersFilter;
        private List<Earside> m_earsFilter;

        /// <summary>
        /// The log of a running test, following its data and the responses logged.
        /// </summary>
        public VRALoggingViewModel(TraditionalVRATestViewModel testViewModel)
        {
            m_testViewModel = testViewModel;
            VRACommonSettings = testViewModel.VRACommonSettings;
            m_testViewModel.PointLogged += OnPointLogged;
            m_testViewModel.PropertyChanged += OnTestViewModelPropertyChanged;
            // Assigning through the property runs Update, so points the test logged already are
            // shown at once.
            DataSet = testViewModel.DataSet;
        }

        /// <summary>
        /// The log of stored data, which is handed in through <see cref="DataSet"/>.
        /// </summary>
        public VRALoggingViewModel(IModuleController moduleController, bool isPrint)
        {
            // With no module controller the settings stay null.
            VRACommonSettings = moduleController?.SettingsManager.GetSetting<VRACommonSettings>();
            IsPrint = isPrint;
        }

        public Type WindowsType => typeof(VRALoggingView);

        public bool IsPrint { get; }

        public VRACommonSettings VRACommonSettings { get; }

        public ObservableCollection<VRALoggingGroup> Groups { get; } = new ObservableCollection<VRALoggingGroup>();

        public AudiometryDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                // There is no equality check here: assigning the same set again still rebuilds the
                // groups, and no change notification is raised.
                m_dataSet = value;
                Update();
            }
        }

        /// <summary>
        /// Shows only the result and level of each response, without its trial and time.
        /// </summary>
        public bool HideExtraData
        {
            get => m_hideExtraData;
            set
            {
                // SetProperty returns true only when the value changes, so the groups are rebuilt
                // only on a real change.
                if (SetProperty(value, ref m_hideExtraData))
                {
                    Update();
                }
            }
        }

        public bool IsSplitByFrequency
        {
            get => m_isSplitByFrequency;
            set
            {
                if (SetProperty(value, ref m_isSplitByFrequency))
                {
                    Update();
                }
            }
        }

        public bool IsSplitByTransducer
        {
            get => m_isSplitByTransducer;
            set
            {
                if (SetProperty(value, ref m_isSplitByTransducer))
                {
                    Update();
                }
            }
        }

        /// <summary>
        /// The frequencies shown; null or empty shows all.
        /// </summary>
        public List<int> FrequenciesFilter
        {
            get => m_frequenciesFilter;
            set
            {
                // The list is kept by reference: changing its contents later does not rebuild the
                // groups until a list is assigned again.
                m_frequenciesFilter = value;
                Update();
            }
        }

        public List<TransducerType> TransducersFilter
        {
            get => m_transducersFilter;
            set
            {
                m_transducersFilter = value;
                Update();
            }
        }

        public List<Earside> EarsFilter
        {
            get => m_earsFilter;
            set
            {
                m_earsFilter = value;
                Update();
            }
        }

        /// <summary>
        /// Empties the log shown, as the test's data was cleared.
        /// </summary>
        public void Clear()
        {
            // Only the shown groups are emptied; the data set is kept, so the next Update brings
            // its points back.
            Groups.Clear();
        }

        public void Dispose()
        {
            if (m_testViewModel != null)
            {
                // Unsubscribing lets the test view model stop calling this log once the window is
                // gone.
                m_testViewModel.PointLogged -= OnPointLogged;
                m_testViewModel.PropertyChanged -= OnTestViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Each logged point rebuilds every group from the data set, not just the one the point
        /// belongs to.
        /// </summary>
        private void OnPointLogged(VRAPoint point) => Update();

        private void OnTestViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TraditionalVRATestViewModel.DataSet))
            {
                // Following the test's new data set rebuilds the log from it.
                DataSet = m_testViewModel.DataSet;
            }
        }

        /// <summary>
        /// The responses of the curves' logs, in logged order.
        /// </summary>
        public IEnumerable<VRAPoint> Points => m_dataSet == null
            ? Enumerable.Empty<VRAPoint>()
            : m_dataSet.Select(c => GetLogData(c.ExtraData)).Where(l => l?.Points != null).SelectMany(l => l.Points).OrderBy(p => p.CreatedTime ?? 0);

        /// <summary>
        /// Stored logs come back from JSON as plain objects.
        /// </summary>
        private static VRALogData GetLogData(object extraData)
        {
            // A log held in memory is used as it is and a JToken is converted; anything else gives
            // null, which Points skips.
            return extraData as VRALogData ?? (extraData as JToken)?.ToObject<VRALogData>();
        }

        private bool IsShown(VRAPoint point)
        {
            // A null or empty filter lets every point through; a point is shown only when it
            // passes all three filters.
            return (m_earsFilter == null || m_earsFilter.Count == 0 || m_earsFilter.Contains(point.Earside))
                && (m_frequenciesFilter == null || m_frequenciesFilter.Count == 0 || m_frequenciesFilter.Contains(point.Frequency))
                && (m_transducersFilter == null || m_transducersFilter.Count == 0 || m_transducersFilter.Contains(point.TransducerType));
        }

        private void Update()
        {
            Groups.Clear();
            // When not split, the key uses 0 and TransducerType.Undefined, so all points of one
            // ear share a group; for example, two Both points at 1000 Hz and 2000 Hz form one
            // group, or two groups when split by frequency.
            var groups = Points.Where(IsShown).GroupBy(p => new
            {
                p.Earside,
                Frequency = m_isSplitByFrequency ? p.Frequency : 0,
                TransducerType = m_isSplitByTransducer ? p.TransducerType : TransducerType.Undefined,
            });
            // Groups follow the enum order of the ear, then the frequency, then the transducer;
            // inside a group, GroupBy keeps the time order that Points gives.
            foreach (var group in groups.OrderBy(g => g.Key.Earside).ThenBy(g => g.Key.Frequency).ThenBy(g => g.Key.TransducerType))
            {
                var title = group.Key.Earside.ToString();
                if (m_isSplitByFrequency)
                {
                    // For example, a Both group at 1000 Hz is titled "Both 1000 Hz".
                    title += $" {group.Key.Frequency} Hz";
                }
                if (m_isSplitByTransducer)
                {
                    title += $" {group.Key.TransducerType}";
                }
                // ToList fixes each group's points when it is built; later logs show only after
                // the next Update.
                Groups.Add(new VRALoggingGroup(title, group.Select(p => new VRALoggingPoint(p, m_hideExtraData)).ToList()));
            }
        }
    }

    /// <summary>
    /// One group of the log: its title and responses.
    /// </summary>
    public class VRALoggingGroup
    {
        public VRALoggingGroup(string title, IList<VRALoggingPoint> points)
        {
            Title = title;
            Points = points;
        }

        public string Title { get; }

        public IList<VRALoggingPoint> Points { get; }
    }

    /// <summary>
    /// One response of the log as shown.
    /// </summary>
    public class VRALoggingPoint
    {
        public VRALoggingPoint(VRAPoint point, bool hideExtraData)
        {
            Point = point;
            // "0.#" shows at most one decimal: 40 gives "40" and 42.5 gives "42.5".
            Level = $"{point.Level:0.#}";
            Text = point.Result.ToString();
            // When extra data is hidden, the text is the result alone.
            if (!hideExtraData)
            {
                Text += $" {point.Frequency} Hz";
                if (point.IsNoSoundTrial.HasValue)
                {
                    // The flag prints as True or False right after NST, giving "NSTTrue" or
                    // "NSTFalse".
                    Text += $" NST{point.IsNoSoundTrial}";
                }
                if (point.CreatedTime.HasValue)
                {
                    // The created time is read as DateTime ticks and shown as the time of day, so
                    // a full text reads like the result followed by " 1000 Hz NSTFalse 10:15:30".
                    Text += $" {new DateTime(point.CreatedTime.Value):HH:mm:ss}";
                }
            }
        }

        public VRAPoint Point { get; }

        public string Text { get; }

        public string Level { get; }
    }
}
