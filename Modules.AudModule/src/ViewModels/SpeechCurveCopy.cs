using System.Linq;
using Common.Data.Aud.Speech;
using Common.Data.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;

namespace Modules.AudModule.ViewModels
{
    /// <summary>
    /// Copy of a WR or SRT curve to the opposite ear, for the data editors and the test's legends.
    /// </summary>
    internal static class SpeechCurveCopy
    {
        /// <summary>
        /// A curve of the opposite ear with the same transducer (two null transducers also match)
        /// is replaced only if the user agrees; declining leaves both ears unchanged. The old curve
        /// is removed before the copy is added, so each ear keeps one curve per transducer. The copy
        /// is a clone, so the source keeps its own ear.
        /// </summary>
        public static void CopyToOppositeEar<T>(CollectionDataSet<T> dataSet, T curveData, string title = null)
            where T : SpeechCurveData
        {
            var existingCurve = dataSet.FirstOrDefault(n => n.Earside == curveData.Earside.Opposite() &&
                n.TransducerData?.Transducer == curveData.TransducerData?.Transducer);
            if (existingCurve != null)
            {
                if (!SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists, title))
                    return;
                dataSet.Remove(existingCurve);
            }

            var newCurve = (T)curveData.Clone();
            newCurve.Earside = newCurve.Earside.Opposite();
            dataSet.Add(newCurve);
        }
    }
}
