/*
 * Shows tympanometry curves from Imp sessions as a legend table in either a horizontal or a
 * vertical view. Setting Sessions keeps only the Imp sessions and rebuilds the curve view models.
 * Load creates the view for the chosen orientation and rebuilds them too. After each rebuild, a
 * change to HaveSweepSpeed is raised. The vertical subclass only fixes the orientation to
 * vertical.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Impedance.Tymp;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Impedance;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Impedance
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintTympLegendViewModel : PrintElementViewModel
    {
        private bool m_vertical;

        /// <summary>
        /// Chains to the horizontal constructor, then enables font size and horizontal alignment.
        /// The vertical subclass calls the bool constructor directly, so it does not set these two
        /// flags.
        /// </summary>
        public PrintTympLegendViewModel() : this(false)
        {
            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        /// <summary>
        /// Keeps its previous contents when Sessions is set to null, because the setter only
        /// replaces it for a non-null value.
        /// </summary>
        private List<ISession> m_tympSession = new List<ISession>();
        private readonly IObservableCollection<TympCurveViewModel> m_tympCurveViewModels = new AsyncObservableCollection<TympCurveViewModel>();

        public PrintTympLegendViewModel(bool vertical)
        {
            m_vertical = vertical;
            Name = vertical ? PrintModuleResources.IMPTympTableVerticalHeader : PrintModuleResources.IMPTympTableHorizontalHeader;
            GroupId = PrintElementGroupId.Imp;
            StatusText = EnumLocalizationConverter.Convert(ModuleId.Imp, null);
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => m_vertical ? 150 : 70;

        public override bool Load(bool printing)
        {
            base.Load(printing);
            // The cast to object gives both branches of the conditional a common type.
            Content = m_vertical?(object)new PrintTympLegendVerticalView(this):new PrintTympLegendView(this);
            UpdateTympCurves();

            if (Content != null)
            {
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

                if (Sessions != null)
                    m_tympSession =  Sessions.Where(n => n.ModuleId == ModuleId.Imp).ToList();

                UpdateTympCurves();
            }
        }

        public IObservableCollection<TympCurveViewModel> TympCurveViewModels => m_tympCurveViewModels;

        private void UpdateTympCurves()
        {
            // Clears first, so a rebuild never keeps curves from earlier sessions.
            m_tympCurveViewModels.Clear();
            if (m_tympSession == null)
                return;

            foreach (var session in m_tympSession)
            {
                // Uses the first Tymp data set of each session; a session without one adds
                // nothing.
                var tympSession = session.Where(n => n.TestId == TestId.Tymp).FirstOrDefault() as TympDataSet;

                if (tympSession != null)
                {
                    foreach (var tympCurveData in tympSession)
                    {

                        // One view model per curve, tagged with its session's ear and kept in
                        // session order.
                        m_tympCurveViewModels.Add(new TympCurveViewModel(tympCurveData, session.Earside, null));
                    }
                }
            }
            // HaveSweepSpeed is computed and does not raise changes itself, so bindings are
            // notified here after each rebuild.
            OnPropertyChanged(nameof(HaveSweepSpeed));
        }

        /// <summary>
        /// True when any curve has a sweep speed; false when there are no curves.
        /// </summary>
        public bool HaveSweepSpeed => m_tympCurveViewModels?.Any(c =>
                                          c.TympCurveData?.SweepSpeed != null) ==
                                      true;
    }

    [System.Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintTympLegendVerticalViewModel : PrintTympLegendViewModel
    {
        public PrintTympLegendVerticalViewModel() : base(true)
        {
            
        }

    }
}
