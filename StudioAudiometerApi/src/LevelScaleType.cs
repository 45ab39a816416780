/*
 * Level scale choice; Undefined (0) is also what unmapped core modes convert to.
 */
namespace StudioAudiometerApi
{
    public enum LevelScaleType
    {
        Undefined = 0,
        HL = 1,
        SPL = 2,
    }
}
