using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Rem
{
    /// <summary>
    /// REM subset of TestId with shared values.
    /// </summary>
    [ParentEnum(typeof(TestId))]
    public enum RemTestId
    {
        /// <summary>
        /// Zero means no test chosen.
        /// </summary>
        Undefined = 0,
        /// <summary>real-ear unaided response</summary>
        REUR = TestId.REUR,
        /// <summary>real-ear unaided gain</summary>
        REUG = TestId.REUG,
        /// <summary>Insertion gain</summary>
        REIG = TestId.REIG,
        /// <summary>real-ear aided response</summary>
        REAR = TestId.REAR,
        /// <summary>real-ear aided gain</summary>
        REAG = TestId.REAG,
        /// <summary>real-ear occluded response</summary>
        REOR = TestId.REOR,
        /// <summary>real-ear occluded gain</summary>
        REOG = TestId.REOG,
        /// <summary>real-ear occlusion effect</summary>
        REOE = TestId.REOE,
        /// <summary>coupler differences</summary>
        RECD = TestId.RECD,

        /// <summary>
        /// Value comes from TestId.
        /// </summary>
        LiveSpeechMap = TestId.LiveSpeechMap,
        /// <summary>
        /// Value comes from TestId.
        /// </summary>
        HlLiveSpeechMap = TestId.HlLiveSpeechMap,
        /// <summary>
        /// Value comes from TestId.
        /// </summary>
        Percentiles = TestId.Percentiles,

        /// <summary>Maximum Power Output</summary>
        MPO = TestId.MPO,
        /// <summary>
        /// Reserved ids, kept so values stay in line with TestId.
        /// </summary>
        RemReserve1 = TestId.RemReserve1,
        /// <summary>
        /// Reserved, kept in line with TestId.
        /// </summary>
        RemReserve2 = TestId.RemReserve2,
        /// <summary>
        /// Reserved, kept in line with TestId.
        /// </summary>
        RemReserve3 = TestId.RemReserve3,
        /// <summary>
        /// Reserved, kept in line with TestId.
        /// </summary>
        RemReserve4 = TestId.RemReserve4,
        /// <summary>
        /// Reserved, kept in line with TestId.
        /// </summary>
        RemReserve5 = TestId.RemReserve5,
        /// <summary>
        /// Reserved, kept in line with TestId.
        /// </summary>
        RemReserve6 = TestId.RemReserve6,

        /// <summary>
        /// Marks the end of the reserved range.
        /// </summary>
        RemReserveLast = TestId.RemReserveLast,
    }
}
