/*
 * Computes NAL-NL1 hearing-aid fitting targets for one ear by passing audiogram thresholds,
 * ear-canal corrections and NAL settings to the native NalNl1Imports functions, then turning their
 * 19-band results into FittingPoint lists. CalculateTarget picks a path by curve type. Gain and
 * SPL curves go through GetTarget, which builds 9-frequency threshold arrays, sets up channels and
 * compression thresholds, and loads RECD/REUR into the library before calling the matching target
 * function under a shared static lock. Predicted RECD/REUG, REDD and SPL-converted audiograms have
 * their own shorter paths. Measured RECD/REUG lists, when present, take the place of predicted
 * values in cached 19-band arrays, which are refreshed when the client or hearing-aid settings
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Math;

namespace Common.TargetCalculator
{
   /// <summary>
   /// NAL-NL1 calculator. The curve types passed to the base constructor list the curves it reports
   /// as supported.
   /// </summary>
   internal class NalNl1TargetCalculator : BaseTargetCalculator
   {
      /// <summary>
      /// Thresholds at these four frequencies are passed to EnsureRequiredThresholds. If that
      /// returns null, InitializeArrays fails and GetTarget returns no target.
      /// </summary>
      private static readonly int[] c_RequiredFrequencies = {500, 1000, 2000, 4000};
      /// <summary>
      /// Measured RECD as set through the Recd property. When it is null or empty, predicted RECD
      /// values are used instead.
      /// </summary>
      private IList<GainPoint> m_recd;
      /// <summary>
      /// Measured REUG as set through the Reug property. When it is present, GetTarget flags the
      /// REUR it loads as CLIENT_DATA.
      /// </summary>
      private IList<GainPoint> m_reug;
      /// <summary>
      /// 19-band RECD aligned with m_frequencies19, filled from m_recd or predicted, and passed to
      /// SetRECDindiv.
      /// </summary>
      private double[] m_internalRecd;
      /// <summary>
      /// 19-band REUR aligned with m_frequencies19, filled from m_reug or predicted, and passed to
      /// SetREURindiv.
      /// </summary>
      private double[] m_internalReur;
      /// <summary>
      /// Static, so every instance shares it. The Set… calls and the target call that follows them
      /// run as one locked sequence, and calculators on different threads cannot interleave them.
      /// </summary>
      private static readonly object s_nalLibraryLock = new object();
      /// <summary>
      /// Audiometric frequencies for the 9-element threshold arrays. Index i in those arrays means
      /// m_frequencies9[i]; for example, index 2 is 1000 Hz.
      /// </summary>
      private static readonly short[] m_frequencies9 = {250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000};

      /// <summary>
      /// Band frequencies for every 19-element array exchanged with the library. For example, index
      /// 9 is 1000 Hz.
      /// </summary>
      private static readonly short[] m_frequencies19
         = {125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000};

      /// <summary>
      /// Flag telling the library that individual data is predicted; CLIENT_DATA marks measured
      /// data.
      /// </summary>
      private const int PREDICTED_DATA = 0;
      /// <summary>
      /// Marks a missing value in the input arrays and in library output. Output entries equal to
      /// it are dropped when points are built.
      /// </summary>
      private const int misValue = NalNl1Imports.NO_VALUE;
      private const int CLIENT_DATA = 1;
      private const int NAL1_TARGET_TYPE_REIR = 0;
      private const int NAL1_TARGET_TYPE_REAR = 1;
      /// <summary>
      /// Coupler codes returned by ConvertCouplerType. HA1 is also passed to getMPO.
      /// </summary>
      private const int NAL1_COUPLER_HA1 = 1;
      private const int NAL1_COUPLER_HA2 = 2;

      #region Constructor

      public NalNl1TargetCalculator() : base(new List<FittingCurveType> {
         FittingCurveType.REIG,
         FittingCurveType.REAG,
         FittingCurveType.AidedGainForClientFitting,
         FittingCurveType.REARSpl,
         FittingCurveType.PeakSpl,
         FittingCurveType.LtasSpl,
         FittingCurveType.PredictedRecd,
         FittingCurveType.PredictedReug,
         FittingCurveType.AcInSpl,
         FittingCurveType.UclInSpl,
         FittingCurveType.CouplerGain,
         FittingCurveType.CouplerSpl,
         FittingCurveType.CouplerOSPL90,
         FittingCurveType.Redd
      })
      { }

      #endregion

      public override FittingPrescriptionType FittingType => FittingPrescriptionType.NalNl1;

      /// <summary>
      /// The handler is removed before base.Settings changes and added after it, so it moves to the
      /// NAL settings reachable after the change.
      /// </summary>
      public override ISettings Settings
      {
         get => base.Settings;
         set
         {
            // Returning early on the same value keeps the handler from being subscribed twice.
            if (Settings == value)
               return;

            if (FittingSettings?.FittingNalSettings != null)
               FittingSettings.FittingNalSettings.PropertyChanged -= OnNalSettingsPropertyChanged;

            base.Settings = value;

            if (FittingSettings?.FittingNalSettings != null)
               FittingSettings.FittingNalSettings.PropertyChanged += OnNalSettingsPropertyChanged;
         }
      }

      /// <summary>
      /// A change to any NAL settings property triggers the base settings-changed handling.
      /// </summary>
      private void OnNalSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
      {
         OnSettingsChanged();
      }

      #region Private functions

      /// <summary>
      /// Fills m_internalRecd with the measured RECD, sampled through GetLevel at each of the 19
      /// band frequencies, and reuses the array if it already exists. With no measured data, the
      /// array is replaced by a freshly predicted one.
      /// </summary>
      private void SetInternalRecd()
      {
         if (m_recd != null && m_recd.Any())
         {
            if (m_internalRecd == null)
               m_internalRecd = new double[19];

            for (var i = 0; i < m_internalRecd.Length; i++)
               m_internalRecd[i] = GetLevel(m_recd, IndexToFrequency19(i));
         }
         else
            m_internalRecd = CalcPredictedRecd();
      }

      /// <summary>
      /// Same as SetInternalRecd, but for REUR, sourced from the measured REUG list m_reug.
      /// </summary>
      private void SetInternalReur()
      {
         if (m_reug != null && m_reug.Any())
         {
            if (m_internalReur == null)
               m_internalReur = new double[19];

            for (var i = 0; i < m_internalReur.Length; i++)
               m_internalReur[i] = GetLevel(m_reug, IndexToFrequency19(i));
         }
         else
            m_internalReur = CalcPredictedReur();
      }

      /// <summary>
      /// Asks the library for predicted REUR from age, reference orientation and reference
      /// position. Without FittingSettings, all 19 entries are misValue, so the callers that
      /// convert it produce no points.
      /// </summary>
      private double[] CalcPredictedReur()
      {
         var reur = new double[19];

         if (FittingSettings == null)
         {
            for (var n = 0; n < reur.Length; n++)
               reur[n] = misValue;

            return reur;
         }

         // Age is passed as the packed integer made by ConvertDateOfBirth.
         var ages = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
         var orie = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
         var pos = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);

         NalNl1Imports.GetREURindiv(reur, PREDICTED_DATA, ages, orie, pos);

         return reur;
      }

      /// <summary>
      /// Predicted RECD depends on age and on the hearing-aid type, tubing and vent, unlike
      /// predicted REUR. Without FittingSettings, every band is misValue.
      /// </summary>
      private double[] CalcPredictedRecd()
      {
         var recd = new double[19];
         if (FittingSettings == null)
         {
            for (var n = 0; n < recd.Length; n++)
               recd[n] = misValue;

            return recd;
         }

         var age = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
         var hatype = ConvertAidTypeEnum(HearingAidSettings.HearingAidType);
         // Tubing is used only when the aid type has a tube; otherwise HiTubing.None is passed,
         // which converts to code 7.
         var tube = ConvertTubingEnum(HearingAidSettings.HearingAidType.HaveTube() ? HearingAidSettings.Tubing : HiTubing.None);
         var vent = ConvertVentoutEnum(HearingAidSettings.VentSize);

         NalNl1Imports.GetRECDindiv(recd, PREDICTED_DATA, age, hatype, tube, vent);

         return recd;
      }

      /// <summary>
      /// Keeps only the bands the library filled. It returns null rather than an empty list when
      /// every band is misValue, as happens without FittingSettings.
      /// </summary>
      private IList<FittingPoint> GetPredictedRecd()
      {
         var gainCollection = new List<FittingPoint>();

         var predictedRecd = CalcPredictedRecd();

         for (var i = 0; i < 19; i++)
         {
            if (predictedRecd[i] != misValue)
               gainCollection.Add(new FittingPoint(IndexToFrequency19(i), predictedRecd[i]));
         }

         if (gainCollection.Count == 0)
            return null;

         return gainCollection;
      }

      /// <summary>
      /// Same as GetPredictedRecd, for the predicted REUR curve.
      /// </summary>
      private IList<FittingPoint> GetPredictedReug()
      {
         var gainCollection = new List<FittingPoint>();

         var predictedReur = CalcPredictedReur();

         for (var i = 0; i < 19; i++)
         {
            if (predictedReur[i] != misValue)
               gainCollection.Add(new FittingPoint(IndexToFrequency19(i), predictedReur[i]));
         }

         if (gainCollection.Count == 0)
            return null;

         return gainCollection;
      }

      /// <summary>
      /// Builds one target curve. It converts settings to library codes, fills the threshold
      /// arrays, configures channels and compression, and loads REDD, RECD and REUR. Then it calls
      /// the library function for the curve type and converts the 19 band outputs into points.
      /// </summary>
      private IList<FittingPoint> GetTarget(int inputLevel, FittingCurveType fittingCurveType)
      {
         // Without an audiogram dataset there is no target.
         if (m_dataSet == null)
            return null;

         var gainCollection = new List<FittingPoint>();

         var gain = new double[19];
         double[] min = null;
         double[] max = null;

         // InitializeArrays fills its first argument, here the array named frequency, with
         // air-conduction thresholds. It fills its second, named level, with bone-conduction
         // thresholds that fall back to the air values.
         var frequency = new int[9];
         var level = new int[9];
         var levelOther = new int[9];

         var refOrd = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
         var ReferencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
         var limiting = ConvertLimit(FittingSettings.FittingNalSettings.Limiting);
         var haNumber = ConvertHearingAidNumber(HearingAidSettings.IsBinaural.HasValue && HearingAidSettings.IsBinaural.Value);
         var compressionThresholds = new double[19];
         var isLinear = new bool[19];
         var haType = ConvertAidTypeEnum(HearingAidSettings.HearingAidType);

         var realear_speechBananaCurvesConversion = 0d;
         // Counts channels as crossover frequencies are added below. It stays 1 for a linear
         // circuit.
         var nChannels = 1;

         // Default all channels to linear
         for (var i = 0; i < isLinear.Length; i++)
            isLinear[i] = true;

         if (!InitializeArrays(frequency, level, levelOther))
            return null;

         lock (s_nalLibraryLock)
         {
            // One slot per channel. Element 0 is 0 Hz and the crossovers follow. For example, a
            // non-linear circuit with crossovers at 1000 and 3000 Hz gives {0, 1000, 3000} and
            // nChannels 3.
            var crossover_frequency = new double[HearingAidSettings.CircuitType != HiCircuitType.Linear ? HearingAidSettings.CrossoverFrequencies.Count + 1 : 1];
            crossover_frequency[0] = 0;
            if (HearingAidSettings.CircuitType != HiCircuitType.Linear)
            {
               foreach (var freq in HearingAidSettings.CrossoverFrequencies)
                  crossover_frequency[nChannels++] = freq;
            }

            // The channel count passed to the library is capped at 19.
            NalNl1Imports.setBWC(Math.Min(nChannels, 19), crossover_frequency);

            // Every band starts at the wideband compression threshold from the NAL settings.
            for (var i = 0; i < 19; i++)
            {
               compressionThresholds[i] = FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;
            }

            NalNl1Imports.CompressionThreshold(compressionThresholds, 0, (int)ConvertToTargetType(fittingCurveType), FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold,
               haType, refOrd, ReferencePosition, isLinear);

            // The cached arrays are computed only when still null. Otherwise the values set by the
            // property setters or change handlers are reused.
            if (m_internalRecd == null)
               SetInternalRecd();

            if (m_internalReur == null)
               SetInternalReur();

            // Individual REDD, RECD and REUR are loaded into the library before the target call in
            // the same locked sequence, so the target uses this calculator's data.
            NalNl1Imports.SetREDDindiv(null, PREDICTED_DATA);
            NalNl1Imports.SetRECDindiv(m_internalRecd);
            // REUR is flagged as client data only when a non-empty measured REUG exists; otherwise
            // it is flagged as predicted.
            NalNl1Imports.SetREURindiv(m_internalReur, m_reug != null && m_reug.Any() ? CLIENT_DATA : PREDICTED_DATA, ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth), refOrd, ReferencePosition);

            switch (fittingCurveType)
            {
               case FittingCurveType.REIG:
                  NalNl1Imports.RealEarInsertionGain(gain, frequency, level, inputLevel, limiting, nChannels, refOrd, ReferencePosition, levelOther, haNumber);
                  break;

               case FittingCurveType.REAG:
                  NalNl1Imports.RealEarAidedGain(gain, frequency, level, inputLevel, refOrd, ReferencePosition, limiting, nChannels, levelOther, haNumber, false, NAL1_TARGET_TYPE_REAR);
                  break;

               case FittingCurveType.REARSpl:
                  NalNl1Imports.RealEarAidedGain(gain, frequency, level, inputLevel, refOrd, ReferencePosition, limiting, nChannels, levelOther, haNumber, false, NAL1_TARGET_TYPE_REAR);
                  // REAR SPL is aided gain plus the input level. For example, 20 dB of gain at a
                  // 65 dB input gives a point at 85.
                  realear_speechBananaCurvesConversion = inputLevel;
                  break;

               case FittingCurveType.AidedGainForClientFitting:
               case FittingCurveType.PeakSpl:
               case FittingCurveType.LtasSpl:
               {
                  min = new double[19];
                  max = new double[19];
                  var dim = new double[19]; // Dummy for no 'dim' output value

                  // Speech_o_Gram fills gain together with the max and min arrays, which later
                  // become each point's Max and Min.
                  NalNl1Imports.Speech_o_Gram(gain, max, min, dim, frequency, level, inputLevel, refOrd, ReferencePosition, levelOther, haNumber);

                  if (fittingCurveType == FittingCurveType.PeakSpl)
                     realear_speechBananaCurvesConversion = 10;
                  break;
               }

               case FittingCurveType.AcInSpl:
                  var dummy = new double[19]; // Dummy for no 'min' and 'max' output value
                  // The single dummy array takes the first three outputs, and the fourth output is
                  // written into gain.
                  NalNl1Imports.Speech_o_Gram(dummy, dummy, dummy, gain, frequency, level, inputLevel, refOrd, ReferencePosition, levelOther, haNumber);

                  break;

               // CouplerSpl is the coupler gain too: its caller (HIT's Spl view) adds the input level.
               case FittingCurveType.CouplerSpl:
               case FittingCurveType.CouplerGain:
                  var tube = ConvertTubingEnum(HearingAidSettings.Tubing);
                  var vent = ConvertVentoutEnum(HearingAidSettings.VentSize);
                  // Output coupler code 0 is used when there is no measured REUG; otherwise the
                  // code comes from the configured RECD type.
                  var outType = m_reug == null ? 0 : ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
                  var isIec = new int[19];

                  NalNl1Imports.TccCouplerGain(gain, frequency, level, inputLevel, refOrd, ReferencePosition, limiting, nChannels, ConvertNALTargetType(), haType, levelOther, haNumber, false,
                     PREDICTED_DATA, tube, vent, outType, isIec);
                  break;

               case FittingCurveType.CouplerOSPL90:
                  NalNl1Imports.getMPO(gain, NAL1_COUPLER_HA1, frequency, level, nChannels, limiting); //couplerN irrelevant for output
                  break;

               case FittingCurveType.JustNoticeableDifference:
               case FittingCurveType.PredictedRecd:
               case FittingCurveType.PredictedReug:
               case FittingCurveType.UclInSpl:
                  break;

               default:
                  throw new ArgumentOutOfRangeException("fittingCurveType");
            }
         }

         // Bands the library left as misValue are skipped. Max and Min are set only when both are
         // present, and both are shifted by the same conversion offset as the value.
         for (var i = 0; i < 19; i++)
         {
            if (gain[i] != misValue)
            {
               var targetItem = new FittingPoint(IndexToFrequency19(i), gain[i] + realear_speechBananaCurvesConversion);

               if (max != null && min != null && (max[i] != misValue) && (min[i] != misValue))
               {
                  targetItem.Max = max[i] + realear_speechBananaCurvesConversion;
                  targetItem.Min = min[i] + realear_speechBananaCurvesConversion;
               }

               gainCollection.Add(targetItem);
            }
         }

         return gainCollection;
      }

      /// <summary>
      /// Reads predicted REDD at the nine audiometric frequencies. Every entry is added, including
      /// any misValue ones.
      /// </summary>
      private IList<GainPoint> GetRedd9()
      {
         var nal1Data = new List<GainPoint>();

         var reddNl1 = new double[9];

         NalNl1Imports.GetREDDindiv9(reddNl1, PREDICTED_DATA);

         for (var i = 0; i < 9; i++)
            nal1Data.Add(new GainPoint(IndexToFrequency9(i), reddNl1[i]));

         return nal1Data;
      }

      /// <summary>
      /// Reads predicted REDD for all 19 bands with no misValue filtering, so the list always has
      /// 19 points.
      /// </summary>
      private IList<GainPoint> GetRedd19()
      {
         var nal1Data = new List<GainPoint>();

         var reddNl1 = new double[19];

         NalNl1Imports.GetREDDindiv(reddNl1, PREDICTED_DATA);

         for (var i = 0; i < reddNl1.Length; i++)
            nal1Data.Add(new GainPoint(IndexToFrequency19(i), reddNl1[i]));

         return nal1Data;
      }

      /// <summary>
      /// Converts HL thresholds to SPL by adding the REDD correction, interpolated from the 19 band
      /// values at each threshold frequency. Points below the first band (125 Hz) or above the last
      /// (8000 Hz) are dropped. A null or empty curve gives null.
      /// </summary>
      private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
      {
         if (curveData == null || curveData.Count == 0)
            return null;

         var list = new List<FittingPoint>();
         var redd = GetRedd19();
         if (redd.Count == 0)
            return null;

         var frequencies = redd.Select(p => (double)p.Frequency).ToArray();
         var corrections = redd.Select(p => p.Gain).ToArray();
         var interpolator = new LogInterpolator(frequencies, corrections);
         foreach (var dataPoint in curveData)
         {
            if (dataPoint.Frequency >= redd.First().Frequency && dataPoint.Frequency <= redd.Last().Frequency)
               list.Add(new FittingPoint(dataPoint.Frequency, dataPoint.Level + interpolator[dataPoint.Frequency]));
         }

         return list;
      }

      private IList<FittingPoint> ACAudiogramInSpl()
      {
         // Common air-conduction HL threshold curve for this ear and transducer.
         var curve = m_dataSet?.GetCommonAudiogram(Earside, Transducer, ThresholdType.Threshold, AudioMode.HL);
         return MakeSplAudiogram(curve);
      }

      private IList<FittingPoint> UclAudiogramInSpl()
      {
         // First UCL curve for this ear, whatever its transducer.
         var curve = m_dataSet?.FirstOrDefault(n => n.Earside == Earside && n.ThresholdType == ThresholdType.UCL);
         return MakeSplAudiogram(curve);
      }

      /// <summary>
      /// All three arrays start as misValue. It returns false when there is no dataset or when
      /// EnsureRequiredThresholds returns null. Only points whose status allows fitting and whose
      /// frequency is one of the nine are copied, rounded away from zero (42.5 becomes 43).
      /// </summary>
      private bool InitializeArrays(int[] level, int[] levelBoneOrReuA, int[] levelOther)
      {
         AudiometryCurveData curveOther;

         for (var i = 0; i < 9; i++)
         {
            level[i] = misValue;
            levelBoneOrReuA[i] = misValue;
            if (levelOther != null)
            {
               levelOther[i] = misValue;
            }
         }

         if (m_dataSet == null)
            return false;

         var curveMain = EnsureRequiredThresholds(m_dataSet.GetCommonAudiogram(Earside, Transducer, ThresholdType.Threshold, AudioMode.HL), c_RequiredFrequencies);
         if (curveMain == null)
            return false;

         if (curveMain != null)
         {
            foreach (var dp in curveMain)
            {
               if (dp.Status.CanUseForFitting())
               {
                  var idx = FrequencyToIndex9(dp.Frequency);
                  if (idx != -1)
                  {
                     level[idx] = (int)Math.Round(dp.Level, MidpointRounding.AwayFromZero);
                  }
               }
            }

            if (levelOther != null)
            {
               // The opposite ear's curve is looked up with the main curve's transducer, so both
               // ears use the same transducer type.
               curveOther = m_dataSet.GetCommonAudiogram(Earside.Opposite(), curveMain.TransducerData?.Transducer, ThresholdType.Threshold, AudioMode.HL);
               
               if (curveOther != null)
               {
                  foreach (var dp in curveOther)
                  {
                     if (dp.Status.CanUseForFitting())
                     {
                        var idx = FrequencyToIndex9(dp.Frequency);

                        if (idx != -1)
                        {
                           levelOther[idx] = (int)Math.Round(dp.Level, MidpointRounding.AwayFromZero);
                        }
                     }
                  }
               }
            }
         }

         // Bone-conduction thresholds are read only when the output settings ask for bone.
         if (FittingSettings.FittingOutputSettings.UseBone)
         {
            var curveBoneOrReu = m_dataSet.FirstOrDefault(n => (n.TransducerData?.Transducer?.Type == TransducerType.BC) && n.Earside == Earside && n.ThresholdType == ThresholdType.Threshold);

            if (curveBoneOrReu != null)
            {
               foreach (var dp in curveBoneOrReu)
               {
                  var idx = FrequencyToIndex9(dp.Frequency);

                  if (idx != -1 && dp.Status.CanUseForFitting())
                  {
                     levelBoneOrReuA[idx] = (int)Math.Round(dp.Level, MidpointRounding.AwayFromZero);
                  }
               }
            }
         }

         // Any band without a bone value takes the air value, including misValue where air is
         // missing too. The second array is therefore never emptier than the first.
         for (var i = 0; i < levelBoneOrReuA.Length; i++)
         {
            if (levelBoneOrReuA[i] == misValue)
               levelBoneOrReuA[i] = level[i];
         }
         
         return true;
      }

      /// <summary>
      /// Maps the reference position to the library's integer code. An unknown value throws.
      /// </summary>
      private int ConvertReferencePosition(NalReferencePosition referencePosition)
      {
         switch (referencePosition)
         {
            case NalReferencePosition.HeadSurface:
               return 1;
            case NalReferencePosition.UnditurbedField:
               return 0;
            default:
               throw new ArgumentOutOfRangeException("referencePosition");
         }
      }

      /// <summary>
      /// Maps the reference orientation to the library's integer code. An unknown value throws.
      /// </summary>
      private int ConvertReferenceOrientation(NalReferenceOrientation referenceOrientation)
      {
         switch (referenceOrientation)
         {
            case NalReferenceOrientation.Degree0:
               return 0;
            case NalReferenceOrientation.Degree45:
               return 1;
            default:
               throw new ArgumentOutOfRangeException("referenceOrientation");
         }
      }

      /// <summary>
      /// Groups curve types into the three library target types used for the compression-threshold
      /// call. Any other type throws.
      /// </summary>
      private NalNl1Imports.TARGET_TYPE ConvertToTargetType(FittingCurveType fittingCurveType)
      {
         switch (fittingCurveType)
         {
            case FittingCurveType.REIG:
               return NalNl1Imports.TARGET_TYPE.REIG;
            case FittingCurveType.REAG:
            case FittingCurveType.REARSpl:
            case FittingCurveType.AidedGainForClientFitting:
            case FittingCurveType.PeakSpl:
            case FittingCurveType.LtasSpl:
            case FittingCurveType.AcInSpl:
               return NalNl1Imports.TARGET_TYPE.REAG;
            case FittingCurveType.CouplerGain:
            case FittingCurveType.CouplerSpl:
            case FittingCurveType.CouplerOSPL90:
               return NalNl1Imports.TARGET_TYPE.TWOCCGAIN;
            default:
               throw new ArgumentOutOfRangeException("fittingCurveType");
         }
      }

      /// <summary>
      /// Packs the date as a decimal integer: year × 10000 + month × 100 + day, giving YYYYMMDD
      /// digits.
      /// </summary>
      private int ConvertDateOfBirth(DateTime dateOfBirth)
      {
         return (dateOfBirth.Year * 10000) + (dateOfBirth.Month * 100) + dateOfBirth.Day;
      }

      private int ConvertCouplerType(RecdType type)
      {
         switch (type)
         {
            case RecdType.HA1_Tip:
            case RecdType.HA1_Mold:
               return NAL1_COUPLER_HA1;
            case RecdType.HA2_Tip:
            case RecdType.HA2_Mold:
               return NAL1_COUPLER_HA2;
         }

         // Coupler types not listed here are treated the same as the HA2 coupler.
         return NAL1_COUPLER_HA2;
      }

      /// <summary>
      /// Maps the aid type to the library code. OPEN and BTE share code 0, and CIC and ITE share
      /// code 3.
      /// </summary>
      private int ConvertAidTypeEnum(HiType type)
      {
         switch (type)
         {
            case HiType.OPEN:
               return 0;
            case HiType.BTE:
               return 0;
            case HiType.CUSTOMIZED:
               return 1;
            case HiType.ITC:
               return 2;
            case HiType.CIC:
               return 3;
            case HiType.ITE:
               return 3;
         }

         // Aid types not listed here are given code 0, the same as BTE and OPEN.
         return 0;
      }

      /// <summary>
      /// Tubing lengths map to codes 0–6 in order and None to 7. Any unlisted value gets 0, the
      /// same as 20 mm.
      /// </summary>
      private int ConvertTubingEnum(HiTubing tubing)
      {
         switch (tubing)
         {
            case HiTubing.LENGTH_20_MM:
               return 0;
            case HiTubing.LENGTH_25_MM:
               return 1;
            case HiTubing.LENGTH_30_MM:
               return 2;
            case HiTubing.LENGTH_35_MM:
               return 3;
            case HiTubing.LENGTH_40_MM:
               return 4;
            case HiTubing.LENGTH_50_MM:
               return 5;
            case HiTubing.LENGTH_60_MM:
               return 6;
            case HiTubing.None:
               return 7;
         }

         return 0;
      }

      /// <summary>
      /// Vent sizes map to codes 0–5 from Occluded to Open.
      /// </summary>
      private int ConvertVentoutEnum(HiVentTypes ventout)
      {
         switch (ventout)
         {
            case HiVentTypes.Occluded:
               return 0;
            case HiVentTypes.Mm1:
               return 1;
            case HiVentTypes.Mm2:
               return 2;
            case HiVentTypes.Mm3:
               return 3;
            case HiVentTypes.Mm35:
               return 4;
            case HiVentTypes.Open:
               return 5;
         }

         // Vents not listed here (Tight, Custom) are given code 0, the same as Occluded.
         return 0;
      }

      private int ConvertNALTargetType()
      {
         switch(FittingSettings.FittingNalSettings.CouplerTargetType)
         {
            case NalCouplerTargetType.REIR:
               return 0;

            default:
               // Every coupler target type other than REIR is given code 1.
               return 1;
         }
      }

      private int IndexToFrequency9(int idx)
      {
         return m_frequencies9[idx];
      }

      private int IndexToFrequency19(int idx)
      {
         return m_frequencies19[idx];
      }

      /// <summary>
      /// Returns -1 for a frequency that is not among the nine, for example 750 Hz, so callers skip
      /// that point.
      /// </summary>
      private int FrequencyToIndex9(int freq)
      {
         return Array.FindIndex(m_frequencies9, f => f == freq);
      }

      private int FrequencyToIndex19(int freq)
      {
         return Array.FindIndex(m_frequencies19, f => f == freq);
      }

      /// <summary>
      /// Linear search for the first point with exactly this frequency. Returns -1 when there is
      /// none.
      /// </summary>
      private int FrequencyToIndex(IList<GainPoint> points, int freq)
      {
         for (var i = 0; i < points.Count; i++)
            if (points[i].Frequency == freq)
               return i;
         return -1;
      }

      /// <summary>
      /// Limiting codes 0–2. Unknown values get 0, the same as None.
      /// </summary>
      private int ConvertLimit(NalLimiting limit)
      {
         switch (limit)
         {
            case NalLimiting.None:
               return 0;
            case NalLimiting.WideBand:
               return 1;
            case NalLimiting.MultiChannel:
               return 2;
            default:
               return 0;
         }
      }

      /// <summary>
      /// Binaural gives 1 and monaural 0, passed as the hearing-aid count code.
      /// </summary>
      private int ConvertHearingAidNumber(bool isBinaural)
      {
         return isBinaural ? 1 : 0;
      }

      #endregion

      #region Public methods

      /// <summary>
      /// The setter compares references and refreshes the cached array only for a different list.
      /// Setting null or an empty list reverts to predicted RECD.
      /// </summary>
      public override IList<GainPoint> Recd { get => m_recd; set { if (m_recd != value) { m_recd = value; SetInternalRecd(); } } }

      /// <summary>
      /// The setter works like Recd. A non-empty list also makes GetTarget flag REUR as client
      /// data.
      /// </summary>
      public override IList<GainPoint> Reug { get => m_reug; set { if (m_reug != value) { m_reug = value; SetInternalReur(); } } }

      /// <summary>
      /// Library-computed gain and SPL curves go through GetTarget. Predicted curves, SPL
      /// audiograms and REDD take their own paths. JustNoticeableDifference yields null, and any
      /// other type throws.
      /// </summary>
      public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel)
      {
         switch (fittingCurveType)
         {
            case FittingCurveType.REIG:
            case FittingCurveType.REAG:
            case FittingCurveType.REARSpl:
            case FittingCurveType.AidedGainForClientFitting:
            case FittingCurveType.PeakSpl:
            case FittingCurveType.LtasSpl:
            case FittingCurveType.CouplerGain:
            case FittingCurveType.CouplerSpl:
            case FittingCurveType.CouplerOSPL90:
               return GetTarget(inputLevel, fittingCurveType);
            case FittingCurveType.PredictedRecd:
               // PredictedRecd returns the predicted RECD curve, and AcInSpl returns the
               // air-conduction audiogram converted to SPL.
               return GetPredictedRecd();
            case FittingCurveType.PredictedReug:
               return GetPredictedReug();
            case FittingCurveType.AcInSpl:
               return ACAudiogramInSpl();
            case FittingCurveType.UclInSpl:
               return UclAudiogramInSpl();
            case FittingCurveType.Redd:
               var reddData = GetRedd19();
               if (reddData == null)
               {
                  return null;
               }
               // Each REDD GainPoint becomes a FittingPoint through the conversion defined on
               // those types.
               var convertedToFittingPoint = reddData.Select(p => (FittingPoint)p);
               if (convertedToFittingPoint == null)
               {
                  return null;
               }
               return convertedToFittingPoint.ToList();
            case FittingCurveType.JustNoticeableDifference:
               return null;
            default:
               throw new ArgumentOutOfRangeException("fittingCurveType");
         }
      }
   
     /// <summary>
     /// Does nothing while target updates may not be raised. A null list means the default set,
     /// which leaves out AcInSpl, UclInSpl and Redd.
     /// </summary>
     protected override void UpdateTargets(List<FittingCurveType> changedCurves = null)
      {
         if (!CanInvokeTargetsUpdated)
            return;
         if (changedCurves == null)
         {
            changedCurves = new List<FittingCurveType>
            {
               FittingCurveType.PredictedRecd,
               FittingCurveType.PredictedReug,
               FittingCurveType.REIG,
               FittingCurveType.REAG,
               FittingCurveType.CouplerGain,
               FittingCurveType.CouplerSpl,
               FittingCurveType.CouplerOSPL90,
               FittingCurveType.REARSpl,
               FittingCurveType.AidedGainForClientFitting,
               FittingCurveType.PeakSpl,
               FittingCurveType.LtasSpl
            };
         }
         InvokeTargetsUpdated(Earside, changedCurves);
      }

      /// <summary>
      /// Both cached arrays are recomputed before the base handler runs, because the predicted
      /// values depend on the client's date of birth.
      /// </summary>
      protected override void OnClientChanged()
      {
         SetInternalRecd();
         SetInternalReur();

         base.OnClientChanged();
      }

      /// <summary>
      /// Only predicted data depends on the hearing-aid settings, so the cached arrays are
      /// refreshed only when no measured list is set.
      /// </summary>
      protected override void UpdateHearingAidSetting()
      {
         base.UpdateHearingAidSetting();

         if (m_reug == null)
            SetInternalReur();

         if (m_recd == null)
            SetInternalRecd();
      }

      /// <summary>
      /// Only RECD is refreshed here, because predicted RECD uses aid type, tubing and vent while
      /// predicted REUR does not.
      /// </summary>
      protected override void OnHearingAidSettingsChanged(string propertyName)
      {
         if (m_recd == null)
            SetInternalRecd();

         base.OnHearingAidSettingsChanged(propertyName);
      }

      #endregion

      /// <summary>
      /// Detaches the NAL settings handler so the settings object no longer calls into this
      /// calculator.
      /// </summary>
      public override void Dispose()
      {
         if (FittingSettings?.FittingNalSettings != null)
            FittingSettings.FittingNalSettings.PropertyChanged -= OnNalSettingsPropertyChanged;

         base.Dispose();
      }
   }
}
