/*
 * Wraps a native DSLmio object behind managed properties and maps this program's fitting enums
 * onto DSL enum values. Setters store audiograms, transforms and settings and raise
 * m_settingsChanged. UpdateAssessment then builds a new native instance, defines the assessment
 * and any RECD or REUG transforms, and reports spectra and AC/UCL values, but only while that flag
 * is set; otherwise it just reports again. GetTargetCurve and several getters run that update
 * before reading results. The native object is owned by the wrapper and is freed through Dispose
 * or the finalizer, which both go through CleanupSingleDSLMio.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Microsoft.Win32;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Security;

namespace Common.Fitting
{
    //Unmanaged code to managed code wrapper using CLR
#pragma warning disable 1591
    public partial class DslWrapper : IDisposable
    {
        #region Private Fields ..............................................
        //indicate change form the last time the DSL object was created
        private bool m_settingsChanged;
        /// <summary>
        /// Native instance owned by this wrapper. It is null until an instance is created and again
        /// after cleanup.
        /// </summary>
        private unsafe DSL.DSLmio* m_dslmio;
        /// <summary>
        /// Can stay null when the parameterless constructor is used; the getters that read
        /// FittingOutputSettings or FittingDslSettings need it set first, either by the other
        /// constructor or by PrescriptionSetting.
        /// </summary>
        private FittingSettings m_settings;
        private IList<GainPoint> m_acPoints;
        private IList<GainPoint> m_acPointsInSPL;
        private IList<GainPoint> m_uclPointsInSPL;
        private IList<GainPoint> m_bcPoints;
        private IList<GainPoint> m_uclPoints;
        private IList<GainPoint> m_reugPoints;
        private IList<GainPoint> m_reurPoints;
        private IList<GainPoint> m_recdPoints;
        private IList<GainPoint> m_reddPoints;
        private IList<GainPoint> m_speechSpectrumValleys;
        private IList<GainPoint> m_speechSpectrumPeaks;
        private IList<GainPoint> m_speechSpectrumAverage;
        private string m_applicationPath;
        private Earside m_earside;
        #endregion


        #region Private Methods ..............................................
        private unsafe void CleanupManagedWrapper()
        {
            CleanupSingleDSLMio();
        }

        /// <summary>
        /// Runs the native Destructor before delete, then nulls the field. A second call therefore
        /// finds null and does nothing.
        /// </summary>
        private unsafe void CleanupSingleDSLMio()
        {
            DSL.DSLmio* dslmioReference = m_dslmio;
            if (dslmioReference != null)
            {
                DSL.DSLmio* dslmio;
                dslmio = dslmioReference;

                {
                    dslmio->Destructor();
                    delete(dslmio);
                    m_dslmio = null;
                }
            }
        }

        /// <summary>
        /// AudioMode.SL maps to Sensation_Level; any value not listed falls back to SPL.
        /// </summary>
        private DSL.DataContainer.Units ConvertDataUnitsToDSLUnits(AudioMode units)
        {
            switch (units)
            {
                case AudioMode.SPL:
                    return DSL.DataContainer.Units.SPL;

                case AudioMode.HL:
                    return DSL.DataContainer.Units.HL;

                case AudioMode.SL:
                    return DSL.DataContainer.Units.Sensation_Level;

                default:
                    return DSL.DataContainer.Units.SPL;
            }
        }

        /// <summary>
        /// Cases that only break, such as GainInDb or InputLevel65dBSpl, together with any value
        /// not listed, end at the InSitu return at the bottom. Coupler is chosen only for
        /// PrecriptivePressInDb and PrescriptivePressUCLInDb.
        /// </summary>
        private DSL.Verification_Format GetDSLVerificationFormat(FittingCurveType curveType)
        {
            switch (curveType)
            {
                case FittingCurveType.PrescriptivePressPredictedInSpl:
                    return DSL.Verification_Format.InSitu;

                case FittingCurveType.PrecriptivePressInDb:
                case FittingCurveType.PrescriptivePressUCLInDb:
                    return DSL.Verification_Format.Coupler;

                case FittingCurveType.InsertionGainInSpl:
                case FittingCurveType.InsertionGainPredictedInSpl:
                case FittingCurveType.REIG:
                    return DSL.Verification_Format.Insertion_Gain;

                case FittingCurveType.REAG:
                    return DSL.Verification_Format.Added_Gain;

                case FittingCurveType.GainDecibel:
                case FittingCurveType.GainInDb:
                    break;

                case FittingCurveType.PrescriptivePressPredictedInDb:
                    return DSL.Verification_Format.InSitu;

                // if there is no match return the default case

                case FittingCurveType.InputLevel40dBSpl:
                case FittingCurveType.InputLevel50dBSpl:
                case FittingCurveType.InputLevel65dBSpl:
                case FittingCurveType.InputLevel80dBSpl:
                case FittingCurveType.SpeechWeightLevelAdjust:
                case FittingCurveType.FltSuccess:
                case FittingCurveType.MinInputRequired:
                    break;
                case FittingCurveType.InputLevel50dBSplTga9:
                    return DSL.Verification_Format.Added_Gain;
                case FittingCurveType.InputLevelLinear:
                    return DSL.Verification_Format.Linear_Gain;
                case FittingCurveType.PrescriptivePressCorrectedAddedGain:
                    return DSL.Verification_Format.Added_Gain;
            }
            return DSL.Verification_Format.InSitu;
        }

        /// <summary>
        /// Only ClientType.Adult maps to Adult; every other client type is treated as Pediatric.
        /// </summary>
        private DSL.Client_Type GetDSLClientType(ClientType clientType)
        {
            switch (clientType)
            {
                case ClientType.Adult:
                    return DSL.Client_Type.Adult;
                default:
                    return DSL.Client_Type.Pediatric;
            }
        }

        /// <summary>
        /// For RIC, the depth decides the result: HiDepth.Over gives Over_RITE, and any other depth
        /// gives RITE. A type not listed falls through to BTE.
        /// </summary>
        private DSL.Hearing_Aid_Style GetDSLHearingAidStyle(HiType type, HiDepth depth)
        {
            switch (type)
            {
                case HiType.BTE:
                    return DSL.Hearing_Aid_Style.BTE;
                case HiType.CIC_Deep:
                case HiType.CIC_Shallow:
                case HiType.CIC: 
                    return DSL.Hearing_Aid_Style.CIC;
                case HiType.RIC:
                    return depth == HiDepth.Over ? DSL.Hearing_Aid_Style.Over_RITE : DSL.Hearing_Aid_Style.RITE;
                case HiType.RITE: 
                    return DSL.Hearing_Aid_Style.RITE;
                case HiType.OverRITE:
                    return DSL.Hearing_Aid_Style.Over_RITE;
                case HiType.ITE:
                    return DSL.Hearing_Aid_Style.ITE;
                case HiType.ITC:
                    return DSL.Hearing_Aid_Style.ITC;
            }
            return DSL.Hearing_Aid_Style.BTE;
        }

        /// <summary>
        /// Only Noisy has its own program type; every other environment becomes Aid_Quiet.
        /// </summary>
        private DSL.Program_Type GetDSLEnvironmentType(FittingEnvironmentType type)
        {
            switch (type)
            {
                case FittingEnvironmentType.Noisy: return DSL.Program_Type.Noisy;
              default: return DSL.Program_Type.Aid_Quiet;
            }
        }

        /// <summary>
        /// A null value is treated the same as false, so it yields Binaural_Type.No.
        /// </summary>
        private DSL.Binaural_Type GetDSLHearingAidNumber(bool? isBinaural)
        {
            GC.KeepAlive(this);
            return (isBinaural.HasValue) ? isBinaural.Value ? DSL.Binaural_Type.Yes : DSL.Binaural_Type.No : DSL.Binaural_Type.No;
        }

        /// <summary>
        /// The curve type can override the signal: PrescriptivePressCorrectedAddedGain always uses
        /// Speech_Noise. Otherwise MaleSpeech gives Male and any other signal gives Female.
        /// </summary>
        private DSL.Verification_Signal GetVerificationSignal(FittingCurveType curveType, FittingVerificationSignal signal)
        {
            if (signal == FittingVerificationSignal.SpeechNoise ||
                curveType == FittingCurveType.PrescriptivePressCorrectedAddedGain
            )
                return DSL.Verification_Signal.Speech_Noise;
            return signal == FittingVerificationSignal.MaleSpeech ? DSL.Verification_Signal.Male : DSL.Verification_Signal.Female;
        }

        /// <summary>
        /// Large and OpenFit share ACA_5_7. A vent type not listed returns Not_Applicable.
        /// </summary>
        private DSL.Venting_Correction.STD_Venting_Size GetDSLVentSize(HiVentTypes size)
        {
            switch (size)
            {
                case HiVentTypes.Small: 
                    return DSL.Venting_Correction.STD_Venting_Size.ACA_2_2;

                case HiVentTypes.Medium: 
                    return DSL.Venting_Correction.STD_Venting_Size.ACA_3_5;

                case HiVentTypes.Large:
                case HiVentTypes.OpenFit: 
                    return DSL.Venting_Correction.STD_Venting_Size.ACA_5_7;

                case HiVentTypes.Double:
                    return DSL.Venting_Correction.STD_Venting_Size.ACA_7_0;

                case HiVentTypes.Custom: 
                    return DSL.Venting_Correction.STD_Venting_Size.Custom;
            }
            return DSL.Venting_Correction.STD_Venting_Size.Not_Applicable;
        }

        private DSL.Circuit_Type GetDSLCircuitType(HiCircuitType type)
        {
            // Any circuit type other than Analog is treated as Digital.
            return type == HiCircuitType.Analog ? DSL.Circuit_Type.Analog : DSL.Circuit_Type.Digital;
        }

        /// <summary>
        /// Tip and ear-mold inserts both map to Insert_Plastic. An unlisted transducer falls back
        /// to Insert_Foam.
        /// </summary>
        private DSL.Transducer_Type GetDSLTransducerType(FittingTransducer type)
        {
            switch (type)
            {
                case FittingTransducer.Tdh: return DSL.Transducer_Type.Phone_Earphone;
                case FittingTransducer.InsertTip:
                case FittingTransducer.InsertEarMold: return DSL.Transducer_Type.Insert_Plastic;
                case FittingTransducer.InsertFoam: return DSL.Transducer_Type.Insert_Foam;
                case FittingTransducer.Ric10Headphone: return DSL.Transducer_Type.Rded_10;
                case FittingTransducer.FIO: return DSL.Transducer_Type.FIO;
                case FittingTransducer.Ric13Headphone: return DSL.Transducer_Type.Rded_13;
            }
            return DSL.Transducer_Type.Insert_Foam;
        }

        /// <summary>
        /// Any RecdType not listed, like REAR, maps to HA2_Sim_1.
        /// </summary>
        private DSL.Acoustic_Transform_Procedures GetDSLRecdType(RecdType recdType)
        {
            switch (recdType)
            {
                case RecdType.RECD:
                    return DSL.Acoustic_Transform_Procedures.HA_2_Coupler;

                case RecdType.REDD:
                    return DSL.Acoustic_Transform_Procedures.Mag_Diff;

                case RecdType.REAR:
                    return DSL.Acoustic_Transform_Procedures.HA2_Sim_1;

                case RecdType.RECD_TGA2:
                    return DSL.Acoustic_Transform_Procedures.HA2_TGA_2_Coupler;

                default:
                    return DSL.Acoustic_Transform_Procedures.HA2_Sim_1;
            }
        }

        /// <summary>
        /// Months13To15 to Months22To24 return one less than their top month, for example Months16To18
        /// gives 17. All other listed values return their own number.
        /// </summary>
        private ushort GetDSLAge(FittingAge age)
        {
            // Year values are converted to months at twelve per year, so Years3 gives 36 and
            // Years18 gives 216.
            switch (age)
            {
                case FittingAge.Month1: return 1;
                case FittingAge.Months2: return 2;
                case FittingAge.Months3: return 3;
                case FittingAge.Months4: return 4;
                case FittingAge.Months5: return 5;
                case FittingAge.Months6: return 6;
                case FittingAge.Months7: return 7;
                case FittingAge.Months8: return 8;
                case FittingAge.Months9: return 9;
                case FittingAge.Months10: return 10;
                case FittingAge.Months11: return 11;
                case FittingAge.Months12: return 12;
                case FittingAge.Months13To15: return 14;
                case FittingAge.Months16To18: return 17;
                case FittingAge.Months19To21: return 20;
                case FittingAge.Months22To24: return 23;
                case FittingAge.Years3: return 36;
                case FittingAge.Years4: return 48;
                case FittingAge.Years5: return 60;
                case FittingAge.Years6: return 72;
                case FittingAge.Years7: return 84;
                case FittingAge.Years8: return 96;
                case FittingAge.Years9: return 108;
                case FittingAge.Years10: return 120;
                case FittingAge.Years11: return 132;
                case FittingAge.Years12: return 144;
                case FittingAge.Years13: return 156;
                case FittingAge.Years14: return 168;
                case FittingAge.Years15: return 180;
                case FittingAge.Years16: return 192;
                case FittingAge.Years17: return 204;
                case FittingAge.Years18: return 216;
            }
            return 300; // if it is not above, then the age is adult
        }

        /// <summary>
        /// FIO and Ric13Headphone get their own REUG transforms; every other transducer uses the
        /// TDH39 transform.
        /// </summary>
        private DSL.Acoustic_Transform_Procedures GetDSLAcousticTransformREUG(FittingTransducer transducer)
        {
            return transducer == FittingTransducer.FIO ? DSL.Acoustic_Transform_Procedures.FIO_REUG_to_ASPL :
                transducer == FittingTransducer.Ric13Headphone ? DSL.Acoustic_Transform_Procedures.Rded_13_REUG_to_ASPL :
                DSL.Acoustic_Transform_Procedures.TDH39_REUG_to_ASPL;
        }

        private void SetDSLSetup(FittingSettings settings)
        {
            m_settings = settings;
        }

        /// <summary>
        /// The flag is cleared before the new native instance is built. The order of the following
        /// calls matters: the instance is created, then the assessment is defined, then the
        /// transforms are added, and only then are results reported. The result is true only when a
        /// rebuild happened. Both branches report the speech spectrum and the AC/UCL assessment, so
        /// the cached lists are refreshed on every call.
        /// </summary>
        private bool UpdateAssessment()
        {
            if (m_settingsChanged)
            {
                m_settingsChanged = false;
                CreateNewDSLMioInstance();

                DefineAssessment();

                // The RECD transform is defined only when measured RECD points exist. An unlisted
                // RecdType defaults to HA_2_Coupler here.
                if (m_recdPoints != null && m_recdPoints.Count > 0)
                {
                    DSL.Acoustic_Transform_Procedures transform;
                    switch (m_settings.FittingOutputSettings.RecdType)
                    {
                        case RecdType.RECD: transform = DSL.Acoustic_Transform_Procedures.HA_2_Coupler; break;
                        case RecdType.REDD: transform = DSL.Acoustic_Transform_Procedures.Mag_Diff; break;
                        case RecdType.REAR: transform = DSL.Acoustic_Transform_Procedures.HA2_Sim_1; break;
                        case RecdType.RECD_TGA2: transform = DSL.Acoustic_Transform_Procedures.HA2_TGA_2_Coupler; break;
                        default: transform = DSL.Acoustic_Transform_Procedures.HA_2_Coupler; break;
                    }

                    DefineAcousticTransforms(DSL.Acoustic_Transform_Type.Aided_RECD, transform);
                }


                // The REUG transform is defined only when measured REUG points exist. The choice
                // is between two transforms only: FIO or TDH39.
                if (m_reugPoints != null && m_reugPoints.Count > 0)
                {
                    // prepare
                    DSL.Acoustic_Transform_Procedures transform =
                        m_settings.FittingOutputSettings.FittingTransducer == FittingTransducer.FIO
                            ? DSL.Acoustic_Transform_Procedures.FIO_REUG_to_ASPL
                            : DSL.Acoustic_Transform_Procedures.TDH39_REUG_to_ASPL;

                    // AM-REUG
                    DefineAcousticTransforms(DSL.Acoustic_Transform_Type.Unaided_AM_REUG,
                        transform);
                }

                ReportUnamplifiedSpeechSpectrum();
                ReportAcUclAssessment();


                return true;
            }
            ReportUnamplifiedSpeechSpectrum();
            ReportAcUclAssessment();
            return false;
        }

        /// <summary>
        /// Requires m_dslmio to point at a live instance. The int is cast to ushort, so a negative
        /// age or one above 65535 wraps around.
        /// </summary>
        private void SetAge(int age)
        {
            unsafe
            {
                DSL.DSLmio.DSLmio_4_108* api108 = (DSL.DSLmio.DSLmio_4_108*)m_dslmio;
                api108->Setup_Client((ushort)age);
                // Keeps the wrapper reachable until the native call returns, so the finalizer
                // cannot free m_dslmio while Setup_Client is still using it.
                GC.KeepAlive(this);
            }
        }
        #endregion
        //#################################################################################
        // F A C T O R Y   S E T A S  -  S T A R T
        //#################################################################################
        #region IAdaptableHearingAid<FactorySetAsSettings>
        public virtual Earside EarSide
        {
            get { return m_earside; }
            set { m_earside = value; }
        }
        #endregion
        #region IAudiogramHearingAid<FactorySetAsSettings>
        /// <summary>
        /// Replacing the settings marks them changed, so the next UpdateAssessment builds a new
        /// native instance with them.
        /// </summary>
        public virtual FittingSettings PrescriptionSetting { set { m_settings = value; m_settingsChanged = true; } }
        #endregion
        #region IAudiogramHearingAid<SettingsModal>
        public virtual bool UserSettingsAvailible { get { return true; } }

        public virtual bool ShowUserSettings()
        {
            return true;
        }

        /// <summary>
        /// The setter stores the bone-conduction points and marks the settings changed; the getter
        /// returns null whatever was stored.
        /// </summary>
        public virtual IList<GainPoint> BCAudiogram
        {
            get
            {
                return null;
            }
            set
            {
                m_bcPoints = value;
                m_settingsChanged = true;
            }
        }

        public virtual IList<GainPoint> ACAudiogram
        {
            get
            {
                return m_acPoints;
            }
            set
            {
                m_acPoints = value;
                m_settingsChanged = true;
            }
        }

        public virtual IList<GainPoint> UCLAudiogram
        { 
            get
            {
                // Reading UCL first brings the assessment up to date, which may rebuild the native
                // instance.
                UpdateAssessment();
                return m_uclPoints;
            }
            set 
            {
                m_uclPoints = value;
                m_settingsChanged = true;
            }
        }

        public virtual IList<GainPoint> RECDValues
        { 
            get
            {
                return m_recdPoints;
            }
            set
            {
                m_recdPoints = value;
                m_settingsChanged = true;
            }
        }

        public virtual IList<GainPoint> REUGValues
        {
            get
            {
                return m_reugPoints;
            }
            set
            {
                m_reugPoints = value;
                m_settingsChanged = true;
            }
        }


        public virtual IList<GainPoint> REURValues
        {
            get
            {
                return m_reurPoints;
            }
            // Unlike the other measurement setters, this one does not raise m_settingsChanged, so
            // setting REUR values alone triggers no rebuild.
            set
            {
                m_reurPoints = value;
            }
        }

        public virtual IList<GainPoint> PredictedRECDValues
        { 
            get
            {
                // A fresh native instance is created on every read, regardless of
                // m_settingsChanged. The transform is then chosen from RecdType, with unlisted
                // types using HA_2_Coupler.
                CreateNewDSLMioInstance();

                DSL.Acoustic_Transform_Procedures transform;
                switch (m_settings.FittingOutputSettings.RecdType)
                {
                    case RecdType.RECD: transform = DSL.Acoustic_Transform_Procedures.HA_2_Coupler; break;
                    case RecdType.REDD: transform = DSL.Acoustic_Transform_Procedures.Mag_Diff; break;
                    case RecdType.REAR: transform = DSL.Acoustic_Transform_Procedures.HA2_Sim_1; break;
                    case RecdType.RECD_TGA2: transform = DSL.Acoustic_Transform_Procedures.HA2_TGA_2_Coupler; break;
                    default: transform = DSL.Acoustic_Transform_Procedures.HA_2_Coupler; break;
                }
                var result =  ReportPredictedTransforms(DSL.Acoustic_Transform_Type.Aided_RECD,
                    transform);

                // Keeps the wrapper alive until the native report has finished.
                GC.KeepAlive(this);
                return result;
            }
            // ReSharper disable once ValueParameterNotUsed
            set
            {
            }
        }

        public virtual IList<GainPoint> PredictedREUGValues
        {
            get
            {
                // As with PredictedRECDValues, every read creates a new native instance. FIO
                // selects its own transform; every other transducer uses TDH39.
                CreateNewDSLMioInstance();

                DSL.Acoustic_Transform_Procedures transform =
                    m_settings.FittingOutputSettings.FittingTransducer == FittingTransducer.FIO
                        ? DSL.Acoustic_Transform_Procedures.FIO_REUG_to_ASPL
                        : DSL.Acoustic_Transform_Procedures.TDH39_REUG_to_ASPL;

                var result = ReportPredictedTransforms(DSL.Acoustic_Transform_Type.Unaided_AM_REUG,
                    transform);

                GC.KeepAlive(this);
                return result;
            }
            // ReSharper disable once ValueParameterNotUsed
            set
            {
            }
        }
        #endregion
        #region IAudiogramHearingAid
        public virtual bool InputLevelChangable()
        { 
            return true;
        }

        /// <summary>
        /// Used in tests like the live speech and the real ear test. Sets the global
        /// level in the DSL algorithm.
        /// </summary>
        public virtual int InputLevel { set { /*no effect for now*/ } }

        /// <summary>
        /// The input level is clamped before targets are read. Any level below 45 becomes 45. A
        /// level above 84 is lowered to 84 unless the verification signal is SpeechNoise or the
        /// curve is PrescriptivePressCorrectedAddedGain. For example, 30 becomes 45, and 90 with
        /// MaleSpeech on REIG becomes 84. Because of short-circuiting, m_settings is read only when
        /// the level is above 84.
        /// </summary>
        public virtual IList<FittingPoint> GetTargetCurve(FittingCurveType testType, int inputLevel)
        {
            if (inputLevel < 45)
                inputLevel = 45;
            else if (inputLevel > 84 && m_settings.FittingDslSettings.VerificationSignal != FittingVerificationSignal.SpeechNoise)
                inputLevel = (testType == FittingCurveType.PrescriptivePressCorrectedAddedGain) ? inputLevel : 84;

            // The assessment is brought up to date first, so that the targets come from a native
            // instance that matches the current settings.
            UpdateAssessment();
            var points = ReportDSLmioTarget(testType, inputLevel);

            if (points == null)
                return null;

            // For the three UCL curve types, each point gets a band of 15 on either side of its
            // gain. A gain of 100, for instance, gets Min 85 and Max 115.
            if (testType == FittingCurveType.PrescriptivePressUCLInDb ||
                testType == FittingCurveType.PrescriptivePressUCLInSpl ||
                (testType == FittingCurveType.PrescriptivePressUCLPlusInputLevelInSpl))
            {
                foreach (FittingPoint point in points)
                {
                    point.Min = point.Gain - 15;
                    point.Max = point.Gain + 15;
                }
            }
            GC.KeepAlive(this);
            return points;
        }

        public virtual IList<GainPoint> ACAudiogramInSPL
        {
            get
            {
                // This getter runs UpdateAssessment before returning. UCLAudiogramInSPL below does
                // not, so its list reflects only the last update that ran.
                UpdateAssessment();
                return m_acPointsInSPL;
            }
        }

        public virtual IList<GainPoint> UCLAudiogramInSPL
        {
            get
            {
                return m_uclPointsInSPL;
            }
        }
        
        public virtual string ApplicationInstallPath
        {
            set 
            {
                m_applicationPath = value;
            }
        }
        #endregion
        #region IVerificationHearingAid
        /// <summary>
        /// The argument is ignored. The field starts null, and no assessment update runs here.
        /// </summary>
        public virtual IList<GainPoint> SpeechSpectrumAverage(bool unaplified)
        {
            // - always unamplified.
            return m_speechSpectrumAverage;
        }

        /// <summary>
        /// As with SpeechSpectrumAverage, the flag is ignored and the cached list is returned as it
        /// is.
        /// </summary>
        public virtual IList<GainPoint> SpeechSpectrumValleys(bool unaplified)
        {
            // - always unamplified.
            return m_speechSpectrumValleys;
        }

        /// <summary>
        /// As with SpeechSpectrumAverage, the flag is ignored and the cached list is returned as it
        /// is.
        /// </summary>
        public virtual IList<GainPoint> SpeechSpectrumPeaks(bool unaplified)
        {
            // - always unamplified.
            return m_speechSpectrumPeaks;
        }
        #endregion

        #region Destructors
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose (bool disposing)
        {
            // Both branches free the native instance: the native memory must be released whether
            // the call comes from Dispose or from the finalizer.
            if (disposing)
            {
                CleanupSingleDSLMio();
            }
            else
            {
                CleanupSingleDSLMio();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The native memory is already freed at this point, so the finalizer is suppressed to
            // avoid a second cleanup pass.
            GC.SuppressFinalize(this);
            // Keeps the object reachable until disposal completes, so the finalizer cannot start
            // while cleanup is still running.
            GC.KeepAlive(this);
        }

        ~DslWrapper()
        {
            // This runs only when Dispose was never called. It frees the native instance through
            // the same cleanup path.
            Dispose(false);
        }
        #endregion
    }
#pragma warning restore 1591

}
