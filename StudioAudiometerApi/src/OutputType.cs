/*
 * Output selection; Undefined (0) is also what unmapped core outputs convert to.
 */
namespace StudioAudiometerApi
{
    public enum OutputType
    {
        Undefined = 0,
        AC1 = 1,
        AC2 = 2,
        BC = 3,
        FF = 4,
        FFA = 5,
    }
}
