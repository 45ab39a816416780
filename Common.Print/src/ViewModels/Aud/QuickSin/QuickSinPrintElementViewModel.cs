/*
 * Prints QuickSIN results either as a graph or as the scored sentences, depending on
 * ShowSentences. Setting Sessions picks the first Aud session and its QuickSin data set. Assigning
 * DataSet rebuilds DataPoints with one wrapper per data point, and the views read from those
 * wrappers. Load and each ShowSentences change create a fresh view for Content, and Clone copies
 * the state into a new element through the same setters.
 */
using System.Collections.Generic;
using System.Linq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Aud.QuickSin;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.QuickSin;
using Common.Print.Views.Standard;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.QuickSin
{
    /// <summary>
    /// Implementation of <see cref="PrintElementViewModel"/> for QuickSIN results
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class QuickSinPrintElementViewModel : PrintElementViewModel
    {
        /// <summary>
        /// Replaced only when Sessions is set to a non-null list.
        /// </summary>
        private ISession m_audSession;
        private QuickSinDataSet m_dataSet;
        private readonly ObservableCollection<QuickSinDataPointViewModel> m_dataPoints = new ObservableCollection<QuickSinDataPointViewModel>();
        private bool m_showSentences;

        /// <summary>
        /// Default ctor.
        /// </summary>
        public QuickSinPrintElementViewModel()
        {
            Name = PrintModuleResources.AUDQuickSINHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;
            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        /// <summary>
        /// <see cref="PrintElementViewModel.DefaultWidth"/>
        /// </summary>
        public override double? DefaultWidth => 300d;

        /// <summary>
        /// <see cref="PrintElementViewModel.DefaultHeight"/>
        /// </summary>
        public override double? DefaultHeight => 125d;

        private void UpdateGraphView()
        {
            // A new view is created on each call and replaces whatever Content held.
            if (m_showSentences)
            {
                var sentenceView = new QuickSinSentencePrintElementView(this);
                Content = sentenceView;
            }
            else
            {
                var quickSinPrintElementView = new QuickSinPrintElementView(this);
                Content = quickSinPrintElementView;
            }
        }

        /// <summary>
        /// <see cref="PrintElementViewModel.Load"/>
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);
            UpdateGraphView();

            if (!printing)
            {
                SettingsView = new QuickSinShowSentenceSettingsView(this);
            }

            // Returns true in every case, without checking Content.
            return true;
        }

        [CloneIgnore]
        /// <summary>
        /// <see cref="PrintElementViewModel.Sessions"/>
        /// </summary>
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    // Uses the first session with the Aud module id, and a data set is looked up
                    // only when such a session exists.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }
                if (m_audSession != null)
                {
                    // The explicit cast throws if the matching entry is not a QuickSinDataSet.
                    // When nothing matches, DataSet becomes null and DataPoints is left empty.
                    DataSet = (QuickSinDataSet)m_audSession.FirstOrDefault(n=>n.TestId == TestId.QuickSin);
                }
            }
        }

        [CloneIgnore]
        public QuickSinDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                m_dataSet = value;
                // Clearing first means no wrappers from a previous data set remain, and a null
                // value leaves the collection empty.
                m_dataPoints.Clear();
                if (m_dataSet != null)
                {
                    foreach (var dataPoint in m_dataSet)
                    {
                        m_dataPoints.Add(new QuickSinDataPointViewModel(dataPoint));
                    }
                }
                // Raised on every assignment, even when the same data set is set again.
                OnPropertyChanged();
            }
        }

        [CloneIgnore]
        public ObservableCollection<QuickSinDataPointViewModel> DataPoints => m_dataPoints;

        /// <summary>
        /// Determines if the scored sentences are displayed instead of the graph.
        /// </summary>
        [JsonProperty]
        public bool ShowSentences
        {
            get => m_showSentences;
            set
            {
                if (SetProperty(value, ref m_showSentences))
                {
                    UpdateGraphView();
                }
            }
        }

        public override object Clone()
        {
            // Initializers run in order. Sessions first fills DataSet from the session, and then
            // DataSet = m_dataSet replaces it with this element's data set. ShowSentences = true
            // triggers UpdateGraphView, so the Content copied earlier is replaced by a new
            // sentence view bound to the clone.
            var model = new QuickSinPrintElementViewModel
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
                Name = Name,
                DataSet = m_dataSet,
                ShowSentences = m_showSentences,
            };
            // Source points are copied only when no data set has filled the clone's points.
            if (m_dataSet == null)
            {
                model.DataPoints.AddRange(DataPoints);
            }
            return model;
        }
    }
}
