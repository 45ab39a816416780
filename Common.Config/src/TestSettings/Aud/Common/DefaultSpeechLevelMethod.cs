using Common.Config.Attributes;

namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// Speech level methods in DefaultSpeechLevelMethod.
    /// </summary>
    public  enum DefaultSpeechLevelMethod
    {
        /// <summary>
        /// Default
        /// </summary>
        Undefined ,
        /// <summary>
        /// Default
        /// </summary>
        Default,
        /// <summary>
        /// pta + 15 dB
        /// </summary>
        Pta,
        /// <summary>
        /// pta + 20 dB
        /// </summary>
        PtaPlus20,
        /// <summary>
        /// pta + 25 dB
        /// </summary>
        PtaPlus25,
        /// <summary>
        /// pta + 30 dB
        /// </summary>
        PtaPlus30,
        /// <summary>
        /// pta + 40 dB
        /// </summary>
        PtaPlus40,
        /// <summary>
        /// pta + 50 dB
        /// </summary>
        PtaPlus50,
        /// <summary>
        /// pta /2 + 50 dB
        /// </summary>
        PtaDiv2Plus50,
        /// <summary>
        /// SRT + 15 dB
        /// </summary>
        Srt,
        /// <summary>
        /// SRT + 20dB
        /// </summary>
        SrtPlus20,
        /// <summary>
        /// SRT + 25dB
        /// </summary>
        SrtPlus25,
        /// <summary>
        /// SRT + 30dB
        /// </summary>
        SrtPlus30,
        /// <summary>
        /// SRT + 40dB
        /// </summary>
        SrtPlus40,
        /// <summary>
        /// SRT + 50dB
        /// </summary>
        SrtPlus50,
        /// <summary>
        /// SRT/2 + 50dB
        /// </summary>
        SrtDiv2Plus50,
        ItomlB,

    }
}
