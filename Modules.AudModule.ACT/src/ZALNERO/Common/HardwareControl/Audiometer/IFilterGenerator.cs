/*
 * Builds an ISignalFilter from int-keyed audiogram and retSpl tables, a filter order and a maximum
 * SPL.
 */
using System.Collections.Generic;

namespace ZALNERO.Common.HardwareControl.Audiometer
{
    public interface IFilterGenerator
    {
        ISignalFilter GenerateSignalFilter(Dictionary<int, double> audiogram, int order, Dictionary<int, double> retSpl, double maxSpl);
    }
}
