/*
 * Extends a Rem curve with its Lsm curve type, a settable Redd point list, and an associated range
 * curve that can be shown or hidden.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public interface ILsmCurveViewModel : IRemCurveViewModel
    {
        LsmCurveType LsmCurveType { get; set; }

        IList<GainPoint> Redd { get; set; }

        IRemRangeCurveViewModel Range { get; }
        bool IsRangeShown { get; set; }
    }
}
