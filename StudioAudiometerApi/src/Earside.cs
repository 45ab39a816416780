/*
 * Ear selector for API calls; converted to the core Earside by numeric cast.
 */
using System;

namespace StudioAudiometerApi
{
    [Flags]
    public enum Earside
    {
        Undefined = -1,
        Left = 0,
        Right = 1,
        Both = 2,
    }
}
