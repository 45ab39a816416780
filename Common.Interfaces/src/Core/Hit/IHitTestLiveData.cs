/*
 * Role for tests that push live probe-point arrays through LiveDataReady.
 */
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestLiveData
    {
        event System.Action<ProbePoint[]> LiveDataReady;
    }
}
