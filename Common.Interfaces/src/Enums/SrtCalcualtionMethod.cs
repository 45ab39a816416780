/*
 * Numbered choices of SRT calculation method; Undefined is the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum SrtCalcualtionMethod
    {
        Undefined = 0,
        LastScored = 1,
        BestScored = 2,
        Aproximate = 3,
        NormCurve= 4,
    }
}
