/*
 * Holds optional speech-test values and writes back, onto the BaseSpeechTestViewModel given at
 * construction, only those that were set, leaving the others unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using Common.Interfaces.Enums;

namespace Modules.AudBaseModule.ViewModels
{
    class WordlistSaveState
    {
        private readonly BaseSpeechTestViewModel m_speechTest;
        public Earside? Earside;
        public SignalType? MaskingSignalType;
        public bool? IsLevelLocked;
        public int? MaskingLevel;

        internal WordlistSaveState(BaseSpeechTestViewModel speechTest)
        {
            m_speechTest = speechTest;
        }

        public void Restore()
        {
            if (Earside.HasValue)
                m_speechTest.Earside = Earside.Value;
            if (MaskingSignalType.HasValue)
                m_speechTest.MaskingSignalType = MaskingSignalType.Value;
            if (IsLevelLocked.HasValue)
                m_speechTest.IsLevelLocked = IsLevelLocked.Value;
            // The saved masking level is written to Level2.
            if (MaskingLevel.HasValue)
                m_speechTest.Level2 = MaskingLevel.Value;
        }
    }
}
