// lets not call it just Standard as it may collide with System namespace enums

namespace StudioAudiometerApi
{
    /// <summary>
    /// ANSI is 0, so a default value is ANSI.
    /// </summary>
    public enum StandardType
    {
        ANSI = 0,
        IEC = 1,
    }
}
