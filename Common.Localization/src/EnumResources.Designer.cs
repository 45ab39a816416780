namespace Common.Localization.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class EnumResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EnumResources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Common.Localization.Properties.EnumResources", typeof(EnumResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string channel_Common_Interfaces_Enums_Earside_Both {
            get {
                return ResourceManager.GetString("channel_Common_Interfaces_Enums_Earside_Both", resourceCulture);
            }
        }
        
        public static string channel_Common_Interfaces_Enums_Earside_BothReversed {
            get {
                return ResourceManager.GetString("channel_Common_Interfaces_Enums_Earside_BothReversed", resourceCulture);
            }
        }
        
        public static string channel_Common_Interfaces_Enums_Earside_Left {
            get {
                return ResourceManager.GetString("channel_Common_Interfaces_Enums_Earside_Left", resourceCulture);
            }
        }
        
        public static string channel_Common_Interfaces_Enums_Earside_Opposite {
            get {
                return ResourceManager.GetString("channel_Common_Interfaces_Enums_Earside_Opposite", resourceCulture);
            }
        }
        
        public static string channel_Common_Interfaces_Enums_Earside_Right {
            get {
                return ResourceManager.GetString("channel_Common_Interfaces_Enums_Earside_Right", resourceCulture);
            }
        }
        
        public static string channel_Common_Interfaces_Enums_Earside_Same {
            get {
                return ResourceManager.GetString("channel_Common_Interfaces_Enums_Earside_Same", resourceCulture);
            }
        }
        
        public static string Common_Config_Suite_CalibrationMode_Automatic {
            get {
                return ResourceManager.GetString("Common_Config_Suite_CalibrationMode_Automatic", resourceCulture);
            }
        }
        
        public static string Common_Config_Suite_CalibrationMode_Calculated {
            get {
                return ResourceManager.GetString("Common_Config_Suite_CalibrationMode_Calculated", resourceCulture);
            }
        }
        
        public static string Common_Config_Suite_CalibrationMode_Direct {
            get {
                return ResourceManager.GetString("Common_Config_Suite_CalibrationMode_Direct", resourceCulture);
            }
        }
        
        public static string Common_Config_Suite_NoahPrintMethod_OpenPrintPreview {
            get {
                return ResourceManager.GetString("Common_Config_Suite_NoahPrintMethod_OpenPrintPreview", resourceCulture);
            }
        }
        
        public static string Common_Config_Suite_NoahPrintMethod_OpenTemplateSelector {
            get {
                return ResourceManager.GetString("Common_Config_Suite_NoahPrintMethod_OpenTemplateSelector", resourceCulture);
            }
        }
        
        public static string Common_Config_Suite_NoahPrintMethod_PrintAndClose {
            get {
                return ResourceManager.GetString("Common_Config_Suite_NoahPrintMethod_PrintAndClose", resourceCulture);
            }
        }
        
        public static string Common_Config_Suite_NoahPrintMethod_PrintAndKeepOpen {
            get {
                return ResourceManager.GetString("Common_Config_Suite_NoahPrintMethod_PrintAndKeepOpen", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_Default {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_Default", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_Pta {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_Pta", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaDiv2Plus50 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaDiv2Plus50", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus20 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus20", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus25 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus25", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus30 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus30", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus40 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus40", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus50 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_PtaPlus50", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_Srt {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_Srt", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtDiv2Plus50 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtDiv2Plus50", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus20 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus20", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus25 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus25", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus30 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus30", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus40 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus40", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus50 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_Common_DefaultSpeechLevelMethod_SrtPlus50", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_ToneAudiometry_FrequencyJumpStrategy_BottomUp {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_ToneAudiometry_FrequencyJumpStrategy_BottomUp", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_ToneAudiometry_FrequencyJumpStrategy_Butterfly {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_ToneAudiometry_FrequencyJumpStrategy_Butterfly", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_ToneAudiometry_FrequencyJumpStrategy_None {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_ToneAudiometry_FrequencyJumpStrategy_None", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_ToneAudiometry_SilentKeyArrowMode_NoArrows {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_ToneAudiometry_SilentKeyArrowMode_NoArrows", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_ToneAudiometry_SilentKeyArrowMode_NoAutoSignal {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_ToneAudiometry_SilentKeyArrowMode_NoAutoSignal", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Aud_ToneAudiometry_SilentKeyArrowMode_Normal {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Aud_ToneAudiometry_SilentKeyArrowMode_Normal", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Hit_FrequencyToUse_Agc {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Hit_FrequencyToUse_Agc", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Hit_FrequencyToUse_Custom {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Hit_FrequencyToUse_Custom", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Hit_FrequencyToUse_Hfa {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Hit_FrequencyToUse_Hfa", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_Parity_Eight_Bits_No_Parity {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_Parity_Eight_Bits_No_Parity", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_Parity_Seven_Bits_Eveb_Parity {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_Parity_Seven_Bits_Eveb_Parity", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_Parity_Seven_Bits_Odd_Parity {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_Parity_Seven_Bits_Odd_Parity", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_Parity_Seven_Bits_SPC_Parity {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_Parity_Seven_Bits_SPC_Parity", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_Auto {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_Auto", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S0_5 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S0_5", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S1 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S1", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S1_5 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S1_5", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S2_0 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S2_0", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S2_5 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S2_5", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S3_0 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S3_0", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S3_5 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S3_5", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S4_0 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S4_0", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S4_5 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S4_5", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Impedance_TympScaleFactor_S5_0 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Impedance_TympScaleFactor_S5_0", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Common_GraphRatio_Ansi {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Common_GraphRatio_Ansi", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Common_GraphRatio_Verifit {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Common_GraphRatio_Verifit", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_ClientType_Adult {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_ClientType_Adult", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_ClientType_Pediatric {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_ClientType_Pediatric", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Adult {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Adult", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Month1 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Month1", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months10 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months10", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months11 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months11", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months12 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months12", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months13To15 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months13To15", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months16To18 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months16To18", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months19To21 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months19To21", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months2 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months2", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months22To24 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months22To24", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months3 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months3", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months4 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months4", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months5 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months5", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months6 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months6", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months7 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months7", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months8 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months8", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months9 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Months9", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_None {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_None", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years10 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years10", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years11 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years11", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years12 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years12", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years13 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years13", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years14 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years14", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years15 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years15", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years16 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years16", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years17 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years17", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years18 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years18", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years3 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years3", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years4 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years4", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years5 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years5", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years6 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years6", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years7 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years7", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years8 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years8", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years9 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingAge_Years9", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingEnvironmentType_Noise {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingEnvironmentType_Noise", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingEnvironmentType_Quiet {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingEnvironmentType_Quiet", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingLanguage_NonTonal {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingLanguage_NonTonal", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingLanguage_Tonal {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingLanguage_Tonal", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_InsertEarMold {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_InsertEarMold", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_InsertTip {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_InsertTip", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Loudspeaker0 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Loudspeaker0", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Loudspeaker45 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Loudspeaker45", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Loudspeaker90 {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Loudspeaker90", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Tdh {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingTransducer_Tdh", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingVerificationSignal_Puretone {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingVerificationSignal_Puretone", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingVerificationSignal_Speech {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingVerificationSignal_Speech", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_FittingVerificationSignal_SpeechNoise {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_FittingVerificationSignal_SpeechNoise", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_HearingAidExperience_Experienced {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_HearingAidExperience_Experienced", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_HearingAidExperience_NewUser {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_HearingAidExperience_NewUser", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_NalCouplerTargetType_REAR {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_NalCouplerTargetType_REAR", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_NalCouplerTargetType_REIR {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_NalCouplerTargetType_REIR", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_NalLimiting_MultiChannel {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_NalLimiting_MultiChannel", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_NalLimiting_None {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_NalLimiting_None", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_NalLimiting_WideBand {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_NalLimiting_WideBand", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_NalReferencePosition_HeadSurface {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_NalReferencePosition_HeadSurface", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_NalReferencePosition_UnditurbedField {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_NalReferencePosition_UnditurbedField", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA1_Mold {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA1_Mold", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA1_Tip {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA1_Tip", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA2_Mold {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA2_Mold", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA2_Tip {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Fitting_Enum_RecdType_HA2_Tip", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Recd_RecdMeasurementType_HearingAid {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Recd_RecdMeasurementType_HearingAid", resourceCulture);
            }
        }
        
        public static string Common_Config_TestSettings_Rem_Recd_RecdMeasurementType_Insert {
            get {
                return ResourceManager.GetString("Common_Config_TestSettings_Rem_Recd_RecdMeasurementType_Insert", resourceCulture);
            }
        }
        
        public static string Common_Data_Tinnitus_TinnitusMatchingSuccess_Complete {
            get {
                return ResourceManager.GetString("Common_Data_Tinnitus_TinnitusMatchingSuccess_Complete", resourceCulture);
            }
        }
        
        public static string Common_Data_Tinnitus_TinnitusMatchingSuccess_NoResponse {
            get {
                return ResourceManager.GetString("Common_Data_Tinnitus_TinnitusMatchingSuccess_NoResponse", resourceCulture);
            }
        }
        
        public static string Common_Data_Tinnitus_TinnitusMatchingSuccess_Partial {
            get {
                return ResourceManager.GetString("Common_Data_Tinnitus_TinnitusMatchingSuccess_Partial", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Aud_ITinnitusSignal_SignalShapeType_Broadband {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Aud_ITinnitusSignal+SignalShapeType_Broadband", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Aud_ITinnitusSignal_SignalShapeType_Noise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Aud_ITinnitusSignal+SignalShapeType_Noise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Aud_ITinnitusSignal_SignalShapeType_ToneWithNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Aud_ITinnitusSignal+SignalShapeType_ToneWithNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HighFrequencyRange_Auto {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HighFrequencyRange_Auto", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_AdjustingLevel {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_AdjustingLevel", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Calculating {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Calculating", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_CanNotReach {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_CanNotReach", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Done {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Done", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Initializing {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Initializing", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Measuring {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Measuring", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_NeedPrecalibration {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_NeedPrecalibration", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Precalibrating {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Precalibrating", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Ready {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Ready", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Stablizing {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Stablizing", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_ToMuchNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_ToMuchNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_Verifing {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_Verifing", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_HitTestState_WaitingForUser {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_HitTestState_WaitingForUser", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_Auto {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_Auto", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D125 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D125", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D150 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D150", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D200 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D200", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D250 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D250", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D300 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_Hit_Tests_LowFrequencyRange_D300", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_All {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_All", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_Coupler {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_Coupler", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_LeftBoth {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_LeftBoth", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_LeftProbe {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_LeftProbe", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_LeftRef {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_LeftRef", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_Reference {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_Reference", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_RightBoth {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_RightBoth", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_RightProbe {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_RightProbe", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Core_RemHit_RemHitMics_RightRef {
            get {
                return ResourceManager.GetString("Common_Interfaces_Core_RemHit_RemHitMics_RightRef", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudioMode_HL {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudioMode_HL", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudioMode_SPL {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudioMode_SPL", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStandard_ANSI {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStandard_ANSI", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStandard_IEC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStandard_IEC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStatus_BetterThan {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStatus_BetterThan", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStatus_CouldNotTest {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStatus_CouldNotTest", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStatus_DidNotTest {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStatus_DidNotTest", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStatus_Heard {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStatus_Heard", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStatus_NoResponse {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStatus_NoResponse", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AudStatus_NotHeard {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AudStatus_NotHeard", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AutoAudiometryTestMethod_Ascending {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AutoAudiometryTestMethod_Ascending", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_AutoAudiometryTestMethod_Bracketing {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_AutoAudiometryTestMethod_Bracketing", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_CouplerType_Coupler2cc {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_CouplerType_Coupler2cc", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_CouplerType_Coupler711 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_CouplerType_Coupler711", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_CouplerType_FreiburgerConicalChildrenCoupler {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_CouplerType_FreiburgerConicalChildrenCoupler", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_CouplerType_FreiburgerConicalCoupler {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_CouplerType_FreiburgerConicalCoupler", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_CouplerType_None {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_CouplerType_None", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_CouplerType_RealEar {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_CouplerType_RealEar", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_DatabaseType_Noah {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_DatabaseType_Noah", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_DatabaseType_None {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_DatabaseType_None", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_DatabaseType_OtoAccess {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_DatabaseType_OtoAccess", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_DatabaseType_SQLExpress {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_DatabaseType_SQLExpress", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_DatabaseType_SQLite {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_DatabaseType_SQLite", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Earside_Both {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Earside_Both", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Earside_BothReversed {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Earside_BothReversed", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Earside_Left {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Earside_Left", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Earside_Opposite {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Earside_Opposite", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Earside_Right {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Earside_Right", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Earside_Same {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Earside_Same", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Earside_Single {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Earside_Single", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_AutoAudiometry {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_AutoAudiometry", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_HardwareSpecificFeature {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_HardwareSpecificFeature", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_HighFrequencyAudiometry {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_HighFrequencyAudiometry", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_Masking {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_Masking", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_None {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_None", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_NotUsed {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_NotUsed", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_QuickSin {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_QuickSin", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_Speech {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_Speech", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Features_Tinnitus {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Features_Tinnitus", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_Berger {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_Berger", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_Custom {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_Custom", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_Dsl {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_Dsl", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_HalfGain {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_HalfGain", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_NalNl1 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_NalNl1", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_NalNl2 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_NalNl2", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_NalR {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_NalR", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_NalRp {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_NalRp", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_Pogo1 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_Pogo1", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_Pogo2 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_Pogo2", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FittingPrescriptionType_ThirdGain {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FittingPrescriptionType_ThirdGain", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FrequencyRange_Full {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FrequencyRange_Full", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FrequencyRange_High {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FrequencyRange_High", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_FrequencyRange_Normal {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_FrequencyRange_Normal", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Gender_Female {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Gender_Female", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Gender_Male {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Gender_Male", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_Gender_Unknown {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_Gender_Unknown", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiCircuitType_Linear {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiCircuitType_Linear", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiCircuitType_WDRC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiCircuitType_WDRC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiCompressionSpeed_Dual {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiCompressionSpeed_Dual", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiCompressionSpeed_Fast {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiCompressionSpeed_Fast", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiCompressionSpeed_Slow {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiCompressionSpeed_Slow", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiDepth_Deep {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiDepth_Deep", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiDepth_Shallow {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiDepth_Shallow", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiDepth_Standard {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiDepth_Standard", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_Cfa2 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_Cfa2", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_Cfa3 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_Cfa3", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_Libby3 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_Libby3", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_Libby4 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_Libby4", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_No13 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_No13", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_None {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_None", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_RITC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_RITC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_SixC10 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_SixC10", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_SixC5 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_SixC5", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiTubing_ThinTube {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiTubing_ThinTube", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_BODY {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_BODY", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_BTE {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_BTE", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_CIC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_CIC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_CIC_Deep {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_CIC_Deep", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_CIC_Shallow {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_CIC_Shallow", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_Deep {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_Deep", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_ITC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_ITC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_ITE {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_ITE", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiType_OPEN {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiType_OPEN", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Custom {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Custom", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Mm1 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Mm1", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Mm2 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Mm2", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Mm3 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Mm3", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Mm35 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Mm35", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_None {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_None", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Occluded {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Occluded", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Open {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Open", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_HiVentTypes_Tight {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_HiVentTypes_Tight", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ImpOutputType_Contra {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ImpOutputType_Contra", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ImpOutputType_Ipsi {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ImpOutputType_Ipsi", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ImpSignalType_HighPassNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ImpSignalType_HighPassNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ImpSignalType_LowPassNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ImpSignalType_LowPassNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ImpSignalType_MultiTone {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ImpSignalType_MultiTone", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ImpSignalType_NarrowBand {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ImpSignalType_NarrowBand", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ImpSignalType_PurTone {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ImpSignalType_PurTone", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_InterpolationMethod_Cosine {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_InterpolationMethod_Cosine", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_InterpolationMethod_Cubic {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_InterpolationMethod_Cubic", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_InterpolationMethod_None {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_InterpolationMethod_None", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Aud {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Aud", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Help {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Help", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Hit {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Hit", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_HlsMha {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_HlsMha", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Imp {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Imp", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Lsm {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Lsm", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Rem {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Rem", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Tinnitus {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Tinnitus", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_Vo {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_Vo", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ModuleId_VROA {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ModuleId_VROA", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_AC1 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_AC1", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_AC1Left {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_AC1Left", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_AC1Right {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_AC1Right", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_AC2 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_AC2", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_AC2Left {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_AC2Left", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_AC2Right {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_AC2Right", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_BC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_BC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_BCLeft {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_BCLeft", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_BCRight {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_BCRight", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_ClientHeadset {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_ClientHeadset", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_ClientHeadsetLeft {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_ClientHeadsetLeft", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_ClientHeadsetRight {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_ClientHeadsetRight", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_FF {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_FF", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_FFAmp {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_FFAmp", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_FFAmpLeft {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_FFAmpLeft", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_FFAmpRight {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_FFAmpRight", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_FFLeft {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_FFLeft", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_FFRight {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_FFRight", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_Left {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_Left", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_MonitorHeadset {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_MonitorHeadset", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_MonitorHeadsetLeft {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_MonitorHeadsetLeft", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_MonitorHeadsetRight {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_MonitorHeadsetRight", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_OutputType_Right {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_OutputType_Right", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_PulseType_Continuous {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_PulseType_Continuous", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_PulseType_Pulse {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_PulseType_Pulse", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_QuickSinSeverity_Mild {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_QuickSinSeverity_Mild", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_QuickSinSeverity_Moderate {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_QuickSinSeverity_Moderate", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_QuickSinSeverity_Normal {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_QuickSinSeverity_Normal", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_QuickSinSeverity_Severe {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_QuickSinSeverity_Severe", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ReflexStatus_Found {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ReflexStatus_Found", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ReflexStatus_NotFound {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ReflexStatus_NotFound", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_RemOutput_AirConduction {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_RemOutput_AirConduction", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_RemOutput_ExternalBox {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_RemOutput_ExternalBox", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_RemOutput_ExternalBoxCoil {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_RemOutput_ExternalBoxCoil", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_RemOutput_InductionCoil {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_RemOutput_InductionCoil", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_RemOutput_InternalBox {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_RemOutput_InternalBox", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_RemOutput_InternalBoxCoil {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_RemOutput_InternalBoxCoil", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_RemOutput_Speakers {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_RemOutput_Speakers", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Aux {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Aux", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_BbnAnsi {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_BbnAnsi", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_BbnByrne {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_BbnByrne", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_BbnPink {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_BbnPink", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_BbnWhite {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_BbnWhite", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Cd {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Cd", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Chirp {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Chirp", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Custom1 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Custom1", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Custom2 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Custom2", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Custom3 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Custom3", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Custom4 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Custom4", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Custom5 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Custom5", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Icra {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Icra", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Ists {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Ists", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_IstsMpo {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_IstsMpo", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Microphone {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Microphone", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Microphone2 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Microphone2", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Narrowband {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Narrowband", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_NarrowbandMasking {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_NarrowbandMasking", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_PedN {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_PedN", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_PinkNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_PinkNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_PrnAnsi {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_PrnAnsi", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_PrnByrne {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_PrnByrne", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_PrnPink {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_PrnPink", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_PrnWhite {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_PrnWhite", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Speech {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Speech", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_SpeechNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_SpeechNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Tone {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Tone", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_ToneGenrator {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_ToneGenrator", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Warble {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Warble", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_Wave {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_Wave", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SignalType_WhiteNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SignalType_WhiteNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SimulationMode_Aggressive {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SimulationMode_Aggressive", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SimulationMode_Mild {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SimulationMode_Mild", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SimulationMode_Moderate {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SimulationMode_Moderate", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SimulationMode_Normal {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SimulationMode_Normal", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SimulationMode_Pronounced {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SimulationMode_Pronounced", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SpeechEqType_EqFF {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SpeechEqType_EqFF", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SpeechEqType_Linear {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SpeechEqType_Linear", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SpeechEqType_None {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SpeechEqType_None", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SrtCalculationMethod_Aproximate {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SrtCalculationMethod_Aproximate", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SrtCalculationMethod_BestScored {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SrtCalculationMethod_BestScored", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SrtCalculationMethod_LastScored {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SrtCalculationMethod_LastScored", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_SrtCalculationMethod_NormCurve {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_SrtCalculationMethod_NormCurve", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestAudioMode_HL {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestAudioMode_HL", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestAudioMode_SPL {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestAudioMode_SPL", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestAudioMode_SPLforFF {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestAudioMode_SPLforFF", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Ablb {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Ablb", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_AttackRelease {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_AttackRelease", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_BatteryCurrent {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_BatteryCurrent", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_EquivalentInputNoise {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_EquivalentInputNoise", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_FrequencyResponse {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_FrequencyResponse", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_FullOnGain {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_FullOnGain", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_HarmonicDistortion {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_HarmonicDistortion", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_HearingAidInfo {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_HearingAidInfo", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Hit {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Hit", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_HitFitting {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_HitFitting", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_HitMPO {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_HitMPO", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_HlLiveSpeechMap {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_HlLiveSpeechMap", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Hls {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Hls", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_InductionCoil {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_InductionCoil", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_InputOutput {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_InputOutput", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_LiveSpeechMap {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_LiveSpeechMap", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Mha {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Mha", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_MPO {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_MPO", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_OcclusionEffect {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_OcclusionEffect", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Ospl90 {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Ospl90", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Percentiles {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Percentiles", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_QuickSin {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_QuickSin", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_REAG {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_REAG", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_REAR {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_REAR", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_RECD {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_RECD", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_ReferenceTestGain {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_ReferenceTestGain", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Reflex {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Reflex", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_REIG {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_REIG", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_REOG {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_REOG", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_REOR {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_REOR", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_REUG {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_REUG", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_REUR {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_REUR", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Sisi {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Sisi", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_SpeechRecognition {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_SpeechRecognition", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Stenger {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Stenger", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Target {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Target", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Tinnitus {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Tinnitus", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_ToneAudiometry {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_ToneAudiometry", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_ToneDecay {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_ToneDecay", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_TraditionalVRA {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_TraditionalVRA", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_Tymp {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_Tymp", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_VideoOtoscopy {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_VideoOtoscopy", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_VROA {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_VROA", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TestId_WordRecognition {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TestId_WordRecognition", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ThresholdType_MCL {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ThresholdType_MCL", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ThresholdType_Threshold {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ThresholdType_Threshold", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_ThresholdType_UCL {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_ThresholdType_UCL", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TransducerSubType_Amplified {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TransducerSubType_Amplified", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TransducerSubType_CircumAural {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TransducerSubType_CircumAural", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TransducerSubType_Inserts {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TransducerSubType_Inserts", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TransducerSubType_SuraAural {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TransducerSubType_SuraAural", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TransducerType_AC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TransducerType_AC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TransducerType_BC {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TransducerType_BC", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_TransducerType_FF {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_TransducerType_FF", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_WrCalculationMethod_Aproximate {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_WrCalculationMethod_Aproximate", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_WrCalculationMethod_BestScore {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_WrCalculationMethod_BestScore", resourceCulture);
            }
        }
        
        public static string Common_Interfaces_Enums_WrCalculationMethod_FirstAbove {
            get {
                return ResourceManager.GetString("Common_Interfaces_Enums_WrCalculationMethod_FirstAbove", resourceCulture);
            }
        }
        
        public static string Common_Print_Data_Enums_PrintElementGroupId_General {
            get {
                return ResourceManager.GetString("Common_Print_Data_Enums_PrintElementGroupId_General", resourceCulture);
            }
        }
        
        public static string Common_Print_Data_Enums_PrintElementGroupId_Header {
            get {
                return ResourceManager.GetString("Common_Print_Data_Enums_PrintElementGroupId_Header", resourceCulture);
            }
        }
        
        public static string CurveType_EqSpl {
            get {
                return ResourceManager.GetString("CurveType_EqSpl", resourceCulture);
            }
        }
        
        public static string CurveType_Gain {
            get {
                return ResourceManager.GetString("CurveType_Gain", resourceCulture);
            }
        }
        
        public static string CurveType_GainDiff {
            get {
                return ResourceManager.GetString("CurveType_GainDiff", resourceCulture);
            }
        }
        
        public static string CurveType_Input {
            get {
                return ResourceManager.GetString("CurveType_Input", resourceCulture);
            }
        }
        
        public static string CurveType_Ltas {
            get {
                return ResourceManager.GetString("CurveType_Ltas", resourceCulture);
            }
        }
        
        public static string CurveType_Output {
            get {
                return ResourceManager.GetString("CurveType_Output", resourceCulture);
            }
        }
        
        public static string CurveType_Peaks {
            get {
                return ResourceManager.GetString("CurveType_Peaks", resourceCulture);
            }
        }
        
        public static string CurveType_Spl {
            get {
                return ResourceManager.GetString("CurveType_Spl", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Accept {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Accept", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Add {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Add", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Apply {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Apply", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Both {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Both", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Browse {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Browse", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Cancel {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Cancel", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Change {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Change", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Clear {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Clear", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_ClearAll {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_ClearAll", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Close {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Close", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Continue {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Continue", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Create {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Create", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Delete {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Delete", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Exit {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Exit", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Export {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Export", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Hide {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Hide", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Import {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Import", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Information {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Information", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Left {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Left", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Load {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Load", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Login {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Login", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Modify {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Modify", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_New {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_New", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_No {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_No", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_OK {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_OK", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Open {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Open", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Refresh {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Refresh", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Remove {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Remove", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Right {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Right", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Save {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Save", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_SaveAs {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_SaveAs", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Select {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Select", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_SetAsDefault {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_SetAsDefault", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Setup {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Setup", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Show {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Show", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Skip {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Skip", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_SkipAll {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_SkipAll", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Start {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Start", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Stop {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Stop", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_View {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_View", resourceCulture);
            }
        }
        
        public static string Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Yes {
            get {
                return ResourceManager.GetString("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_Yes", resourceCulture);
            }
        }
        
        public static string Enum_Undefined {
            get {
                return ResourceManager.GetString("Enum_Undefined", resourceCulture);
            }
        }
        
        public static string full_Common_Interfaces_Enums_Earside_Both {
            get {
                return ResourceManager.GetString("full_Common_Interfaces_Enums_Earside_Both", resourceCulture);
            }
        }
        
        public static string full_Common_Interfaces_Enums_Earside_Left {
            get {
                return ResourceManager.GetString("full_Common_Interfaces_Enums_Earside_Left", resourceCulture);
            }
        }
        
        public static string full_Common_Interfaces_Enums_Earside_Opposite {
            get {
                return ResourceManager.GetString("full_Common_Interfaces_Enums_Earside_Opposite", resourceCulture);
            }
        }
        
        public static string full_Common_Interfaces_Enums_Earside_Right {
            get {
                return ResourceManager.GetString("full_Common_Interfaces_Enums_Earside_Right", resourceCulture);
            }
        }
        
        public static string full_Common_Interfaces_Enums_Earside_Same {
            get {
                return ResourceManager.GetString("full_Common_Interfaces_Enums_Earside_Same", resourceCulture);
            }
        }
        
        public static string long_Common_Interfaces_Enums_QuickSinSeverity_Mild {
            get {
                return ResourceManager.GetString("long_Common_Interfaces_Enums_QuickSinSeverity_Mild", resourceCulture);
            }
        }
        
        public static string long_Common_Interfaces_Enums_QuickSinSeverity_Moderate {
            get {
                return ResourceManager.GetString("long_Common_Interfaces_Enums_QuickSinSeverity_Moderate", resourceCulture);
            }
        }
        
        public static string long_Common_Interfaces_Enums_QuickSinSeverity_Normal {
            get {
                return ResourceManager.GetString("long_Common_Interfaces_Enums_QuickSinSeverity_Normal", resourceCulture);
            }
        }
        
        public static string long_Common_Interfaces_Enums_QuickSinSeverity_Severe {
            get {
                return ResourceManager.GetString("long_Common_Interfaces_Enums_QuickSinSeverity_Severe", resourceCulture);
            }
        }
        
        public static string Modules_BaseModule_ViewModels_Aud_CurveType_Ac {
            get {
                return ResourceManager.GetString("Modules_BaseModule_ViewModels_Aud_CurveType_Ac", resourceCulture);
            }
        }
        
        public static string Modules_BaseModule_ViewModels_Aud_CurveType_Bc {
            get {
                return ResourceManager.GetString("Modules_BaseModule_ViewModels_Aud_CurveType_Bc", resourceCulture);
            }
        }
        
        public static string Modules_BaseModule_ViewModels_Aud_CurveType_Mcl {
            get {
                return ResourceManager.GetString("Modules_BaseModule_ViewModels_Aud_CurveType_Mcl", resourceCulture);
            }
        }
        
        public static string Modules_BaseModule_ViewModels_Aud_CurveType_Ucl {
            get {
                return ResourceManager.GetString("Modules_BaseModule_ViewModels_Aud_CurveType_Ucl", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_AudStatus_BetterThan {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_AudStatus_BetterThan", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_AudStatus_CouldNotTest {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_AudStatus_CouldNotTest", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_AudStatus_DidNotTest {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_AudStatus_DidNotTest", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_AudStatus_Heard {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_AudStatus_Heard", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_AudStatus_NoResponse {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_AudStatus_NoResponse", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_AudStatus_NotHeard {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_AudStatus_NotHeard", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_Earside_Left {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_Earside_Left", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_Earside_Right {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_Earside_Right", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Aud {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Aud", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Help {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Help", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Hit {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Hit", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_HlsMha {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_HlsMha", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Imp {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Imp", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Lsm {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Lsm", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Rem {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Rem", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Tinnitus {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Tinnitus", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_Vo {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_Vo", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ModuleId_VROA {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ModuleId_VROA", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_AC1 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_AC1", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_AC1Left {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_AC1Left", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_AC1Right {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_AC1Right", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_AC2 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_AC2", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_AC2Left {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_AC2Left", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_AC2Right {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_AC2Right", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_BC {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_BC", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_BCLeft {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_BCLeft", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_BCRight {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_BCRight", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_ClientHeadset {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_ClientHeadset", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_ClientHeadsetLeft {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_ClientHeadsetLeft", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_ClientHeadsetRight {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_ClientHeadsetRight", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_FF {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_FF", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_FFAmp {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_FFAmp", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_FFAmpLeft {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_FFAmpLeft", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_FFAmpRight {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_FFAmpRight", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_FFLeft {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_FFLeft", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_FFRight {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_FFRight", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_Left {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_Left", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_MonitorHeadset {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_MonitorHeadset", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_MonitorHeadsetLeft {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_MonitorHeadsetLeft", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_MonitorHeadsetRight {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_MonitorHeadsetRight", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_OutputType_Right {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_OutputType_Right", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_Signal_NarrowbandNoise {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_Signal_NarrowbandNoise", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Aux {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Aux", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_BbnAnsi {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_BbnAnsi", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_BbnByrne {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_BbnByrne", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_BbnPink {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_BbnPink", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_BbnWhite {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_BbnWhite", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Cd {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Cd", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Chirp {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Chirp", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Custom1 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Custom1", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Custom2 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Custom2", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Custom3 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Custom3", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Custom4 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Custom4", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Custom5 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Custom5", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Icra {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Icra", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Ists {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Ists", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_IstsMpo {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_IstsMpo", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Microphone1 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Microphone1", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Microphone2 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Microphone2", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Narrowband {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Narrowband", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_NarrowbandMasking {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_NarrowbandMasking", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_PedN {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_PedN", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_PinkNoise {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_PinkNoise", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_PrnAnsi {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_PrnAnsi", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_PrnByrne {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_PrnByrne", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_PrnPink {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_PrnPink", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_PrnWhite {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_PrnWhite", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Speech {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Speech", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_SpeechNoise {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_SpeechNoise", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Tone {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Tone", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_ToneGenrator {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_ToneGenrator", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Warble {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Warble", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_Wave {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_Wave", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_SignalType_WhiteNoise {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_SignalType_WhiteNoise", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Ablb {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Ablb", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_AttackRelease {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_AttackRelease", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_BatteryCurrent {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_BatteryCurrent", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_EquviInputNoise {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_EquviInputNoise", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_FrequencyResponse {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_FrequencyResponse", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_FullOnGain {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_FullOnGain", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_HarmonicDistortion {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_HarmonicDistortion", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_HearingAidInfo {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_HearingAidInfo", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Hit {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Hit", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_HitFitting {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_HitFitting", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_HlLiveSpeechMap {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_HlLiveSpeechMap", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Hls {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Hls", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_InductionCoil {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_InductionCoil", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_InputOutput {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_InputOutput", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_LiveSpeechMap {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_LiveSpeechMap", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Mha {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Mha", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_MPO {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_MPO", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Ospl90 {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Ospl90", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Percentiles {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Percentiles", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_QuickSin {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_QuickSin", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REAG {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REAG", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REAR {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REAR", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_RECD {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_RECD", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_ReferenceTestGain {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_ReferenceTestGain", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Reflex {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Reflex", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REIG {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REIG", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REOE {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REOE", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REOG {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REOG", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REOR {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REOR", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REUG {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REUG", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_REUR {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_REUR", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Sisi {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Sisi", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_SpeechRecognition {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_SpeechRecognition", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Stenger {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Stenger", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Target {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Target", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Tinnitus {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Tinnitus", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_ToneAudiometry {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_ToneAudiometry", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_ToneDecay {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_ToneDecay", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_TraditionalVRA {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_TraditionalVRA", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_Tymp {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_Tymp", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_VideoOtoscopy {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_VideoOtoscopy", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_VROA {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_VROA", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TestId_WordRecognition {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TestId_WordRecognition", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ThresholdType_MCL {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ThresholdType_MCL", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ThresholdType_Threshold {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ThresholdType_Threshold", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_ThresholdType_UCL {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_ThresholdType_UCL", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TransducerType_AC {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TransducerType_AC", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TransducerType_BC {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TransducerType_BC", resourceCulture);
            }
        }
        
        public static string short_Common_Interfaces_Enums_TransducerType_FF {
            get {
                return ResourceManager.GetString("short_Common_Interfaces_Enums_TransducerType_FF", resourceCulture);
            }
        }
    }
}
