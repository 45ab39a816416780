using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.Fitting
{
#pragma warning disable 1591
    /// <summary>
    /// The wrapper's calls into the DSL engine: building an engine for the client, handing it the
    /// assessment and transforms, and reading its reports back as gain and fitting points.
    /// </summary>
    public partial class DslWrapper
    {
        /// <summary>
        /// The unamplified speech spectrum is reported at an average conversational level.
        /// </summary>
        private const int c_speechSpectrumLevel = 65;

        private static unsafe void delete(DSL.DSLmio* dslmio)
        {
            DSL.DSLmio.Free(dslmio);
        }

        /// <summary>
        /// Replaces the engine with a new one set up for the client's type and age; m_settings
        /// must be set.
        /// </summary>
        private unsafe void CreateNewDSLMioInstance()
        {
            CleanupSingleDSLMio();
            m_dslmio = DSL.DSLmio.Create();
            m_dslmio->Setup_Client_Type(GetDSLClientType(m_settings.FittingClientSettings.ClientType));
            SetAge(GetDSLAge(m_settings.FittingClientSettings.FittingAge));
        }

        /// <summary>
        /// Hands the engine the hearing aid of this ear side, the program and the audiogram (HL).
        /// </summary>
        private unsafe void DefineAssessment()
        {
            var hearingAid = m_settings.GetHearingAidSettings(m_earside);
            m_dslmio->Setup_Hearing_Aid(GetDSLHearingAidStyle(hearingAid.HearingAidType, hearingAid.FittingDepth),
                GetDSLVentSize(hearingAid.VentSize), GetDSLCircuitType(hearingAid.CircuitType),
                GetDSLHearingAidNumber(hearingAid.IsBinaural));
            m_dslmio->Setup_Program(GetDSLEnvironmentType(m_settings.FittingDslSettings.EnvironmentType));

            var units = ConvertDataUnitsToDSLUnits(AudioMode.HL);
            m_dslmio->Define_Thresholds(GetDSLTransducerType(m_settings.FittingOutputSettings.FittingTransducer),
                ToDataContainer(m_acPoints, units), ToDataContainer(m_bcPoints, units), ToDataContainer(m_uclPoints, units));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Hands the engine the measured RECD or REUG points.
        /// </summary>
        private unsafe void DefineAcousticTransforms(DSL.Acoustic_Transform_Type type, DSL.Acoustic_Transform_Procedures procedure)
        {
            var points = type == DSL.Acoustic_Transform_Type.Aided_RECD ? m_recdPoints : m_reugPoints;
            m_dslmio->Define_Acoustic_Transform(type, procedure, ToDataContainer(points, DSL.DataContainer.Units.SPL));
            GC.KeepAlive(this);
        }

        private unsafe void ReportUnamplifiedSpeechSpectrum()
        {
            m_speechSpectrumAverage = ToGainPoints(m_dslmio->Report_Unaided_Speech(DSL.Speech_Band.Average, c_speechSpectrumLevel));
            m_speechSpectrumPeaks = ToGainPoints(m_dslmio->Report_Unaided_Speech(DSL.Speech_Band.Peaks, c_speechSpectrumLevel));
            m_speechSpectrumValleys = ToGainPoints(m_dslmio->Report_Unaided_Speech(DSL.Speech_Band.Valleys, c_speechSpectrumLevel));
            GC.KeepAlive(this);
        }

        private unsafe void ReportAcUclAssessment()
        {
            m_acPointsInSPL = ToGainPoints(m_dslmio->Report_Threshold_SPL());
            m_uclPointsInSPL = ToGainPoints(m_dslmio->Report_UCL_SPL());
            GC.KeepAlive(this);
        }

        private unsafe IList<GainPoint> ReportPredictedTransforms(DSL.Acoustic_Transform_Type type, DSL.Acoustic_Transform_Procedures procedure)
        {
            var result = ToGainPoints(m_dslmio->Report_Acoustic_Transform(type, procedure));
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The target in the format and with the signal the curve type selects; null when the
        /// engine reports no points.
        /// </summary>
        private unsafe IList<FittingPoint> ReportDSLmioTarget(FittingCurveType testType, int inputLevel)
        {
            var target = m_dslmio->Report_Target(GetDSLVerificationFormat(testType),
                GetVerificationSignal(testType, m_settings.FittingDslSettings.VerificationSignal), inputLevel);
            GC.KeepAlive(this);
            if (target.Count == 0)
                return null;

            var points = new List<FittingPoint>(target.Count);
            for (int i = 0; i < target.Count; i++)
                points.Add(new FittingPoint(target.Frequency(i), target.Value(i)));
            return points;
        }

        private static DSL.DataContainer ToDataContainer(IList<GainPoint> points, DSL.DataContainer.Units units)
        {
            var container = new DSL.DataContainer(units);
            if (points != null)
                foreach (var point in points)
                    container.Add(point.Frequency, point.Gain);
            return container;
        }

        private static IList<GainPoint> ToGainPoints(DSL.DataContainer container)
        {
            var points = new List<GainPoint>(container.Count);
            for (int i = 0; i < container.Count; i++)
                points.Add(new GainPoint(container.Frequency(i), container.Value(i)));
            return points;
        }
    }
#pragma warning restore 1591
}
