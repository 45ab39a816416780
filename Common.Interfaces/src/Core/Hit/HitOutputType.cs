/*
 * HIT outputs as Flags, reusing OutputType's numbers for TeleLoop and FF so casts between the
 * enums keep their meaning; SpeechMap uses 1.
 */
using System;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Represent HIT output
    /// </summary>
    [Flags]
    [ParentEnum(typeof(OutputType))]
    public enum HitOutputType
    {
        Undefined = 0,
        TeleLoop = OutputType.TeleLoop,
        FF = OutputType.FF,
        SpeechMap = 1
    }
}
