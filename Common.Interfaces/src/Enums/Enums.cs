/*
 * Defines the shared enumerations for ear sides, outputs and inputs, signal and transducer kinds,
 * test and module ids, commands, statuses and hearing-aid parameters; some of them are taken and
 * returned by the hardware interfaces below. Types marked [Flags] are bit sets that are combined
 * with | and split with masks. Several of them keep separate bit ranges for side, type and status,
 * so one value can carry all three at once. The other enums are ordinals whose numbers either
 * follow declaration order or are pinned explicitly, and some members are aliases that share
 * another member's value. Where values come from position, inserting a member renumbers every
 * later member of that run.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Levels rise with the number, from Restricted (0) to Developer (7), so a numeric comparison
    /// such as level &gt;= AccessLevel.Technician orders them. Lowest and Highest are aliases of
    /// the two ends, so converting 0 or 7 back to a name may give either member.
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

    /// <summary>
    /// Values follow position from Undefined (0) to Imc (7). Local is an alias of SQLite (2), not a
    /// ninth value.
    /// </summary>
    public enum DatabaseType { Undefined, None, SQLite, SQLExpress, OtoAccess, Noah, Atlas, Imc, Local = SQLite }

    /// <summary>
    /// Values follow position, so Undefined is 0 and an unset field reads as Undefined.
    /// </summary>
    public enum PulseType { Undefined, Continuous, Pulse, Fast, Slow, Default, ContPulse, tone }

    /// <summary>
    /// Screens are single bits that combine with |, so Left | Right is 3. All is 255, which sets
    /// bits 0 to 7 and so already holds every other member, including Patient (32) even though it
    /// is declared after All; (side &amp; ScreenSide.Patient) != 0 is therefore true for All.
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
        [EnumMember] All = 255,
        [EnumMember] Patient = 32
    }

    /// <summary>
    /// Properties occupy bits 0 to 5 and the Virtual and Hidden markers sit at bits 28 and 29, so
    /// both groups mix freely. For example, Powered | Hidden is 8 + 536870912 = 536870920.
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
    /// Although the enum is marked [Flags], SupraAural is 3, which holds both the Inserts (1) and
    /// the CircumAural (2) bits. A bit test such as HasFlag(Inserts) is therefore true for
    /// SupraAural, so compare with == when the exact kind matters; Earphone (4) and Oticon (8) are
    /// single bits.
    /// </summary>
    [DataContract][Flags]
    public enum TransducerSubType
    {
        [EnumMember]Undefined = 0,
        [EnumMember]Inserts = 1,
        [EnumMember]CircumAural = 2,
        [EnumMember]SupraAural = 3,
        [EnumMember]Earphone = 4,
        [EnumMember]Oticon = 8
    }

    /// <summary>
    /// Color bits (Red 1, Green 2, Blue 4) sit below the side bits (Left 16, Right 32), so one
    /// value sets both. For example, yellow on the left is Red | Green | Left = 19, and Off (0)
    /// clears everything.
    /// </summary>
    [Flags]
    public enum LedColors
    {
        Off = 0,
        Red = 1,
        Green = 2,
        Blue = 4,
        Left = 16,
        Right = 32,
        DualEars = Left | Right,
        Yellow = Red | Green
    }

    /// <summary>
    /// Values follow position, from Undefined (0) to NotThreshold (12).
    /// </summary>
    public enum ThresholdType { Undefined, Threshold, UCL, MCL, SDT, Discomfort, HL, Masked, Tolerance, Acceleration, NonInvasive, UnMasked, NotThreshold }

    /// <summary>
    /// This is not a flag set: values are distinct codes from 0 to 10 and from 14 to 16, and 11 to
    /// 13 are unused. Ear is an alias of AC (1), so a stored 1 can come back under either name.
    /// </summary>
    [DataContract]
    public enum TransducerType
    {
        [EnumMember] Undefined = 0,
        [EnumMember] AC = 1,
        [EnumMember] BC = 2,
        [EnumMember] FF = 3,
        [EnumMember] Unknown = 4,
        [EnumMember] None = 5,
        [EnumMember] Earphone = 6,
        [EnumMember] Headphone = 7,
        [EnumMember] Phones = 8,
        [EnumMember] Insert = 9,
        [EnumMember] ER3A = 10,
        [EnumMember] Ear = AC,
        [EnumMember] Receiver = 14,
        [EnumMember] MultiChild = 15,
        [EnumMember] DriveUnit = 16
    }

    /// <summary>
    /// The low bits select the output and bits 29 and 30 select the side, so masking with Both and
    /// then removing it leaves the bare output. For example, AC2Right is 2 | (1 &lt;&lt; 30).
    /// Bits 10 and 11 are the left and right selectors that callers combine with |. Outputs that
    /// are never combined take a number from 1 to 31 in bits 24 to 28 (n &lt;&lt; 24), as single
    /// bits would run out.
    /// </summary>
    [Flags]
    public enum OutputType
    {
        Undefined = 0,
        /// <summary>
        /// The single-bit outputs run from AC1 (bit 0) to USB2 (bit 9), just below the selectors at
        /// bits 10 and 11. Each has Left and Right forms; for example, AC1Right is (1 &lt;&lt; 30)
        /// | 1 = 1073741825.
        /// </summary>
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
        /// <summary>
        /// Left and Right are declared here but are already used above; C# resolves enum member
        /// references in any order within the type, as long as no cycle forms.
        /// </summary>
        Left = 1 << 29,
        Right = 1 << 30,
        Both = Left | Right,
        Side = Left | Right, // <= old name of Both
        LeftSelector = 1 << 10,
        RightSelector = 1 << 11,
        /// <summary>
        /// Coded outputs can share bits with each other. Unlimited (30 &lt;&lt; 24, bits 25 to 28)
        /// contains every bit of External (2 &lt;&lt; 24, bit 25), so HasFlag(External) is true on
        /// Unlimited; compare the bare coded output with == instead.
        /// </summary>
        External = 2 << 24,
        AidedSpeaker = 5 << 24,
        SlmOut1 = 6 << 24,
        CanalCL = 7 << 24,
        SameAsSignal = 8 << 24,
        AudioOut = 12 << 24,
        RemOut = 13 << 24,
        Unknown = 14 << 24,
        Audiometer = 15 << 24,
        CanalOP = 16 << 24,
        Guide = 17 << 24,
        Manual = 19 << 24,
        Sub = 21 << 24,
        SlmOut3 = 24 << 24,
        LdDiffuseField = 26 << 24,
        DpoAe = 27 << 24,
        SubPort = 28 << 24,
        UnaidedSpeaker = 29 << 24,
        Unlimited = 30 << 24,
        /// <summary>
        /// Side forms of a coded output work like the single-bit ones. GuideRight is (1 &lt;&lt;
        /// 30) | (17 &lt;&lt; 24) = 0x51000000, and removing Both from it leaves Guide, 0x11000000.
        /// </summary>
        GuideLeft = Left | Guide,
        GuideRight = Right | Guide
    }

    /// <summary>
    /// Packs several fields into one unsigned value: side in bits 0 and 1, kind in TypeMask (bits 4
    /// to 11), transducer in bits 12 to 14, status in bits 16 to 20, and markers above those. For
    /// example, a masked, heard, left air threshold is Left | AirthresholdKind | StatusHeard |
    /// IsMasked = 0x01011011, and key &amp; TypeMask yields Threshold (0x10).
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
        /// <summary>
        /// 0xFF0 covers bits 4 to 11, so it also takes in Noise (bit 9) and SpeechBanana (bit 10),
        /// which are declared further down; bit 11 holds no member.
        /// </summary>
        TypeMask = 0xFF0,

        TransducerAC = 1 << 12,
        TransducerBC = 1 << 13,
        TransducerFF = 1 << 14,
        /// <summary>
        /// The mask equals 0x7000, so key &amp; TransducerMask leaves only the transducer bit, for
        /// example TransducerBC (0x2000).
        /// </summary>
        TransducerMask = TransducerAC | TransducerBC | TransducerFF,

        StatusHeard = 1 << 16,
        StatusNotHeard = StatusHeard << 1,
        StatusDidNotTest = StatusNotHeard << 1,
        StatusCouldNotTest = StatusDidNotTest << 1,
        StatusBetterThan = StatusCouldNotTest << 1,
        /// <summary>
        /// This mask covers bits 17 to 19 but not StatusHeard (bit 16) or StatusBetterThan (bit
        /// 20), so a nonzero key &amp; NotHeardStatusMask picks out the three not-heard outcomes.
        /// StatusMask adds the other two bits and spans bits 16 to 20.
        /// </summary>
        NotHeardStatusMask = StatusNotHeard | StatusDidNotTest | StatusCouldNotTest,
        StatusMask = StatusBetterThan | StatusHeard | NotHeardStatusMask,

        // Masking type
        IsMasked = 1 << 24,
        IsAided = 1 << 25,
        HaveAltMasking = 1 << 26,


        /// <summary>
        /// The underlying type is uint so that bit 31 can be a member. The 1u keeps these shifts
        /// unsigned, because an int 1 &lt;&lt; 31 is negative and cannot convert to a uint
        /// constant.
        /// </summary>
        IsOverlap = 1u << 30, // For graph plotting - plotted above value showing hatched area
        IsOverlay = 1u << 31, // Value shown as picket fence
        /// <summary>
        /// These shortcuts combine two fields: AirthresholdKind is 0x1010 and BonethresholdKind is
        /// 0x2010.
        /// </summary>
        AirthresholdKind = Threshold | TransducerAC,
        BonethresholdKind = Threshold | TransducerBC,
        Noise = 1 << 9,
        SpeechBanana = 1 << 10,
        /// <summary>
        /// Bit 21 sits just above the status bits and lies outside every mask declared in this
        /// enum, so no mask test picks it up.
        /// </summary>
        UnmaskableKind = 1 << 21
    }

    /// <summary>
    /// Values follow position, from Undefined (0) to Verification80Lsm (27), so inserting a member
    /// renumbers every member after it.
    /// </summary>
    public enum ModuleId { Undefined, Aud, Rem, Lsm, Imp, Hit, Vo, HlsMha, Tinnitus, VROA, VNG, AdaptiveAudiometryEcho, CurrentModule, Rem7, FittingModule, Recd, Common, TestSystem, Suite, Coordinator, UI, HearingInSitu, NbAud, BiAud, Dual, Oae, Calibration, Verification80Lsm }

    /// <summary>
    /// Numbers are pinned explicitly and leave gaps (52, 63, 73 to 76, 78, 83 to 88 and others), so
    /// a new member needs an unused number rather than the next one in line.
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

        /// <summary>
        /// The ten custom noises form the contiguous run 32 to 41, so CustomNoise1 &lt;= s
        /// &amp;&amp; s &lt;= CustomNoiseLast selects them. CustomNoiseLast is an alias of
        /// CustomNoise10, not an extra signal.
        /// </summary>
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
        CustomNoiseLast = CustomNoise10,

        /// <summary>
        /// Custom speech likewise forms the run 42 to 51, ending at the alias CustomSpeechLast; the
        /// member at 43 is named CustomSpeech.
        /// </summary>
        CustomSpeech1 = 42,
        CustomSpeech = 43,
        CustomSpeech3 = 44,
        CustomSpeech4 = 45,
        CustomSpeech5 = 46,
        CustomSpeech6 = 47,
        CustomSpeech7 = 48,
        CustomSpeech8 = 49,
        CustomSpeech9 = 50,
        CustomSpeech10 = 51,
        CustomSpeechLast = CustomSpeech10,
        Continuous = 53,
        Autoscale = 54,
        NoiseDistortions = 55,
        ThrershichIpsilateralSpeech = 56,
        ReferenceNoiseTinnitus = 57,
        CarrouselSpeechContralateralNoise = 58,
        Unknown = 59,
        Gain = 60,
        PureTonePair = 61,
        RandomNoise = 62,
        SpeechILTASS = 64,
        ReferenceHFNoiseTinnitus = 65,
        IssSpeech = 66,
        CarrouselPlusSpeechContralateralNoise = 67,
        CarrouselSpeech = 68,
        ThrershichIpsilateralNoise = 69,
        FilteredVoice = 70,
        ParkingLot = 71,
        Camera = 72,
        OpenOrCustom = 77,
        Custom1 = 79,
        Custom2 = 80,
        BinauralTone = 81,
        Audio = 82,
        NoSignalApplied = 89,
        AuxiliarySignalLevelMatch = 92,
        HiddenWhiteNoise = 93,
        HiddenPinkNoise = 94,
        HiddenSpeechNoise = 95,
        HiddenSpeechILTASS = 96,
        ToneSweep = 97,
        RandomHit = 98,
        RefMic = 99,
        REDDChecklist = 100,
        Default = 101,
        Pulsed = 102,
        Int16 = 103,
        HfaSpeech = 104,
        FluctuatingSpeech = 105,
        Fse70Speech = 106,
        Ltass = 107,
        UssSpeech = 108,
        FortyPctIass = 109,
        OssSpeech = 110,
        CarrouselSpeechDualEar = 111,
        CarrouselPlusSpeechDualEar = 112,
        CarrouselPlusSpeech = 113,
        CarrouselNoise = 114,
        InternalNoise = 115,
        Vcmro = 116,
        Ieee650 = 117,
        Vcmr = 118,
        Ieee650Rev = 119,
        Ieee660Mow = 120,
        FalseLanguageNoise = 121,
        FalseLanguageFade = 122,
        ParkingLotBur = 123,
        IeeeMow = 124,
        Rans = 125,
        FineStructureNoiseThreeToneComplex = 126,
        FineStructureThreeToneComplex = 127,
        WideBandThreeToneComplex = 128,
        WideBandMasked3ToneComplex = 129,
        SpeechModelICRA5GlisSpeechLtass = 130,
        MidFrequencyPulsedFemaleSpeech = 131,
        LowFrequencyPulsedBroadBand = 132,
        WideBandPulsedTone = 133,
        LowFreqFemaleSpeech = 134,
        MidFreqFemaleSpeech = 135,
        BroadBandNoise = 136,
        AnsiNoise = 137,
        WhiteNoiseSsk = 138,
        PinkNoiseSsk = 139,
        BroadBandNoiseSsk = 140,
        AnsiNoiseSsk = 141,
        MultiSignal = 142,
        MpoTestNoise = 143,
        MediaFile = 144,
        VAD = 146,
        NarrowBandNoiseCenter500 = 149,
        FmNbn = 150,
        StationaryNoise = 151,
        AuxiliarySignalTinnitusMatching = 153,
        SSpeech = 154,
        MidnoiseQs = 155,
        User1 = 157,
        TrueToneSweep = 158,
        LevelString = 159,
        Noise = 160,
        Tones = 161,
        CustomSignal = 162
    }

    /// <summary>
    /// Single bits from Main (1) to VROA (64) that combine with |; for example, Speech | Modulated
    /// is 40.
    /// </summary>
    [Flags]
    public enum CustomSignalType
    {
        Undefined = 0,
        Main = 1,
        ToneMasking = 2,
        SpeechMasking = 4,
        Speech = 8,
        Noise = 16,
        Modulated = 32,
        VROA = 64
    }

    /// <summary>
    /// Members up to Oem5 take implicit values from 0, and Oem5 reaches 121. From Left onward the
    /// values are pinned, from 122 to 216 without gaps.
    /// </summary>
    public enum Commands
    {
        Undefined = 0,
        PresentSignal,
        PresentPermanentSignal,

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
        /// <summary>
        /// Left is pinned at 122, one past Oem5 (121). Adding a member anywhere in the implicit run
        /// above pushes Oem5 to 122 and gives two commands the same value without any compile
        /// error.
        /// </summary>
        Left = 122,
        Right = 123,
        AudiometryPresentPressed = 124,
        AudiometryPresentReleased = 125,
        AudiometryStop = 126,
        AudiometryStopDelayed = 127,
        StoreAudPoint = 128,
        StoreAudNoResponsePoint = 129,
        StoreAudMismatchedResponsePoint = 130,
        StoreAudTooLoudResponsePoint = 131,
        Mark = 132,
        Test = 133,
        F2 = 134,
        FunctionK1 = 135,
        TestOn = 136,
        Toggle = 137,
        DataAdd = 138,
        DataSubtract = 139,
        StartTestCommand = 140,
        TestStartedCommand = 141,
        TestFinishedCommand = 142,
        ToggleStimulus = 143,
        TestToggle = 144,
        ReverseTestToggle = 145,
        TestOff = 146,
        ToneCancel = 147,
        ClearMarker = 148,
        StorePointNo = 149,
        StorePointNR = 150,
        StorePointOther = 151,
        PresentRewardForAll = 152,
        PresentRewardForLeft = 153,
        PresentRewardForTop = 154,
        PresentRewardForRight = 155,
        PresentRewardForNone = 156,
        StopReward = 157,
        SpeechNoise = 158,
        ToggleInOrOut = 159,
        RewardResult_Head = 160,
        RewardResult_Reward = 161,
        RewardResult_Performance = 162,
        RewardResult_No = 163,
        RewardResult_Puppet = 164,
        StopVRA = 165,
        PlayVideo = 166,
        JogUp = 167,
        JogDown = 168,
        ButtonUp = 169,
        ButtonUpRelease = 170,
        ButtonDownRelease = 171,
        ToggleBc = 172,
        MaskingRightIn = 173,
        MaskingLeftIn = 174,
        Play = 175,
        Speaker1On = 176,
        Speaker1Off = 177,
        ResponseOn = 178,
        ResponseOff = 179,
        Speaker2On = 180,
        Speaker2Off = 181,
        Level2On = 182,
        Level2Off = 183,
        MaskOff = 184,
        ToggleFixedNarrowBandNoise = 185,
        ToggleNarrowBandNoise500 = 186,
        ToggleNarrowBandNoiseSwept = 187,
        ToggleAdditionalSpeechInformation = 188,
        LanguageInstructionsPushed = 189,
        LanguageInstructionsReleased = 190,
        TestOnOff = 191,
        PTS63 = 192,
        SisiTest = 193,
        IncorrectWord = 194,
        CorrectWord = 195,
        SignalLocalNoiseYn = 196,
        SignalSpeech = 197,
        WordList1 = 198,
        WordList2 = 199,
        AbsentYNL = 200,
        UncomfortablyLoudYNU = 201,
        NoReport = 202,
        Close = 203,
        ProbeMonitor = 204,
        Sampling = 205,
        REMInteractiveSampleCurveType = 206,
        BackSlash = 207,
        ShowSamplingTest = 208,
        ToggleCurveTypes = 209,
        SetDualSidePlot = 210,
        SPACE = 211,
        HF_Silent = 212,
        UP_SAVE = 213,
        US_GUIDE = 214,
        C1_I = 215,
        C1_O = 216
    }

    /// <summary>
    /// These three enums number their members by position, with Undefined as 0, the value an unset
    /// field reads as.
    /// </summary>
    public enum SrtCalculationMethod { Undefined, LastScored, BestScored, Aproximate, NormCurve, None, Invalid }
    public enum WrCalculationMethod { Undefined, FirstAbove, Aproximate, BestScore, Upper, Interpolation, Closest }
    public enum AutoAudiometryTestMethod { Undefined, Ascending, Bracketing, ThreeMinuteTest, ContinuousTest }

    /// <summary>
    /// Valid and Normal are aliases of Heard (1), so a value of 1 compares equal to all three names
    /// and may print as any of them.
    /// </summary>
    public enum AudStatus { Undefined, Heard, NotHeard, NoResponse, DidNotTest, CouldNotTest, BetterThan, NotTested, Tested, Reviewed, Invalid, Present, Ok, AlwaysResponse, Absent, Right, Left, Bilateral, MismatchedResponse, TooLoudResponse, Suprathreshold, OffScale, InsufficientLouder, Unknown, NotSet, Calculated, Symbol, Threshold, Uncomfortable, NoReport, NotMeasurable, Valid = Heard, Normal = Heard }

    /// <summary>
    /// Undefined is -1, so default(Earside) and an unset field are Left (0), not Undefined. Min is
    /// another name for Left, and from Left the values run without gaps to OS (14).
    /// </summary>
    public enum Earside
    {
        Undefined = -1,
        Left = 0,
        Right = 1,
        [EnumAlias("Single")] Both = 2,
        BothReversed = 3,
        Opposite = 4,
        Same = 5,
        None = 6,
        Current = 7,
        Swapped = 8,
        Active = 9,
        Monaural = 10,
        Multi = 11,
        Invalid = 12,
        OD = 13,
        OS = 14,
        Min = Left
    }

    public enum Gender { Unknown, Male, Female, Other }

    // public enum HiCircuitType/HiTubing/HiVentType/HiType - HIT Module defines of Hearing Aid
    public enum HiCircuitType { Undefined, WDRC, Linear, NonLinear, Unknown, Analog }

    public enum HiTubing { Undefined, None, Libby4, Libby3, Cfa2, Cfa3, No13, SixC5, SixC10, ThinTube, RITC, Unknown, LENGTH_20_MM, LENGTH_25_MM, LENGTH_30_MM, LENGTH_35_MM, LENGTH_40_MM, LENGTH_50_MM, LENGTH_60_MM }

    /// <summary>
    /// Occluded is pinned at 2 and the run continues by position to Custom (8). None is an alias of
    /// Occluded (2), and Acry = 9 picks up right after Custom, so Acry through Double (19) leave no
    /// gap.
    /// </summary>
    public enum HiVentTypes { Undefined, Tight, Occluded = 2, Mm1, Mm2, Mm3, Mm35, Open, Custom, None = Occluded, Acry = 9, Close = 10, Power = 11, Tele = 12, Cros = 13, RIES = 14, Small = 15, Medium = 16, Large = 17, OpenFit = 18, Double = 19 }

    public enum HiType { Undefined, BTE, ITC, ITE, BODY, CIC_Deep, CIC_Shallow, CIC, OPEN, Unknown, RiteITERite, RiteCTE, User, RITE, RIC, OverRITE, CUSTOMIZED }
    public enum HiLimiting { Undefined, None, WideBand, MultiChannel }
    public enum HiCompressionSpeed { Undefined, Slow, Fast, Dual, Unknown, Medium }

    public enum HiDepth { Undefined, Standard, Deep, Shallow, Unknown, Over }

    // Reference Test and Transducer Types
    public enum InputType
    {
        /// <summary>
        /// Values follow position: Usb1 is 1, Mic2 is 4, TalkBack is 5 and TransducerRight is 29.
        /// The physical and virtual groups share one numbering, so inserting a physical input
        /// shifts every virtual one.
        /// </summary>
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
        AUX,
        HAMMED_FOOT,
        PhoneIn,
        ExtInput,
        ProbeMic,
        MicrophoneFeedback,
        InputA,
        InputAMasking,
        InputB,
        InputBMasking,
        InputMic3,
        InputMic4,
        WaveLeft,
        WaveRight,
        TransducerLeft,
        TransducerRight
    }

    // Signal Output type for Physical Coupler
    public enum CouplerType { Undefined = 0, None = 1, RealEar, Coupler711, Coupler2cc,
        /// <summary>
        /// After None = 1 the values continue by position, from RealEar (2) to
        /// FreiburgerConicalChildrenCoupler (6).
        /// </summary>
        FreiburgerConicalCoupler, FreiburgerConicalChildrenCoupler }

    /// <summary>
    /// This enum has no Undefined member: HL is 0, so an unset field reads as HL.
    /// </summary>
    public enum TestAudioMode { HL, SPL, SPLforFF, Audiometer, Nonweighted, HfWeighted, Specific1, Specific2, Speaker, Phone }

    public enum ImpOutputType { Undefined, Ipsi, Contra, None }
    public enum ImpSignalType
    {
        Undefined,
        [Description("Tone")] PureTone,
        MultiTone,
        [Description("NBN")]NarrowBandNoise,
        LowPassNoise,
        HighPassNoise,
        None,
        Noise,
        Probe226
    }

    /// <summary>
    /// Values are pinned, with 4 and 6 unused. This enum, HitCurveType and RemCurveType all carry
    /// the same EnumName text.
    /// </summary>
    [EnumName("CurveType")]
    public enum LsmCurveType
    {
        Undefined = 0,
        Peaks = 1,
        Ltas = 2,
        FallingPeaks = 3,
        Lsm = 5,
        Result = 7
    }

    [EnumName("CurveType")]
    public enum HitCurveType { Undefined, Output, Input, Gain, Spl, EqSpl, Io, Current, Default, Distortion, FrequencyResponse, FrequencyResponseEinInterpolated, HarmonicDistortion, InputLevel, Levels, OutputDistortion, Speaker, Unknown, MP, Thd }

    [EnumName("CurveType")]
    public enum RemCurveType { Undefined, Output, Input, Gain, Spl, EqSpl, GainDiff, Ogram, ReAr, ReUr, FlatOutput, GainFittingTarget, None, SplCanal, Eq, BaseRemtarget, RemMeasure, OcclusionEffect, ReIg, Peaks, RailedAid, EbGain, Target, RIC, SplFittingTarget }

    public enum RemOutputType { Undefined, Speakers, Box, InductionCoil, AirConduction, InternalBoxCoil, Spl, Microphone }

    public enum InterpolationMethod { Undefined, None, Cosine, Cubic, Linear, Loglinear, Spline, UpwardsAveraged, Polynomial, Monotone, Ansi, Quadratic, Log }

    /// <summary>
    /// Each member copies the value of its TestId counterpart, for example Ospl90 is 46 and
    /// InductionCoil is 55. Casting through int between the two enums therefore keeps the name, and
    /// renumbering TestId moves these values too.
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

    public enum AudioMode { Undefined, HL, SPL, Absolute, Unaided, None, PURETONE, Audiometry, SpeechOnly, A40mVpa, Speaker, Diotic, eAC_Earphone, SL, Aided, Listen }

    public enum FrequencyRange { Undefined, Normal, Full, Mid, High, Narrow, Low, Extended, Standard }

    public enum TinnitusType { Undefined, Ringing, Whistling, Hissing, Roaring, Humming, CarrierNoise, None, Analysis }

    /// <summary>
    /// Values follow position, so CustomStatic is 12 and CustomDynamic is 13, both with EnumName
    /// Custom. The final member, Custom (31), carries a Description with the same text, yet all
    /// three remain distinct numbers.
    /// </summary>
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
        PHONAK_TARGET,
        [Description("Invalid")]Invalid,
        [Description("Audiogram")]Audiogram,
        [Description("ManualTarget")]ManualTarget,
        [Description("Spl")]Spl,
        [Description("LeftRight")]LeftRight,
        [Description("RightLeft")]RightLeft,
        [Description("BinauralMean")]BinauralMean,
        [Description("BinauralWorst")]BinauralWorst,
        [Description("BinauralBetter")]BinauralBetter,
        [Description("ImcTarget")]ImcTarget,
        [Description("NALProf")]NALProf,
        [Description("PureTone")]PureTone,
        [Description("None")]None,
        [Description("CustomStart")]CustomStart,
        [Description("CustomEnd")]CustomEnd,
        [Description("UserFit")]UserFit,
        [Description("Custom")]Custom
    }

    /// <summary>
    /// Values follow position, from Undefined (0) to Empty (14); only Bhigh and Blow carry
    /// Description labels, and those labels contain spaces.
    /// </summary>
    public enum TympResultType { Undefined, A, Ad, As, B, [Description("B (High)")]Bhigh, [Description("B (Low)")]Blow, C, D, E, Normal, Bd, Bs, Invalid, Empty }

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
    /// Each value is the frequency in hertz, so (int)AudioFrequencies.TwoThousand is 2000 and
    /// casting 2000 back gives TwoThousand. Casting a number such as 2500 gives an unnamed value,
    /// and with no 0 member, default(AudioFrequencies) also has no name.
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
        User3,
        None,
        Unknown
    }

    /// <summary>
    /// Undefined and None are both 0: the first is set implicitly and the second is pinned. Linear
    /// then takes 1, EqFF 2 and Custom 3, and ACT is pinned at 4, which is the next number anyway.
    /// </summary>
    public enum SpeechEqType { Undefined, None = 0, Linear, EqFF, Custom, ACT = 4, Pure = 5, Narrow = 6, Broadband = 7, NotEligible = 8 }

    // ReSharper disable once InconsistentNaming
    public enum SpeechScoringType
    {
        /// <summary>
        /// Undefined (0), the default value, carries the label Normal.
        /// </summary>
        [Description("Normal")] Undefined = 0,
        [Description("0-33-66-100")] Weighted_33_66 = 1,
        [Description("0-50-100")] Weighted_50 = 2,
        [Description("0-33-50-66-100")] Weighted_33_50_66 = 3,
        [Description("Weighted")]Weighted = 4
    }

    public enum AudStandard { Undefined, ANSI, IEC, BIS }

    public enum WeightingType { Undefined, A, B, C, Z, None, SixDBPerOctave, D }

    public enum ReflexStatus { Undefined, Found, NotFound, None }

    public enum QuickSinSeverity { Undefined, Normal, Mild, Moderate, Severe }


    /// <summary>
    /// Values follow position up to Sampling (73), so 74 and 75 stay unused before Unassigned is
    /// pinned at 76. More than two insertions above that point would collide with Unassigned, and
    /// any insertion before Ospl90 shifts the values HitTestId copies; later members are pinned
    /// with gaps.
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

        Sampling,
        Unassigned = 76,
        HL = 77,
        AudThreshold = 78,
        VoiceRange = 79,
        Rear_Both = 85,
        InsertedResponseCompensated = 86,
        User1 = 90,
        EvaidTestGUI = 106,
        HitGraph = 107,
        SpecialDistortion = 108,
        NearHighLevelClippingIntensity = 109,
        NearFrequencyResponse = 110,
        NearEquivalentInputNoise = 111,
        NearHarmonicDistortion = 112,
        NearHighLevelClippingFrequency = 113,
        AutoHearingTesting = 121,
        PreOpMPORef = 124,
        ReigConfiguration = 127,
        RearConfiguration = 128,
        HeadphoneLsmConfiguration = 129,
        CouplerConfiguration = 130,
        UserLinearGain = 131,
        Adaptive = 132,
        Automated = 133,
        IMC = 134,
        FoundationRecd = 138,
        Occlusion = 139,
        TwoChannel = 140,
        LoudspeakerMirror = 141,
        ReXr = 142,
        ReArThreshold = 143,
        ReUrThreshold = 144,
        ReAr_SpeechOgram = 145,
        OeReXr = 146,
        TBSpan = 147,
        OpenEarKemarMatch = 149,
        ClosedEarKemarMatch = 150,
        MetzFull = 157,
        MetzQuick = 158,
        MetzSisEx = 159,
        MetzSisCong = 160,
        MetzSisFull = 161,
        MetzSisQuick = 162,
        MetzSisMonoThres = 163,
        MetzSisMonoSis = 164,
        MetzSisDiplacusis = 165,
        BbLsmFull = 166,
        DipLsmFull = 167,
        RexrLeftQuick = 168,
        RexrRightQuick = 169,
        RexrLeftFull = 170,
        RexrRightFull = 171,
        RexrLeftUnaided = 172,
        RexrRightUnaided = 173,
        RexrLeftAided = 174,
        RexrRightAided = 175,
        RexrFeedback = 176,
        RexrBinaural = 177,
        VroaLeft = 178,
        VroaRight = 179,
        Irm = 180,
        ReigFitting = 184,
        RearFitting = 185,
        LsmFitting = 186,
        CouplerFitting = 187,
        Monitor = 188,
        ReaSampling = 189,
        Suprathreshold = 190,
        ManufacturerDefault = 191,
        Narrowband = 192,
        Custom = 193,
        OeReOrOer = 195,
        ClosedEarRemModel = 196,
        ClosedEarRemModelSpeech = 197,
        OpenEarHearingAidMatch = 198,
        ClosedEarHearingAidMatch = 199,
        ClosedEarMpo = 200,
        Rem = 201
    }

    /// <summary>
    /// Values are implicit from Conditioning (1) to Placeholder (6) and pinned from Unknown (7)
    /// onward; 14 is unused.
    /// </summary>
    public enum VRAResult
    {
        Undefined = 0,
        Conditioning,
        Response,
        NoResponse,
        Uncertain,
        Puppet,
        Placeholder,
        Unknown = 7,
        Untested = 8,
        NotGraded = 9,
        Pass = 10,
        Fail = 11,
        Attention = 12,
        Inconclusive = 13,
        RewardResponse = 15,
        PerformanceResponse = 16

    }

    /// <summary>
    /// None is 1, Consecutive 2 and Random 3, and Alternate is then pinned at 4.
    /// </summary>
    public enum VRARewardOrder
    {
        Undefined = 0,
        None,
        Consecutive,
        Random,
        Alternate = 4
    }

    /// <summary>
    /// Release is 0, so an unset value reads as Release.
    /// </summary>
    public enum ReleaseChannel { Release, PreRelease, Beta, Alpha, Internal, None }
}
