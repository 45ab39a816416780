using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Values are ordered from least to most privileged, so numeric comparisons between levels rank
    /// them; Lowest and Highest alias the two ends and must move if a level is added outside them.
    /// </summary>
    public enum AccessLevel
    {
        Restricted = 0,
        User = 1,
        Administrator = 2,
        Technician = 3,
        Supervisor = 4,
        Calibrator = 5,
        Manager = 6,
        Developer = 7,
        Lowest = Restricted,
        Highest = Developer
    }

    public enum DatabaseType { Undefined, None, SQLite, SQLExpress, OtoAccess, Noah }

    public enum PulseType { Undefined, Continuous, Pulse }

    /// <summary>
    /// All = 255 sets every bit, so it also covers Primary and any flag added later below 256.
    /// </summary>
    [Flags]
    [DataContract]
    public enum ScreenSide
    {
        [EnumMember] Undefined = 0,
        [EnumMember] Left = 1,
        [EnumMember] Right = 2,
        [EnumMember] Center = 4,
        [EnumMember] Primary = 16,
        [EnumMember] All = 255
    }

    /// <summary>
    /// Virtual and Hidden sit in the high bits, leaving the low bits free for further capability
    /// flags.
    /// </summary>
    [Flags]
    public enum TransducerFlags
    {
        None = 0,
        Mono = 1, // single channel used on the box only
        HighFrequency = 2, // ipsi only
        SupportEq = 4,
        Powered = 8, // Power is required
        NoCalibration = 16, // Device doesn't have calibration
        HasLed = 32, // FF
        Virtual = 1 << 28, // Virtual device
        Hidden = 1 << 29, // Device cannot be selected manually
    }

    /// <summary>
    /// Despite the Flags attribute these values are sequential, not single bits: SupraAural (3)
    /// equals Inserts | CircumAural, so test them by equality, not with HasFlag.
    /// </summary>
    [DataContract][Flags]
    public enum TransducerSubType
    {
        [EnumMember]Undefined = 0,
        [EnumMember]Inserts = 1,
        [EnumMember]CircumAural = 2,
        [EnumMember]SupraAural = 3
    }

    [Flags]
    public enum LedColors
    {
        Off = 0,
        Red = 1,
        Green = 2,
        Blue = 4
    }

    public enum ThresholdType { Undefined, Threshold, UCL, MCL, SDT}

    [DataContract]
    public enum TransducerType
    {
        [EnumMember] Undefined = 0,
        [EnumMember] AC = 1,
        [EnumMember] BC = 2,
        [EnumMember] FF = 3,
    }

    /// <summary>
    /// The low bits select the output and bits 29 and 30 select the side, so masking with Both and
    /// then removing it leaves the bare output. For example, AC2Right is 2 | (1 &lt;&lt; 30).
    /// </summary>
    [Flags]
    public enum OutputType
    {
        Undefined = 0,
        AC1 = 1,
        AC1Left = Left | AC1,
        AC1Right = Right | AC1,
        AC2 = 2,
        AC2Left = Left | AC2,
        AC2Right = Right | AC2,
        BC = 4,
        BCLeft = Left | BC,
        BCRight = Right | BC,
        FF = 8,
        FFLeft = Left | FF,
        FFRight = Right | FF,
        FFAmp = 16,
        FFAmpLeft = Left | FFAmp,
        FFAmpRight = Right | FFAmp,
        MonitorHeadset = 32,
        MonitorHeadsetLeft = Left | MonitorHeadset,
        MonitorHeadsetRight = Right | MonitorHeadset,
        ClientHeadset = 64,
        ClientHeadsetLeft = Left | ClientHeadset,
        ClientHeadsetRight = Right | ClientHeadset,
        TeleLoop = 128,
        TeleLoopLeft = Left | TeleLoop,
        TeleLoopRight = Right | TeleLoop,
        USB1 = 256,
        USB1Left = Left | USB1,
        USB1Right = Right | USB1,
        USB2 = 512,
        USB2Left = Left | USB2,
        USB2Right = Right | USB2,
        Left = 1 << 29,
        Right = 1 << 30,
        Both = Left | Right,
        /// <summary>
        /// Side has the same value as Both, so parsing or serializing by value cannot tell the two
        /// names apart.
        /// </summary>
        Side = Left | Right // <= old name of Both
    }

    /// <summary>
    /// The value packs several fields: ear side in bits 0-1, threshold type in bits 4-11
    /// (TypeMask), transducer in bits 12-14, status in bits 16-20, and modifiers above that. A new
    /// member must fall inside its field's mask.
    /// </summary>
    [Flags]
    public enum SymbolKey : uint
    {
        Undefined = 0,
        Left = 1,
        Right = 2,
        Both = Left | Right,
        Threshold = 1 << 4,
        UCL = 1 << 5,
        MCL = 1 << 6,
        SDT = 1 << 7,
        Tinnitus = 1 << 8,
        TypeMask = 0xFF0,

        TransducerAC = 1 << 12,
        TransducerBC = 1 << 13,
        TransducerFF = 1 << 14,
        TransducerMask = TransducerAC | TransducerBC | TransducerFF,

        StatusHeard = 1 << 16,
        /// <summary>
        /// Each status is the previous one shifted left, so the statuses run from bit 16 to bit 20
        /// in this order.
        /// </summary>
        StatusNotHeard = StatusHeard << 1,
        StatusDidNotTest = StatusNotHeard << 1,
        StatusCouldNotTest = StatusDidNotTest << 1,
        StatusBetterThan = StatusCouldNotTest << 1,
        NotHeardStatusMask = StatusNotHeard | StatusDidNotTest | StatusCouldNotTest,
        StatusMask = StatusBetterThan | StatusHeard | NotHeardStatusMask,

        // Masking type
        IsMasked = 1 << 24,
        IsAided = 1 << 25,
        HaveAltMasking = 1 << 26,


        /// <summary>
        /// Bits 30 and 31 use uint literals because 1 &lt;&lt; 31 would be a negative int and could
        /// not convert to this uint enum.
        /// </summary>
        IsOverlap = 1u << 30, // For graph plotting - plotted above value showing hatched area
        IsOverlay = 1u << 31, // Value shown as picket fence
    }

    public enum ModuleId { Undefined, Aud, Rem, Lsm, Imp, Hit, Vo, HlsMha, Tinnitus, VROA, VNG}

    /// <summary>
    /// The numeric values are shared with the audio layer, so entries cannot be renumbered or
    /// reordered.
    /// </summary>
    public enum SignalType // Must match AudioTypes / AUDM_OUTPUT_TYPE
    {
        Undefined = 0,

        Silent = 1,
        Microphone = 2,
        Tone = 3,
        Warble = 4,
        PedN = 5,

        Narrowband = 6,
        NarrowbandMasking = 7,
        WhiteNoise = 8,
        SpeechNoise = 9,
        Speech = 10,
        PinkNoise = 11,
        BbnWhite = 12,
        BbnPink = 13,
        BbnAnsi = 14,
        BbnByrne = 15,
        PrnWhite = 16,
        PrnPink = 17,
        PrnAnsi = 18,
        PrnByrne = 19,
        Chirp = 20,
        Ists = 21,
        Icra = 22,
        IstsMpo = 23,
        Wave = 24,
        Cd = 25,
        Aux = 26,
        External = 27,
        Tinnitus = 28,
        Loopback = 29,
        ToneGenerator1 = 30,
        ToneGenerator2 = 31,

        CustomNoise1 = 32,
        CustomNoise2 = 33,
        CustomNoise3 = 34,
        CustomNoise4 = 35,
        CustomNoise5 = 36,
        CustomNoise6 = 37,
        CustomNoise7 = 38,
        CustomNoise8 = 39,
        CustomNoise9 = 40,
        CustomNoise10 = 41,
        /// <summary>
        /// CustomNoise1 through CustomNoiseLast form a contiguous range, so a range check can
        /// detect custom noise signals.
        /// </summary>
        CustomNoiseLast = CustomNoise10,

        CustomSpeech1 = 42,
        CustomSpeech2 = 43,
        CustomSpeech3 = 44,
        CustomSpeech4 = 45,
        CustomSpeech5 = 46,
        CustomSpeech6 = 47,
        CustomSpeech7 = 48,
        CustomSpeech8 = 49,
        CustomSpeech9 = 50,
        CustomSpeech10 = 51,
        /// <summary>
        /// CustomSpeech1 through CustomSpeechLast form a contiguous range.
        /// </summary>
        CustomSpeechLast = CustomSpeech10
    }

    [Flags]
    public enum CustomSignalType
    {
        Undefined = 0,
        Main = 1,
        ToneMasking = 2,
        SpeechMasking = 4,
        Speech = 8
    }

    /// <summary>
    /// Apart from Undefined, the values follow declaration order, so inserting a member shifts
    /// every value after it.
    /// </summary>
    public enum Commands
    {
        Undefined = 0,
        PresentSignal,
        PresentPermanentSignal,

        /// <summary>
        /// Test0 to Test9, Output0 to Output5, Score0 to Score5 and similar runs are numbered
        /// consecutively, so an index can be added to the first member of a run.
        /// </summary>
        Test0,
        Test1,
        Test2,
        Test3,
        Test4,
        Test5,
        Test6,
        Test7,
        Test8,
        Test9,
        ToggleSession0,
        ToggleSession1,
        ToggleSession2,
        ToggleSession3,
        ToggleSession4,

        UseSinglePlot,
        UseDualPlot,
        ToggleSingleDualPlot,
        FrequencyUp,
        FrequencyDown,
        LevelDown,
        LevelUp,
        MaskingLevelDown,
        MaskingLevelUp,
        TestLevelUp,
        TestLevelDown,
        ToggleLockLevels,
        Back,
        ModuleBack,
        DeletePoint,
        DeleteCurve,
        ToggleShowPhonemes,
        ToggleShowBananaCurve,
        EarsideLeft,
        EarsideRight,
        ToggleEarside,
        ToggleShowHearingLossLevel,

        ToneSignal,
        WarbleSignal,
        NbnSignal,
        MicSignal,
        WaveSignal,
        CdSignal,

        Output0,
        Output1,
        Output2,
        Output3,
        Output4,
        Output5,

        StoreHeard,
        StoreNotHeard,
        StoreCouldNotTest,
        StoreDidNotTest,

        ToggleIsMasking,
        TogglePulse,
        StopSignal,
        HardStopSignal,
        SoftStopSignal,
        ToggleSilentKeys,
        ClearData,
        ShowHelp,
        ShowMonitor,
        ShowTalkForward,
        ShowDataEditor,
        ShowJournal,
        ToggleQuickSinWord0,
        ToggleQuickSinWord1,
        ToggleQuickSinWord2,
        ToggleQuickSinWord3,
        ToggleQuickSinWord4,

        Next,

        Score0,
        Score1,
        Score2,
        Score3,
        Score4,
        Score5,
        Score033,
        Score066,
        Score050,

        PlayCurrent,
        PlayNext,

        Start,
        StartMsc,
        Stop,
        ToggleStartStop,
        ToggleShowReferenceCurve,
        ToggleEqSpl,
        OnTopMode,
        CalibrateTube,
        ProbeGuide,
        CaptureImage,
        PauseCamera,
        CaptureImageLeft,
        CaptureImageRight,
        DeleteImage,
        CaptureVideo,
        Print,
        PrintDirect,
        PrintPreview,
        OpenFile,
        SaveFile,
        SaveFileAs,
        ClipboardCopy,
        ClipboardCut,
        ClipboardPaste,
        PrimaryScreen,
        LeftScreen,
        RightScreen,
        CenterScreen,
        AllScreens,
        StopScreen,
        PatientView,
        Conformance,
        // Keyboard for internal hardware for debug
        Oem1,
        Oem2,
        Oem3,
        Oem4,
        Oem5,
    }

    public enum SrtCalculationMethod { Undefined, LastScored, BestScored, Aproximate, NormCurve  }
    public enum WrCalculationMethod { Undefined, FirstAbove, Aproximate, BestScore }
    public enum AutoAudiometryTestMethod { Undefined, Ascending, Bracketing }

    public enum AudStatus { Undefined, Heard, NotHeard, NoResponse, DidNotTest, CouldNotTest, BetterThan }

    /// <summary>
    /// Left and Right are 0 and 1, so they can be used directly as array indices; Undefined is -1
    /// so that it falls outside that range.
    /// </summary>
    public enum Earside
    {
        Undefined = -1,
        Left = 0,
        Right = 1,
        [EnumAlias("Single")] Both = 2,
        BothReversed = 3,
        Opposite = 4,
        Same = 5
    }

    public enum Gender { Unknown, Male, Female }

    // public enum HiCircuitType/HiTubing/HiVentType/HiType - HIT Module defines of Hearing Aid
    public enum HiCircuitType { Undefined, WDRC, Linear, Analog }

    public enum HiTubing { Undefined, None, Libby4, Libby3, Cfa2, Cfa3, No13, SixC5, SixC10, ThinTube, RITC }

    /// <summary>
    /// Occluded is fixed at 2 so that Mm1 and the following members continue from 3; None shares
    /// Occluded's value, so the two names cannot be told apart by value.
    /// </summary>
    public enum HiVentTypes { Undefined, Tight, Occluded = 2, Mm1, Mm2, Mm3, Mm35, Open, Custom, None = Occluded, Small = Custom + 1, Medium, Large, OpenFit, Double }

    public enum HiType { Undefined, BTE, ITC, ITE, BODY, CIC_Deep, CIC_Shallow, CIC, OPEN, RIC, RITE, OverRITE }
    public enum HiLimiting { Undefined, None, WideBand, MultiChannel }
    public enum HiCompressionSpeed { Undefined, Slow, Fast, Dual }

    public enum HiDepth { Undefined, Standard, Deep, Shallow, Over }

    // Reference Test and Transducer Types
    public enum InputType
    {
        Undefined,

        // Physical inputs
        Usb1,
        Usb2,
        Mic1,
        Mic2,

        // Virtual inputs
        TalkBack, // Usb1/2, Mic1
        RefLeft,  // Usb1/2,      Tube Left [Ref Left]  [Real Ear]
        TubeLeft,
        RefRight, // Usb1/2, Mic2 Tube Right[Ref Right] [Real Ear]
        TubeRight,

        Reference,
        Coupler,
        ToneGenerator1,
        ToneGenerator2,
    }

    // Signal Output type for Physical Coupler
    public enum CouplerType { Undefined = 0, None = 1, RealEar, Coupler711, Coupler2cc,
        FreiburgerConicalCoupler, FreiburgerConicalChildrenCoupler }

    public enum TestAudioMode { HL, SPL, SPLforFF }

    public enum ImpOutputType { Undefined, Ipsi, Contra }
    public enum ImpSignalType
    {
        Undefined,
        [Description("Tone")] PureTone,
        MultiTone,
        [Description("NBN")]NarrowBandNoise,
        LowPassNoise,
        HighPassNoise
    }

    /// <summary>
    /// Several curve enums share the name CurveType through this attribute, so they appear under
    /// one name wherever that attribute is read.
    /// </summary>
    [EnumName("CurveType")]
    public enum LsmCurveType
    {
        Undefined = 0,
        Peaks = 1,
        Ltas = 2,
        FallingPeaks = 3
    }

    [EnumName("CurveType")]
    public enum HitCurveType { Undefined, Output, Input, Gain, Spl, EqSpl, Io, Current }

    [EnumName("CurveType")]
    public enum RemCurveType { Undefined, Output, Input, Gain, Spl, EqSpl, GainDiff}

    public enum RemOutputType { Undefined, Speakers, Box, InductionCoil, AirConduction }

    public enum InterpolationMethod { Undefined, None, Cosine, Cubic }

    /// <summary>
    /// Each member takes its value from TestId, so a HitTestId casts straight to the matching
    /// TestId.
    /// </summary>
    [ParentEnum(typeof(TestId))]
    public enum HitTestId
    {
        Undefined = TestId.Undefined,

        Ospl90 = TestId.Ospl90,
        FullOnGain = TestId.FullOnGain,
        ReferenceTestGain = TestId.ReferenceTestGain,
        FrequencyResponse = TestId.FrequencyResponse,
        EquivalentInputNoise = TestId.EquivalentInputNoise,
        HarmonicDistortion = TestId.HarmonicDistortion,
        BatteryCurrent = TestId.BatteryCurrent,
        InputOutput = TestId.InputOutput,
        AttackRelease = TestId.AttackRelease,
        InductionCoil = TestId.InductionCoil,
    }

    public enum AudioMode { Undefined, HL, SPL, Absolute, SL }

    public enum FrequencyRange { Undefined, Normal, Full, Mid, High }

    public enum TinnitusType { Undefined, Ringing, Whistling, Hissing, Roaring, Humming }

    public enum FittingPrescriptionType
    {
        Undefined,
        [Description("MSS")]MSS,
        [Description("NAL-NL2")]NalNl2,
        [Description("NAL-NL1")]NalNl1,
        [Description("DSL5.0")]Dsl,
        [Description("NAL-RP")]NalRp,
        [Description("NAL-R")]NalR,
        [Description("Berger")]Berger,
        [Description("Pogo 1")]Pogo1,
        [Description("Pogo 2")]Pogo2,
        [Description("1/2 Gain")]HalfGain,
        [Description("1/3 Gain")]ThirdGain,
        [EnumName("Custom")]CustomStatic,
        [EnumName("Custom")]CustomDynamic,
        PHONAK_TARGET
    }

    public enum TympResultType { Undefined, A, Ad, As, B, [Description("B (High)")]Bhigh, [Description("B (Low)")]Blow, C, D, E }

    public enum MaskingStatus
    {
        Undefined,
        MaskingNotNeeded,
        UnderMasking,
        CorrectMasking,
        OverMasking,
        MaskingDilemma
    }

    public enum VocalEffortType { Undefined, Automatic, Normal, Raised, Loud, Shout }
    public enum SimulationMode { Undefined, Mild, Moderate, Normal, Pronounced, Aggressive }

    /// <summary>
    /// The numeric value of each member is the frequency in Hz, so casting to int gives the
    /// frequency.
    /// </summary>
    public enum AudioFrequencies
    {
        [Description("125Hz")] OneHundredTwentyFive = 125,
        [Description("250Hz")] TwoHundredAndFifty = 250,
        [Description("500Hz")] FiveHundred = 500,
        [Description("750Hz")] SevenHundredAndFifty = 750,
        [Description("1000Hz")] OneThousand = 1000,
        [Description("1500Hz")] OneThousandFiveHundred = 1500,
        [Description("2000Hz")] TwoThousand = 2000,
        [Description("3000Hz")] ThreeThousand = 3000,
        [Description("4000Hz")] FourThousand = 4000,
        [Description("6000Hz")] SixThousand = 6000,
        [Description("8000Hz")] EightThousand = 8000,
        [Description("9000Hz")] NineThousand = 9000,
        [Description("10000Hz")] TenThousand = 10000,
        [Description("11200Hz")] ElevenThousandTwoHundred = 11200,
        [Description("12500Hz")] TwelveThousandFiveHundred = 12500,
        [Description("14000Hz")] FourteenThousand = 14000,
        [Description("16000Hz")] SixteenThousand = 16000,
        [Description("18000Hz")] EighteenThousand = 18000,
        [Description("20000Hz")] TwentyThousand = 20000,
    }

    public enum WordListType
    {
        Undefined,
        NoAuxiliaryParameter,
        MonoSyllabicWords,
        MultiSyllabicWords,
        DichoticWords,
        Freiburger,
        Reim,
        Numerals,
        SpondaicWords,
        ConversationalSpeech,
        PhoneticallyBalanced,
        SentenceMaterial,
        BodyParts,
        User1,
        User2,
        User3
    }

    /// <summary>
    /// None shares 0 with Undefined, and Linear then continues at 1.
    /// </summary>
    public enum SpeechEqType { Undefined, None = 0, Linear, EqFF, Custom }

    // ReSharper disable once InconsistentNaming
    public enum SpeechScoringType
    {
        [Description("Normal")] Undefined = 0,
        [Description("0-33-66-100")] Weighted_33_66 = 1,
        [Description("0-50-100")] Weighted_50 = 2,
        [Description("0-33-50-66-100")] Weighted_33_50_66 = 3,
    }

    public enum AudStandard { Undefined, ANSI, IEC, BIS }

    public enum WeightingType { Undefined, A, B, C, Z }

    public enum ReflexStatus { Undefined, Found, NotFound }

    public enum QuickSinSeverity { Undefined, Normal, Mild, Moderate, Severe }


    /// <summary>
    /// The values are implicit and follow declaration order, and HitTestId depends on them, so a
    /// new test is best added at the end; the Reserve members keep room within each module group.
    /// </summary>
    public enum TestId
    {
        Undefined = 0,
        // Aud
        ToneAudiometry,
        WordRecognition,
        SpeechRecognition,
        QuickSin,
        ToneDecay,
        Stenger,
        Sisi,
        Ablb,
        ACT,
        AudReserve1,
        AudReserve2,
        AudReserve3,
        AudReserve4,
        AudReserve5,
        AudReserveLast,

        // Rem
        Target,
        REUR,
        REUG,
        REIG,
        REAR,
        REAG,
        REOR,
        REOG,
        REOE,
        RECD,
        LiveSpeechMap, // LSM (formerly HLT)
        HlLiveSpeechMap, // HLM (formerly BSM)
        Percentiles,
        MPO,
        RemReserve1,
        RemReserve2,
        RemReserve3,
        RemReserve4,
        RemReserve5,
        RemReserve6,
        RemReserveLast,

        // Imp
        Tymp,
        Reflex,
        TympReserve1,
        TympReserve2,
        TympReserveLast,

        // Video
        VideoOtoscopy,

        // HlsMha
        Hls,
        Mha,

        // Hit
        Hit,

        // part of HIT because of Reference Test
        Ospl90,
        FullOnGain,
        ReferenceTestGain,
        FrequencyResponse,
        EquivalentInputNoise,
        HarmonicDistortion,
        BatteryCurrent,
        InputOutput,
        AttackRelease,
        InductionCoil,
        HearingAidInfo,

        // Standard HIT
        HitFitting,
        HitMPO,

        HitReserve1,
        HitReserve2,
        HitReserve3,
        HitReserveLast,

        Tinnitus,
        Reserve1,

        VROA,

        TraditionalVRA,
        VngGaze,
        VngCaloric,

        VngSpontaneous,
        VngSmoothPursuit,
        VngOptokinetic,
        VngSaccade,

        Sampling
    }

    public enum VRAResult
    {
        Undefined = 0,
        Conditioning,
        Response,
        NoResponse,
        Uncertain,
        Puppet,
        Placeholder

    }

    public enum VRARewardOrder
    {
        Undefined = 0,
        None,
        Consecutive,
        Random
    }

    public enum ReleaseChannel { Release, PreRelease, Beta, Alpha, Internal }
}
