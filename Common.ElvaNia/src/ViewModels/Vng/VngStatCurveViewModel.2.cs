/*
 * Defines a curve view model that supplies no curve data of its own.
 */
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Data.File;

namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public class VngStatCurveViewModel : BaseCurveViewModel
    {

        /// <summary>
        /// Evaluates to null on every read, never creating or caching an ICurveData instance.
        /// </summary>
        public override ICurveData CurveData => null;

        public VngStatCurveViewModel()
        {
        }
    }
}
