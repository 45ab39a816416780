/*
 * View model for a printed ACT table element. It picks the Aud session out of the sessions it is
 * given and holds the nCL value and severity text that its view shows. Setting Sessions and
 * calling Load both refresh the curve data.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.ACT;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.ACT;
using Common.Print.Views.Standard;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.ACT
{
    // Inside the namespace, so Resources names the suite strings, not the namespace Common.Print.Resources.
    using Resources = Common.Localization.Properties.Resources;

    [JsonObject(MemberSerialization.OptIn)]
    public partial class PrintActTableViewModel : PrintElementEarsideViewModel
    {
        private ISession m_audSession;
        private double? m_nCL;
        private string m_severity;

        /// <summary>
        /// The field is readonly, so the list that ActCurveData exposes is never replaced and
        /// bindings to it stay valid.
        /// </summary>
        private readonly List<ActCurveData> m_actDataCurve = new List<ActCurveData>();

        public PrintActTableViewModel()
        {
            Name = PrintModuleResources.AUDActTableHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;

            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        public List<ActCurveData> ActCurveData => m_actDataCurve;

        public override double? DefaultHeight => 40;
        public override double? DefaultWidth => 175;

        public double? NCL
        {
            get { return m_nCL; }
            set { SetProperty(value, ref m_nCL); }
        }

        /// <summary>
        /// Joins the test id, the localized decibel text and "nCL" with thin spaces (U+2009).
        /// </summary>
        public string NCLLabel => $"{TestId.ToneAudiometry}\u2009{Resources.dB}\u2009nCL"; 

        public override IList<ISession> Sessions
        {
            get { return base.Sessions; }
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    // The first Aud session is used. Setting Sessions to null keeps the session
                    // found earlier.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }

                UpdateActCurves();
            }
        }


        public string Severity
        {
            get => m_severity;
            set { SetProperty(value, ref m_severity); }
        }

        public override bool Load(bool printing)
        {
            base.Load(printing);

            // The table view is created before the curves are refreshed. The empty settings view
            // is attached only when not printing.
            UpdateTableView();
            UpdateActCurves();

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

        private string GetSeverityText(double? nCL)
        {
            // A missing nCL counts as -20 and so reads Normal. The bands are: below 4 Normal, 4 up
            // to 7 Mild, 7 up to 10 Moderate, otherwise Severe. For example, 8.5 gives Moderate,
            // and NaN fails every comparison and gives Severe.
            double value = nCL ?? -20;

            if (value < 4)
            {
                return Resources.Normal;
            }
            if (value >= 4 && value < 7)
            {
                return Resources.Mild;
            }

            if (value >= 7 && value < 10)
            {
                return Resources.Moderate;
            }

            return Resources.Severe;
        }

        private void UpdateTableView()
        {
            Content = new PrintActTableView(this);
        }
    }
}
