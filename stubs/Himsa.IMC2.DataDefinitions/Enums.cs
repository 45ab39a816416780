// Stand-in for the IMC2 data definitions (Himsa.IMC2.DataDefinitions), outside code no registry
// serves. The enums hold the members their callers use, one name for each meaning; the numbers are
// the stand-in's own, except where the callers' comments give them (command numbers, and
// NotSupported = 2 which the server returns as a raw value).
namespace Himsa.IMC2.DataDefinitions
{
    /// <summary>Result of a command, as returned to the host.</summary>
    public enum IMC2RetParam
    {
        OK = 0,
        Nok = 1,
        NotSupported = 2,
        Busy = 3,
        NotInitialized = 4,
        NotRunning = 5,
        NotAvail = 6,
        /// <summary>The command answered with data.</summary>
        Data = 7,
        OcerCalibrationMissing = 8
    }

    /// <summary>Command numbers of the IMC2 protocol, from the host to the server.</summary>
    public enum IMCCommandEnum
    {
        oc_SetProtocolNo = 1,
        oc_ShowModule = 2,
        ic_GetCSignalTypes = 18,
        ic_GetCouplerCode = 20,
        ic_GetCMeasTypes = 21,
        ic_GetUnAvData = 22,
        ic_SetSignalLevel = 33,
        ic_SetMeasurement = 37,
        ic_SetTargetCurve = 38,
        ic_ClrCurve = 39,
        ic_ShowSide = 40,
        ic_Calibration = 48,
        ic_StartMeas = 49,
        ic_StopMeas = 50,
        ic_StoreData = 51,
        ic_GetTargetCurve = 52,
        ic_SetComment = 53,
        oc_MeasurementMode = 54,
        oc_PerformInSituCalibration = 55,
        oc_SuppressInSituCalibration = 56,
        oc_PrepareSystem = 57,
        oc_CustomCommand = 58
    }

    /// <summary>Protocol number sent with oc_SetProtocolNo as the command's info.</summary>
    public enum IMC2CmdParamProtocolNo
    {
        Undefined = 0,
        Original = 1,
        V2200 = 2
    }

    public enum IMCErrorType
    {
        UnableToGetDataFromDFM,
        INVALID_PARAMETER,
        HARDWARE,
        CALIBRATION,
        USER_CLOSED,
        POC_USER_CLOSED,
        END_VALIDATE,
        EVENT_NAME
    }

    /// <summary>What a DataReady message reports.</summary>
    public enum DataReadyType
    {
        NewCurve,
        MeasurementEnded,
        HeartBeat,
        InSituCalibationEnded,
        CalibrationTubeCalibratonEnded,
        ExternalEventOccurred,
        PrepareSystemEnded
    }

    public enum ShowMode
    {
        Off = 0,
        FullUI,
        PartialUI,
        ResultsOnly
    }

    public enum TSide
    {
        Left = 0,
        Right = 1,
        Both = 2
    }

    public enum TSignalType
    {
        nstUnspecified = 0,
        nstStationary,
        PureTone,
        PulsedTone,
        DualNarrowbandNoise,
        ThreeToneComplex,
        ThreeToneComplexWB,
        ThreeToneComplexWBMasking,
        GliscoSpeech,
        SpeechPulsed,
        BroadbandLFPulsed,
        BroadbandBLPulsed,
        SpeechNMF_LF,
        SpeechNMF_MF
    }

    public enum TMeasurementResolution
    {
        mrUnspecified = 0,
        mrFull,
        ThirdOctave,
        SiztOctave,
        TwelfthOctave,
        TwentyFourthOctave,
        mrLoss
    }

    public enum TAveragingType
    {
        atLinear = 0,
        atLWAV,
        atVWAV,
        atLP1,
        atNoavg,
        TAV,
        RMS,
        IACLE,
        Maximum
    }

    public enum TMeasurementIdentification
    {
        miUnspecified = 0,
        RealEarUnaidedResponse,
        InSituLoudness,
        NoiseMonitoring,
        InSituNoiseMonitoring,
        MonitoredReceivedLevel
    }

    public enum TVocalEffort
    {
        VE_Normal = 0,
        VE_Raised,
        VE_Loud,
        VE_Shout
    }

    public enum TMeasurementCalibrationMode
    {
        cmOpenFitInSitu = 1
    }

    public enum TCurveTypeCode
    {
        ctMeasuredREUR,
        ctMeasuredReferenceSPL,
        ctReferenceREUG,
        ctMeasuredMPO1,
        ctMeasuredMPO2,
        ctMeasuredOCER
    }

    public enum TMeasurementMode
    {
        measREM = 0,
        measREUR
    }

    public enum TMeasurementType
    {
        measREUR,
        measDIRECTSOUND,
        measOCERREUR,
        measPSPL,
        measPEAKSPL,
        measMPORLX,
        measMPOHLX
    }

    public enum TCouplerType
    {
        ctUnspecified = 0,
        ctDSL,
        ctDSLQuick
    }

    public enum TCouplerAdapter
    {
        caNone = 0
    }

    public enum TReferenceMicrophonePosition
    {
        rmpUnspecified = 0,
        rmpREMProbePosition,
        rmpBoth
    }

    public enum TSignalOutput
    {
        soUnspecified = 0,
        soOneSideOnly
    }

    public enum TTransducerType
    {
        ttUnspecified = 0,
        ttInsertPhone
    }

    public enum TPointStatus
    {
        psValid = 0
    }
}
