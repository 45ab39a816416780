/*
 * Exposes the frequency of a single probe point.
 */
namespace Common.Interfaces.Core.Common
{
    public interface IProbePoint
    {
        int Frequency { get; }
    }
}
