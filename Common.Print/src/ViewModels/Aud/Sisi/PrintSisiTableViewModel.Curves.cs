using System.Linq;
using Common.Data.Aud.Sisi;
using Common.Interfaces.Enums;

namespace Common.Print.ViewModels.Aud.Sisi
{
    public partial class PrintSisiTableViewModel
    {
        /// <summary>
        /// Takes the SISI curves of the printed ear (both with Earside.Both) from the AUD session.
        /// The columns are the frequencies up to 8000 Hz, and a higher one where a curve has a point.
        /// </summary>
        private void UpdateSisiCurves()
        {
            m_sisiDataCurve.Clear();
            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Sisi) is SisiDataSet sisiDataSet)
            {
                m_sisiDataCurve.AddRange(sisiDataSet.Where(n => n.Earside == m_earside || m_earside == Earside.Both));
            }

            Frequencies = m_allFrequencies.Where(f => f <= 8000 || m_sisiDataCurve.Any(c => c.Any(p => p.Frequency == f))).ToList();
            OnPropertyChanged(nameof(SisiCurveData));
        }
    }
}
