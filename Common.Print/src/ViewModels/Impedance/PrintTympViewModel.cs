/*
 * Builds a printable tympanometry graph element for one ear side. Load creates a
 * TympGraphViewModel with the current TympSettings in printing mode, wraps it in a TympGraphView
 * with a minimum size of 100 by 100, and places it in Content. It then fills TympCurveViewModels
 * from every Imp session in Sessions. The element exposes its curve and overlay lists through
 * ITympDataViewModel, and the graph view model is handed this object. A Sessions change rebuilds
 * the curves; an ear side change rebuilds both the graph and the curves. Clone copies the element
 * together with both lists.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Common;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Impedance.Tymp;
using Common.ElvaNia.Module.Views.Impedance.Tymp;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Impedance
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintTympViewModel : PrintElementEarsideViewModel, ITympDataViewModel
    {
        /*--------------------------------------------------------------------*/

        private readonly IObservableCollection<TympCurveViewModel> m_tympCurveViewModels = new AsyncObservableCollection<TympCurveViewModel>();
        /// <summary>
        /// Nothing in this class adds to this list except Clone, which copies the source element's
        /// overlays into the clone.
        /// </summary>
        private readonly IObservableCollection<TympCurveViewModel> m_overlayCurveViewModels = new ObservableCollection<TympCurveViewModel>();
        private TympGraphView m_tympGraphView;

        /*--------------------------------------------------------------------*/

        public PrintTympViewModel()
        {
            // The side starts at the enum's default value rather than Both.
            m_earside = default(Earside);
            Name = PrintModuleResources.IMPTympGraphHeader;
            GroupId = Print.Data.Enums.PrintElementGroupId.Imp;
        }

        /*--------------------------------------------------------------------*/

        public override double? DefaultWidth
        {
            // The element has a fixed default size of 200 by 245.
            get { return 200; }
        }

        /*--------------------------------------------------------------------*/

        public override double? DefaultHeight
        {
            get { return 245; }
        }

        private void UpdateGraphgView()
        {
            // TympSettings is read from SettingsManager at call time, so a rebuild picks up the
            // current settings.
            var model = new TympGraphViewModel(m_earside, this, TympSettings, true) { IsPrinting = true };
            m_tympGraphView = new TympGraphView(model) { MinHeight = 100, MinWidth = 100 };
            Content = m_tympGraphView;
        }

        /*--------------------------------------------------------------------*/

        private Config.TestSettings.Impedance.ImpSettings ImpSettings
        {
            // Fetched from SettingsManager on every access; no copy is kept.
            get { return SettingsManager.GetSetting<Config.TestSettings.Impedance.ImpSettings>(); }
        }

        /*--------------------------------------------------------------------*/
        private Config.TestSettings.Impedance.TympSettings TympSettings
        {
            get { return ImpSettings.TympSettings; }
        }

        /*--------------------------------------------------------------------*/

        public override bool Load(bool printing)
        {
            base.Load(printing);
            UpdateGraphgView();
            UpdateTympCurves();
            // A new left/right settings view replaces the previous one on every non-printing Load.
            if (!printing) SettingsView = new PrintElementEarsideLeftRightSettingsView(this);
            return true;
        }

        /*--------------------------------------------------------------------*/

        public IObservableCollection<TympCurveViewModel> TympCurveViewModels
        {
            get { return m_tympCurveViewModels; }
        }

        /*--------------------------------------------------------------------*/
        /*--------------------------------------------------------------------*/

        public IObservableCollection<TympCurveViewModel> OverlayCurveViewModels
        {
            get { return m_overlayCurveViewModels; }
        }

        /*--------------------------------------------------------------------*/

        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public override IList<ISession> Sessions
        {
            get { return base.Sessions; }
            set
            {
                base.Sessions = value;
                // No session is cached here, so every change re-reads the Imp sessions in
                // UpdateTympCurves.
                UpdateTympCurves();
            }
        }

        /*--------------------------------------------------------------------*/

        protected override void OnEarsideChanged()
        {
            // The graph is rebuilt because TympGraphViewModel receives the ear side only in its
            // constructor.
            UpdateGraphgView();
            UpdateTympCurves();
        }

        /*--------------------------------------------------------------------*/

        private void UpdateTympCurves()
        {
            // The list is cleared first, so a null Sessions leaves it empty.
            TympCurveViewModels.Clear();
            // Where gives a lazy sequence that is null only when Sessions is null. With no Imp
            // sessions the loop simply runs zero times.
            var session = Sessions?.Where(n => n.ModuleId == Interfaces.Enums.ModuleId.Imp);
            if (session == null) return;
            foreach (var s in session)
            {
                // In each Imp session, only the first Tymp data set whose own session's side
                // equals this element's Earside is used. Data sets recorded for another side are
                // skipped.
                var dataset = s.Where(dataSet => dataSet.TestId == TestId.Tymp && dataSet.Session.Earside == Earside).FirstOrDefault() as TympDataSet;
                if (dataset == null) continue;
                foreach (TympCurveData curveData in dataset)
                {
                    // Each curve is tagged with the ear side of the session it came from.
                    TympCurveViewModels.Add(new TympCurveViewModel(curveData, s.Earside));
                }
            }
        }

        /// <summary>
        /// Builds a new element by setting its members one by one; the Sessions and Earside setters
        /// in the initializer run their own rebuild logic on the clone.
        /// </summary>
        public override object Clone()
        {
            var clone = new PrintTympViewModel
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
                Earside = m_earside
            };
            // Curves are appended after the initializer has already filled the list through
            // Sessions and Earside, so the list is cleared first to hold each curve once.
            clone.OverlayCurveViewModels.AddRange(OverlayCurveViewModels);
            clone.TympCurveViewModels.Clear();
            // After the clear, the clone's curve list holds exactly the curves the source element
            // holds now.
            clone.TympCurveViewModels.AddRange(TympCurveViewModels);
            return clone;
        }
    }
}
