/*
 * Role for tests that take one settable test frequency.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestFrequency
    {
        int Frequency { set; get; }
    }
}
