using System.Linq;
using Common.Data.Aud.ACT;
using Common.Interfaces.Enums;

namespace Common.Print.ViewModels.Aud.ACT
{
    public partial class PrintActTableViewModel
    {
        /// <summary>
        /// Takes the ACT curves of the printed ear (both with Earside.Both) from the AUD session,
        /// and the nCL of the first of them that has one, with its severity.
        /// </summary>
        private void UpdateActCurves()
        {
            m_actDataCurve.Clear();
            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.ACT) is ActDataSet actDataSet)
            {
                m_actDataCurve.AddRange(actDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both));
            }

            NCL = m_actDataCurve.Select(n => n.NCL).FirstOrDefault(n => n != null);
            Severity = GetSeverityText(NCL);
            OnPropertyChanged(nameof(ActCurveData));
        }
    }
}
