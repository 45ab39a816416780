/*
 * Common surface for Rem curves: name, ear side, parallel frequency and level arrays, an optional
 * signal level, the underlying data and probe points, and drawing options. It is IDisposable, so
 * whoever creates a curve must dispose it.
 */
using System;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public interface IRemCurveViewModel : ICurveViewModel, IDisposable
    {
        string Name { get; }
        Earside Earside { get; }
        double[] Frequencies { get; }
        double[] Levels { get; }
        double? SignalLevel { get; }
        BaseRemCurveData BaseRemCurveData { get; }
        ProbePoint[] DataPoints { get; }
        bool IsDashed { get; }
        bool ShowDots { get;set; }
        bool IsBins { get; set; }
        /// <summary>
        /// ToDescription gives the long format unless shortFormat is true.
        /// </summary>
        string ToDescription(bool shortFormat = false);
    }
}
