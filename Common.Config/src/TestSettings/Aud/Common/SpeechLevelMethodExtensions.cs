/*
 * Extension methods that turn a measured SRT or PTA level into a default speech level for a given
 * DefaultSpeechLevelMethod. Each method adds the chosen offset and caps the result at maxLevel. It
 * returns null when the method belongs to the other family or is not listed.
 */
using System;
using System.Linq;
using System.Windows;

namespace Common.Config.TestSettings.Aud.Common
{
    public static class SpeechLevelMethodExtensions
    {
        /// <summary>
        /// Covers only the Srt* members; any other member, including the Pta* ones, gives null. The
        /// Div2 case uses integer division, so SrtDiv2Plus50 with srtLevel 35 gives 35/2 = 17, plus
        /// 50 = 67. SrtPlus50 with srtLevel 45 gives 95, which is capped to the default maxLevel of
        /// 90.
        /// </summary>
        public static int? LevelBySrt(this DefaultSpeechLevelMethod method, int srtLevel, int maxLevel = 90) =>
            method switch
            {
                DefaultSpeechLevelMethod.Srt => Math.Min(srtLevel, maxLevel),
                DefaultSpeechLevelMethod.SrtPlus20 => Math.Min(srtLevel + 20, maxLevel),
                DefaultSpeechLevelMethod.SrtPlus25 => Math.Min(srtLevel + 25, maxLevel),
                DefaultSpeechLevelMethod.SrtPlus30 => Math.Min(srtLevel + 30, maxLevel),
                DefaultSpeechLevelMethod.SrtPlus40 => Math.Min(srtLevel + 40, maxLevel),
                DefaultSpeechLevelMethod.SrtPlus50 => Math.Min(srtLevel + 50, maxLevel),
                DefaultSpeechLevelMethod.SrtDiv2Plus50 => Math.Min(srtLevel / 2 + 50, maxLevel),
                _ => null
            };

        /// <summary>
        /// Mirrors LevelBySrt for the Pta* members, with the same capping and null rules.
        /// PtaDiv2Plus50 with ptaLevel 41 gives 20 + 50 = 70.
        /// </summary>
        public static int? LevelByPta(this DefaultSpeechLevelMethod method, int ptaLevel, int maxLevel = 90) =>
            method switch
            {
                DefaultSpeechLevelMethod.Pta => Math.Min(ptaLevel, maxLevel),
                DefaultSpeechLevelMethod.PtaPlus20 => Math.Min(ptaLevel + 20, maxLevel),
                DefaultSpeechLevelMethod.PtaPlus25 => Math.Min(ptaLevel + 25, maxLevel),
                DefaultSpeechLevelMethod.PtaPlus30 => Math.Min(ptaLevel + 30, maxLevel),
                DefaultSpeechLevelMethod.PtaPlus40 => Math.Min(ptaLevel + 40, maxLevel),
                DefaultSpeechLevelMethod.PtaPlus50 => Math.Min(ptaLevel + 50, maxLevel),
                DefaultSpeechLevelMethod.PtaDiv2Plus50 => Math.Min(ptaLevel / 2 + 50, maxLevel),
                _ => null
            };
    }
}
