/*
 * Role exposing probe-point results and a nullable ResultHfa value.
 */
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestProbePointsResult
    {
        ProbePoint[] ResultData { get; }
        double? ResultHfa { get; }
    }
}
