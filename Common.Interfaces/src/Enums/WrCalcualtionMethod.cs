/*
 * Numbered choices of WR calculation method; Undefined is the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum WrCalcualtionMethod
    {
        Undefined = 0,
        FirstAbove = 1,
        Aproximate = 2,
        BestScore = 3,
    }
}
