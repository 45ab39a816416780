using System.Linq;
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Enums;

namespace Modules.HitModule.ViewModels.Fitting
{
    internal partial class HitFittingTestViewModel
    {
        /// <summary>
        /// The RECD measured in the REM session of the ear; null without one.
        /// </summary>
        private RecdCurveData GetRecd(Earside earside) =>
            (GetRemDataSet(earside, TestId.RECD) as RecdDataSet)?.FirstOrDefault();

        /// <summary>
        /// The REUR curve of the REM session of the ear, whose gain is the REUG; null without one.
        /// </summary>
        private RemCurveData GetReug(Earside earside) =>
            (GetRemDataSet(earside, TestId.REUG.ToDataSetId()) as ReXrDataSet)?.FirstOrDefault();

        private object GetRemDataSet(Earside earside, TestId testId) =>
            m_moduleController.Sessions?.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == earside)?.FirstOrDefault(n => n.TestId == testId);
    }
}
