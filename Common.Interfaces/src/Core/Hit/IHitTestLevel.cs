/*
 * Role for tests that take one settable test level.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestLevel
    {
        double Level { set; get; }
    }
}
