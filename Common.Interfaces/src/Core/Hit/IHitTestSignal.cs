/*
 * Role for tests whose HIT signal type can be set and read.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestSignal
    {
        HitSignalType SignalType { set; get; }
    }
}
