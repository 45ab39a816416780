/*
 * Prints SISI results as a table for one ear. The constructor limits Frequencies to values up to
 * 8000. Load sets a new PrintSisiTableView as Content and updates the curve data. Setting Sessions
 * picks the first Aud session and updates the curves again. SisiCurveData always exposes the same
 * readonly list instance.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Data;
using Common.Data.Aud.Sisi;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Sisi;
using Common.Print.Views.Standard;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels.Aud.Sisi
{
    /// <summary>
    /// <see cref="PrintElementEarsideViewModel"/> implementation that works with a single ear data set (SISI)
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class PrintSisiTableViewModel : PrintElementEarsideViewModel
    {
        private List<int> m_frequencies = new List<int>();
        private readonly List<SisiCurveData> m_sisiDataCurve = new List<SisiCurveData>();
        /// <summary>
        /// Shared by all instances; the constructor keeps 125 through 8000, which is 11 of its 17
        /// entries.
        /// </summary>
        private static readonly List<int> m_allFrequencies = new List<int>
        {
            125,250,500,750,1000,1500,2000,3000,4000,6000,8000,
            10000,12000,14000,16000,18000,20000
        };

        private ISession m_audSession;

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public PrintSisiTableViewModel()
        {
            Name = PrintModuleResources.AUDSisiTableHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;
            // Where and ToList build a new list, so the shared static list is never handed out
            // through Frequencies.
            Frequencies = m_allFrequencies.Where(n => n <= 8000).ToList();
        }

        #endregion

        /// <summary>
        /// <see cref="PrintElementViewModel.DefaultWidth"/>
        /// </summary>
        public override double? DefaultWidth => DefaultHalfPageWidth;

        /// <summary>
        /// <see cref="PrintElementViewModel.DefaultHeight"/>
        /// </summary>
        public override double? DefaultHeight => 275;

        #region Loading

        /// <summary>
        /// <see cref="PrintElementViewModel.Load"/>
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);
            // The table view is set before the curves are updated, and Content then decides the
            // return value.
            UpdateTableView();
            UpdateSisiCurves();

            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new EmptyElementSettingsView();
                }
                return true;
            }
            return false;
        }

        private void UpdateTableView()
        {
			Content = new PrintSisiTableView(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// All SISI Curve data points to be displayed.
        /// </summary>
        public List<SisiCurveData> SisiCurveData => m_sisiDataCurve;

        /// <summary>
        /// The list of frequencies to be used when displaying the curve.
        /// </summary>
        public List<int> Frequencies
        {
            get { return m_frequencies; }
            private set
            {
                // Equals on a List<int> compares references, so a new list with the same values
                // still replaces the field and raises a change.
                if (Equals(value, m_frequencies))
                {
                    return;
                }
                m_frequencies = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// <see cref="PrintElementViewModel.Sessions"/>
        /// </summary>
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;
                // m_audSession keeps its previous value when Sessions is set to null.
                if (Sessions != null)
                {
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }
                // Runs after m_audSession is chosen so the curve update sees the new session, and
                // it runs even when no Aud session is found.
                UpdateSisiCurves();
            }
        }

        #endregion
    }
}
