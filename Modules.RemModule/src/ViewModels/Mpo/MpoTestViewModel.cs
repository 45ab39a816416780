using Common.Data.Rem.Common;
using Common.Data.Rem.Mpo;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Enums;

namespace Modules.RemModule.ViewModels.Mpo
{
    /// <summary>
    /// The closed-ear MPO measurement as the other REM tests overlay it.
    /// </summary>
    public static class MpoTestViewModel
    {
        /// <summary>
        /// An MPO curve: the SPL in the ear, drawn with dots in the colour of its signal level.
        /// </summary>
        public static IRemCurveViewModel CreateMpoCurveViewModel(RemCurveData curveData, Earside earside)
        {
            return new ReXrCurveViewModel(curveData, RemCurveType.Output, earside, TestId.MPO.ToShortString(), InterpolationMethod.Log)
            {
                ShowDots = true,
                CanDelete = false,
                Color = MpoCurveData.GetMpoColor(curveData.Conditions?.SignalLevel ?? 90d)
            };
        }
    }
}
