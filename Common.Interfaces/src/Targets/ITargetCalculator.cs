/*
 * Declares a disposable contract for computing a prescriptive target: inputs are supplied through
 * the settable properties, results are requested one curve type at a time, and the TargetsUpdated
 * event reports an ear side together with the curve types whose targets changed.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;


namespace Common.Interfaces.Targets
{
    // Summary:
    //     Defines functionality that can be used to calculate a prescriptive target.
    public interface ITargetCalculator : IDisposable
    {
        Common.Interfaces.Enums.FittingPrescriptionType FittingType { get; }
        string Name { get; }
        IList<FittingCurveType> SupportedCurveTypes { get; }
        Common.Interfaces.Setup.ISettings Settings { get; set; }
        IDataSet DataSet { get; set; }
        Earside Earside { get; set; }
        ITransducer Transducer { get; set; }
        IList<GainPoint> Reug { get; set; }
        IList<GainPoint> Recd { get; set; }

        /// <summary>
        /// Callers that omit inputLevel pass 0.
        /// </summary>
        IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel = 0);


        event Action<Earside, IList<FittingCurveType>> TargetsUpdated;
    }
}
