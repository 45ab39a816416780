/*
 * Adds test conditions and a creation time to the base curve data contract.
 */
using System;
using Common.Interfaces.Data;

namespace Common.Data.Hit.Common
{
    public interface IHitCurveData : ICurveData
    {
        HitDataConditions Conditions { get; set; }
        DateTime CreateTime { get; set; }
    }
}
