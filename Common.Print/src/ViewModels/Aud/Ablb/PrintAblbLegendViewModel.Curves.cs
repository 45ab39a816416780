using System.Linq;
using Common.Data.Aud.Ablb;
using Common.Interfaces.Enums;

namespace Common.Print.ViewModels.Aud.Ablb
{
    public partial class PrintAblbLegendViewModel
    {
        /// <summary>
        /// Takes the ABLB curve of the AUD session, or none when it has no ABLB data.
        /// </summary>
        private void UpdateAblbCurves()
        {
            AblbCurveData = (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Ablb) as AblbDataSet)?.FirstOrDefault();
        }
    }
}
