using System.Linq;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.Interfaces.Enums;

namespace Common.Print.ViewModels.Aud.Ablb
{
    public partial class PrintAblbViewModel
    {
        /// <summary>
        /// Takes the ABLB curve of the AUD session and, once the graph is built, the audiogram
        /// curves of the printed ear (both with Earside.Both) drawn beside it.
        /// </summary>
        private void UpdateAudogramCurves()
        {
            AblbCurveData = (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Ablb) as AblbDataSet)?.FirstOrDefault();

            m_audiogramCurveViewModels.Clear();
            if (Content == null || !(m_audSession?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) is AudiometryDataSet audDataSet))
            {
                return;
            }

            foreach (var data in audDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both))
            {
                m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(data, m_audSettings));
            }
        }
    }
}
