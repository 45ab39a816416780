/*
 * Holds minimum and maximum arrays per frequency, filled by Process from range points and an
 * optional base gain list; Process returns a bool.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Common;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public interface IRemRangeCurveViewModel
    {
        double[] Frequencies { get; }
        double[] Min { get; }
        double[] Max { get; }

        bool Process(IList<RangePoint> rangePoints, IList<GainPoint> baseGain = null);
    }
}
