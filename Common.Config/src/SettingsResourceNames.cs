/*
 * Five internal classes hold the resource keys as constants, so this assembly's settings classes
 * can name a group heading or a label description in an attribute without repeating the string. An
 * attribute keeps only the string, so members of different classes with equal values point to the
 * same resource entry.
 */
namespace Common.Config
{
    // Names of SettingsResources entries, as constants for the Group and Label attributes of the
    // settings classes. The settings view looks each name up in its resource managers.

    internal static class CommonGroups
    {
        /// <summary>
        /// Member names here drop the underscore that the key keeps: AutoPlayGroup holds
        /// "AutoPlay_Group". A member can be renamed freely, but its value must stay the name of an
        /// entry in the resources.
        /// </summary>
        public const string AutoPlayGroup = "AutoPlay_Group";
        public const string KeyboardGroup = "Keyboard_Group";
        public const string ScoringGroup = "Scoring_Group";
        public const string SignalGroup = "Signal_Group";
        public const string SpeechGroup = "Speech_Group";
        public const string StartUpGroup = "StartUp_Group";
        public const string ViewGroup = "View_Group";
    }

    /// <summary>
    /// Both values also appear in CommonGroups as SignalGroup and ViewGroup, and "Signal_Group" is
    /// in Resex too, so any of these constants selects the same heading.
    /// </summary>
    internal static class Groups
    {
        public const string Signal_Group = "Signal_Group";
        public const string View_Group = "View_Group";
    }

    /// <summary>
    /// Each value repeats its member's name; most end in _Desc like the other description keys,
    /// while ShadeHearingLoss has no suffix.
    /// </summary>
    internal static class Labels
    {
        public const string DefaultSignal_Desc = "DefaultSignal_Desc";
        public const string ShadeHearingLoss = "ShadeHearingLoss";
        public const string Show5dBLevels_Desc = "Show5dBLevels_Desc";
        public const string ShowCommonSounds_Desc = "ShowCommonSounds_Desc";
        public const string ShowHearingLoss_Desc = "ShowHearingLoss_Desc";
        public const string ShowSpeechBanana_Desc = "ShowSpeechBanana_Desc";
        public const string ShowSpeechPhonemes_Desc = "ShowSpeechPhonemes_Desc";
        public const string ShowTransducerWatermark_Desc = "ShowTransducerWatermark_Desc";
        public const string ShowUnmaskedPoints_Desc = "ShowUnmaskedPoints_Desc";
        public const string Signals_Desc = "Signals_Desc";
        public const string UseDualPlot_Desc = "UseDualPlot_Desc";
    }

    /// <summary>
    /// Group keys (ending in _Group) and description keys share one list here; Keyboard_Group,
    /// Signal_Group and StartUp_Group equal values in CommonGroups, and Advanced_Group equals
    /// STR.Advanced_Group.
    /// </summary>
    internal static class Resex
    {
        public const string Advanced_Group = "Advanced_Group";
        public const string ArrowsDelay_Desc = "ArrowsDelay_Desc";
        public const string AutoDeactivate_Desc = "AutoDeactivate_Desc";
        public const string AutoRecored_Desc = "AutoRecored_Desc";
        public const string DefaultLevel_Desc = "DefaultLevel_Desc";
        public const string DefaultOutput_Desc = "DefaultOutput_Desc";
        public const string DefaultPulseType_Desc = "DefaultPulseType_Desc";
        public const string HFAFrequencies_Desc = "HFAFrequencies_Desc";
        public const string IntensityDecreaseOnFrequencyChange_Desc = "IntensityDecreaseOnFrequencyChange_Desc";
        public const string JumpStrategy_Desc = "JumpStrategy_Desc";
        public const string Keyboard_Group = "Keyboard_Group";
        public const string LevelUnitDownStep_Desc = "LevelUnitDownStep_Desc";
        public const string LevelUnitUpStep_Desc = "LevelUnitUpStep_Desc";
        public const string LevelUnits_Desc = "LevelUnits_Desc";
        public const string PtaFrequencies_Desc = "PtaFrequencies_Desc";
        public const string PulseOffTime_Desc = "PulseOffTime_Desc";
        public const string PulseOnTime_Desc = "PulseOnTime_Desc";
        public const string ReverseKeyboardArrows_Desc = "ReverseKeyboardArrows_Desc";
        public const string ReversePresentInterrupt_Desc = "ReversePresentInterrupt_Desc";
        public const string SignalStart_Group = "SignalStart_Group";
        public const string Signal_Group = "Signal_Group";
        public const string SilentKeyArrowMode_Desc = "SilentKeyArrowMode_Desc";
        public const string SilentKey_Group = "SilentKey_Group";
        public const string StartUp_Group = "StartUp_Group";
        public const string Store_Group = "Store_Group";
        public const string UseArrows_Desc = "UseArrows_Desc";
        public const string UseSilentKeys_Desc = "UseSilentKeys_Desc";
    }

    internal static class STR
    {
        /// <summary>
        /// Same key as Resex.Advanced_Group, so both lead to one heading; Client_Group below is the
        /// only group key that no other class holds.
        /// </summary>
        public const string Advanced_Group = "Advanced_Group";
        public const string Age_Desc = "Age_Desc";
        public const string ClientType_Desc = "ClientType_Desc";
        public const string Client_Group = "Client_Group";
        public const string CouplerTargetType_Desc = "CouplerTargetType_Desc";
        public const string DefaultCouplerFittingRule_Desc = "DefaultCouplerFittingRule_Desc";
        public const string DefaultLsmFittingRule_Desc = "DefaultLsmFittingRule_Desc";
        public const string DefaultRearFittingRule_Desc = "DefaultRearFittingRule_Desc";
        public const string DefaultReigFittingRule_Desc = "DefaultReigFittingRule_Desc";
        public const string Gender_Desc = "Gender_Desc";
        public const string HearingAidExperience_Desc = "HearingAidExperience_Desc";
        public const string Language_Desc = "Language_Desc";
        public const string Limiting_Desc = "Limiting_Desc";
        public const string ReferenceOrientation_Desc = "ReferenceOrientation_Desc";
        public const string ReferencePosition_Desc = "ReferencePosition_Desc";
        public const string WidebandSignalCompressionThreshold_Desc = "WidebandSignalCompressionThreshold_Desc";
    }
}
