/*
 * Translates values from the IMC data definitions (side, signal type, measurement resolution,
 * averaging type, measurement identification, vocal effort) into the application's own enums and
 * numbers through extension methods. Each method is a pure switch with no shared state, so they
 * can be called in any order. Unmatched input is handled in one of three ways: a throw (side,
 * undefined signal values), a fixed fallback (octave divider, averaging mode, test id), or null
 * (vocal effort).
 */
using Himsa.IMC2.DataDefinitions;
using System;
using Cores.Core.RemHit;
using Common.Interfaces.Enums;
using EarsideEnum = Common.Interfaces.Enums.Earside;
using TestIdEnum = Common.Interfaces.Enums.TestId;
using SignalType = Common.Interfaces.Enums.SignalType;
using Common.Interfaces.Core.RemHit;
using VocalEffortType = Common.Interfaces.Enums.VocalEffortType;


namespace Common.Imc
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Any side value other than Left, Right or Both falls out of the switch and throws,
        /// including a numeric value cast into the enum.
        /// </summary>
        public static EarsideEnum ToEarside(this TSide side)
        {
            switch (side)
            {
                case TSide.Left: return EarsideEnum.Left;
                case TSide.Right: return EarsideEnum.Right;
                case TSide.Both: return EarsideEnum.Both;
            }

            throw new ArgumentOutOfRangeException(nameof(side), side, null);
        }


        /// <summary>
        /// Several IMC signals share one target: PureTone and PulsedTone both become Tone, so the
        /// mapping cannot be reversed for those two.
        /// </summary>
        public static SignalType ToSignal(this TSignalType signalType)
        {
            switch (signalType)
            {
                case TSignalType.DualNarrowbandNoise: return SignalType.FineStructureNoiseThreeToneComplex;
                case TSignalType.ThreeToneComplex: return SignalType.FineStructureThreeToneComplex;
                case TSignalType.ThreeToneComplexWB: return SignalType.WideBandThreeToneComplex;
                case TSignalType.ThreeToneComplexWBMasking: return SignalType.WideBandMasked3ToneComplex;
                case TSignalType.GliscoSpeech: return SignalType.SpeechModelICRA5GlisSpeechLtass;
                case TSignalType.PureTone: return SignalType.Tone;
                case TSignalType.PulsedTone: return SignalType.Tone;
                case TSignalType.SpeechPulsed: return SignalType.MidFrequencyPulsedFemaleSpeech;
                case TSignalType.BroadbandLFPulsed: return SignalType.LowFrequencyPulsedBroadBand;
                case TSignalType.BroadbandBLPulsed: return SignalType.WideBandPulsedTone;
                case TSignalType.SpeechNMF_LF: return SignalType.LowFreqFemaleSpeech;
                case TSignalType.SpeechNMF_MF: return SignalType.MidFreqFemaleSpeech;
                default:
                    // A value that names a real enum member but has no case here becomes Unknown.
                    // Only numbers that match no member of the enum are treated as invalid and
                    // throw.
                    if (!Enum.IsDefined(typeof(TSignalType), signalType))
                    {
                        throw new ArgumentOutOfRangeException(nameof(signalType), signalType, null);
                    }
                    return SignalType.Unknown;
            }
        }


        /// <summary>
        /// Returns false for the two tone signals and for the enum's default (zero) value. Every
        /// other value, including ones ToSignal maps to Unknown, returns true.
        /// </summary>
        public static bool CanPlay(this TSignalType signalType)
        {
            switch (signalType)
            {
                case TSignalType.PureTone:
                case TSignalType.PulsedTone:
                    return false;
                default:
                    return signalType != default(TSignalType);
            }
        }

        /// <summary>
        /// Gives the number of bands per octave, e.g. TwelfthOctave yields 12 and
        /// TwentyFourthOctave yields 24.
        /// </summary>
        public static int ToOctaveDivider(this TMeasurementResolution measurementResolution)
        {
            switch (measurementResolution)
            {
                case TMeasurementResolution.ThirdOctave:
                    return 3;

                case TMeasurementResolution.SiztOctave:
                    return 6;

                case TMeasurementResolution.TwelfthOctave:
                    return 12;

                case TMeasurementResolution.TwentyFourthOctave:
                    return 24;
            }

            // Any unlisted resolution falls back to third-octave, the same as the ThirdOctave
            // case, so callers cannot tell the two apart.
            return 3;
        }

        public static AveragingMode ToAveragingMode(this TAveragingType avgType)
        {
            switch (avgType)
            {
                case TAveragingType.TAV:
                    return AveragingMode.TimeAverage;
                case TAveragingType.RMS:
                    return AveragingMode.Rms;
                case TAveragingType.IACLE:
                    return AveragingMode.Iacle;
                case TAveragingType.Maximum:
                    return AveragingMode.Maximum;
            }

            // Unlisted averaging types silently become RMS rather than throwing.
            return AveragingMode.Rms;
        }


        public static TestIdEnum ToTestId(this TMeasurementIdentification measurementIdentification)
        {
            switch (measurementIdentification)
            {
                case TMeasurementIdentification.InSituLoudness:
                    return TestIdEnum.LiveSpeechMap;
                // Both monitoring identifications collapse to the same Monitor test id.
                case TMeasurementIdentification.NoiseMonitoring:
                case TMeasurementIdentification.InSituNoiseMonitoring:
                    return TestIdEnum.Monitor;
                case TMeasurementIdentification.MonitoredReceivedLevel:
                    return TestIdEnum.REAR;
                case TMeasurementIdentification.RealEarUnaidedResponse:
                    return TestIdEnum.RECD;
            }

            // Unlisted identifications return Undefined instead of throwing, so callers must check
            // for it.
            return TestIdEnum.Undefined;
        }

        public static VocalEffortType? ToVocalEffort(this TVocalEffort vocalEffort)
        {
            // Only Raised and Loud produce a value. Normal, Shout and any unlisted effort all
            // return null, so a null result does not say which input produced it.
            switch (vocalEffort)
            {
                case TVocalEffort.VE_Normal:
                    return null;
                case TVocalEffort.VE_Raised:
                    return VocalEffortType.Raised;
                case TVocalEffort.VE_Loud:
                    return VocalEffortType.Loud;
                case TVocalEffort.VE_Shout:
                    return null;
            }

            return null;
        }
    }
}
