/*
 * Computes NAL-NL2 prescription targets for one ear. It turns client, hearing-aid and NAL settings
 * into the integer codes that NalNl2Imports expects, passes in thresholds and RECD/REUR data, and
 * turns the library's 19-slot output arrays into FittingPoint lists. CalculateTarget sends each
 * curve type down one of two paths. Most go to GetTarget, which sets every library parameter under
 * a static lock and then calls the matching target function. The rest go to helpers for predicted
 * RECD/REUR, REDD and SPL audiograms. Measured RECD and REUG lists, or predictions when none are
 * set, are cached as 19-slot arrays. The property setters and the client and hearing-aid change
 * handlers rebuild these caches. A PropertyChanged subscription on the NAL settings follows each
 * Settings assignment and is removed on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Math;

namespace Common.TargetCalculator
{
  /// <summary>
  /// Each instance serves one Earside and Transducer from the base class, and all library work goes
  /// through the static lock below.
  /// </summary>
  internal class NalNl2TargetCalculator : BaseTargetCalculator
  {
    /// <summary>
    /// GetTarget needs usable air thresholds at all four of these frequencies.
    /// </summary>
    private static readonly int[] c_RequiredFrequencies = {500, 1000, 2000, 4000};
    /// <summary>
    /// Nine-frequency grid for the audiogram arrays that InitializeArrays fills and for the
    /// nine-point library calls. FrequencyToIndex9 and IndexToFrequency9 map between a frequency
    /// and its slot here.
    /// </summary>
    private static readonly short[] m_frequencies9 = {250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000};
    /// <summary>
    /// Nineteen-frequency grid for every 19-slot library array. Slot i of an output array belongs
    /// to m_frequencies19[i], so slot 9 is 1000 Hz.
    /// </summary>
    private static readonly short[] m_frequencies19 = {125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000};

    #region Fields
    /// <summary>
    /// Measured REUG as assigned through Reug. A null or empty list means the predicted REUR is
    /// used instead.
    /// </summary>
    private IList<GainPoint> m_reug;
    /// <summary>
    /// Measured RECD as assigned through Recd. A null or empty list means the predicted RECD is
    /// used instead.
    /// </summary>
    private IList<GainPoint> m_recd;
    /// <summary>
    /// RECD handed to the library, one value per m_frequencies19 slot. It comes from m_recd when
    /// that has points and from CalcPredictedRecd otherwise, and stays null until first built.
    /// </summary>
    private double[] m_internalRecd;
    /// <summary>
    /// REUR handed to the library, built the same way from m_reug or CalcPredictedReur.
    /// </summary>
    private double[] m_internalReur;
    /// <summary>
    /// Static, so every calculator instance shares it. GetTarget holds it for the whole run of
    /// library parameter calls and the target call that reads them, so two instances cannot
    /// interleave their setups.
    /// </summary>
    private static readonly object s_libraryLock = new object();
    #endregion

    #region Constants

    /// <summary>
    /// Values for the data-source argument of several library calls. The prediction helpers pass
    /// PREDICTED_DATA, and SetREURindiv receives CLIENT_DATA only when measured REUG points exist.
    /// </summary>
    private const int PREDICTED_DATA = 0;
    private const int CLIENT_DATA = 1;
    /// <summary>
    /// Coupler codes returned by ConvertCouplerType. HA2 is also the fallback for any unlisted
    /// RecdType.
    /// </summary>
    private const int NAL2_COUPLER_HA1 = 0;
    private const int NAL2_COUPLER_HA2 = 1;
    private const int NAL2_TARGET_TYPE_REIR = 0;
    private const int NAL2_TARGET_TYPE_REAR = 1;
    /// <summary>
    /// Earpiece codes returned by ConvertRecdEarpiece. Tip is also the fallback for any unlisted
    /// RecdType.
    /// </summary>
    private const int NAL2_EARPIECE_TIP = 0;
    private const int NAL2_EARPIECE_MOLD = 1;
    #endregion

    #region Constructor
    /// <summary>
    /// Hands the base the fourteen curve types this calculator reports. CalculateTarget handles
    /// each of them: Redd through GetRedd19, the rest through GetTarget or the predicted and SPL
    /// helpers.
    /// </summary>
    public NalNl2TargetCalculator()
      : base(new List<FittingCurveType>(13)
        {
          FittingCurveType.REIG,
          FittingCurveType.REAG,
          FittingCurveType.LtasSpl,
          FittingCurveType.SPECTRUM_NOISE,
          FittingCurveType.REARSpl,
          FittingCurveType.PeakSpl, 
          FittingCurveType.PredictedRecd,
          FittingCurveType.PredictedReug,
          FittingCurveType.AcInSpl,
          FittingCurveType.UclInSpl,
          FittingCurveType.CouplerGain, 
          FittingCurveType.CouplerSpl,
          FittingCurveType.CouplerOSPL90,
          FittingCurveType.Redd
        })
    {
    }
    #endregion

    #region Overrides of BaseTargetCalculator
    public override FittingPrescriptionType FittingType
    {
      get { return FittingPrescriptionType.NalNl2; }
    }

    public override ISettings Settings
    {
      get { return base.Settings; }
      // The handler is removed before base.Settings is replaced and added after it. The detach and
      // the attach therefore each act on FittingSettings as it stands at that moment.
      set
      {
        // Same reference: nothing is resubscribed and the base is not assigned again.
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
    /// Any NAL setting change, whichever property it is, goes through the base settings-changed
    /// path.
    /// </summary>
    private void OnNalSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      OnSettingsChanged();
    }

    /// <summary>
    /// With measured points, samples m_recd at each of the 19 grid frequencies through GetLevel and
    /// reuses the existing array. With m_recd null or empty, replaces the array with a fresh
    /// prediction, which reflects the client and hearing-aid settings at the moment of the call.
    /// </summary>
    private void SetInternalRecd()
    {
      if (m_recd != null && m_recd.Any())
      {
        if (m_internalRecd == null)
          m_internalRecd = new double[19];
        for (var fittingGainPoint = 0; fittingGainPoint < m_internalRecd.Length; fittingGainPoint++)
          m_internalRecd[fittingGainPoint] = GetLevel(m_recd, IndexToFrequency19(fittingGainPoint));
      }
      else
        m_internalRecd = CalcPredictedRecd();
    }

    /// <summary>
    /// Same scheme as SetInternalRecd, for m_reug and the predicted REUR.
    /// </summary>
    private void SetInternalReur()
    {
      if (m_reug != null && m_reug.Any())
      {
        if (m_internalReur == null)
          m_internalReur = new double[19];
        for (var fittingGainPoint = 0; fittingGainPoint < m_internalReur.Length; fittingGainPoint++)
          m_internalReur[fittingGainPoint] = GetLevel(m_reug, IndexToFrequency19(fittingGainPoint));
      }
      else
        m_internalReur = CalcPredictedReur();
    }

    /// <summary>
    /// Asks the library for a 19-slot predicted RECD from date of birth, aid type, depth, tubing,
    /// vent and the coupler taken from RecdType. Without FittingSettings every slot is NO_VALUE
    /// instead.
    /// </summary>
    private  double[] CalcPredictedRecd()
    {
      var recd = new double[19];
      if (FittingSettings == null)
      {
        for (var i = 0; i < recd.Length; i++)
        recd[i] = NalNl2Imports.NO_VALUE;
      }
      else
      {
        var dateOfBirth = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
        var hiType = ConvertAidTypeEnum(HearingAidSettings.HearingAidType);
        var depth = ConvertDepthEnum(HearingAidSettings.FittingDepth);
        // Aid types without a tube are predicted with HiTubing.None, whatever Tubing holds.
        var tubing = ConvertTubingEnum(HearingAidSettings.HearingAidType.HaveTube() ? HearingAidSettings.Tubing : HiTubing.None);
        var ventOut = ConvertVentoutEnum(HearingAidSettings.VentSize);
        var hiMold = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
        NalNl2Imports.GetRECDh_indiv_NL2(recd, PREDICTED_DATA, dateOfBirth, hiType, tubing, ventOut, hiMold, depth);
      }
      return recd;
    }

    /// <summary>
    /// Turns the prediction into points and drops NO_VALUE slots. Returns null rather than an empty
    /// list, which is the result whenever FittingSettings is null.
    /// </summary>
    private IList<FittingPoint> GetPredictedRecd()
    {
      var recd = CalcPredictedRecd();
      var redd = new List<FittingPoint>();
      for (var i = 0; i < recd.Length; i++)
      {
        if (recd[i] != NalNl2Imports.NO_VALUE)
        {
          var gainPoint = new FittingPoint(IndexToFrequency19(i), recd[i]);
          redd.Add(gainPoint);
        }
      }
      if (redd.Count == 0)
        return null;
      return redd;
    }


    /// <summary>
    /// Predicted REUR depends only on date of birth and the reference orientation and position from
    /// the NAL settings. With no FittingSettings every slot is NO_VALUE.
    /// </summary>
    private  double[] CalcPredictedReur()
    {
      var reur = new double[19];
      if (FittingSettings == null)
      {
        for (var i = 0; i < reur.Length; i++)
          reur[i] = NalNl2Imports.NO_VALUE;
      }
      else
      {
        var dateOfBirth = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
        var orientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
        var position = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
        NalNl2Imports.GetREURindiv(reur, PREDICTED_DATA, dateOfBirth, orientation, position);
      }

      return reur;
    }

    /// <summary>
    /// Same filtering as GetPredictedRecd: NO_VALUE slots are dropped and an empty result becomes
    /// null.
    /// </summary>
    private IList<FittingPoint> GetPredictedReur()
    {
      var reur = CalcPredictedReur();
      var redd = new List<FittingPoint>();
      for (var i = 0; i < reur.Length; i++)
      {
        if (reur[i] != NalNl2Imports.NO_VALUE)
        {
          var fittingGainPoint = new FittingPoint(IndexToFrequency19(i), reur[i]);
          redd.Add(fittingGainPoint);
        }
      }
      if (redd.Count == 0)
        return null;
      return redd;
    }

    /// <summary>
    /// Sends the client's age, experience, language and gender to the library. It is called only
    /// inside the lock in GetTarget, ahead of the target calls that use these values.
    /// </summary>
    private  void SetClient()
    {
      NalNl2Imports.SetAdultChild(2, ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth));
      NalNl2Imports.SetExperience(ConvertHearingAidExperience(FittingSettings.FittingClientSettings.HearingAidExperience));  
      NalNl2Imports.SetTonalLanguage(ConvertToLanguage(FittingSettings.FittingClientSettings.LanguageType));
      NalNl2Imports.SetGender(ConvertGender(FittingSettings.FittingClientSettings.Gender)); 
    }


    /// <summary>
    /// Returns null when DataSet is null or InitializeArrays reports missing required thresholds.
    /// Otherwise, under the lock, it sets client, channel, compression, REUR, RECD and REDD data,
    /// converts the audiogram for the transducer and runs the function for fittingCurveType into
    /// redd. Only slots other than NO_VALUE become points, so the list can be shorter than 19 or
    /// empty.
    /// </summary>
    private IList<FittingPoint> GetTarget(int inputLevel, FittingCurveType fittingCurveType)
    {
      if (DataSet == null)
        return null;
      var fittingGainPoints = new List<FittingPoint>();
      var redd = new double[19];
      double[] lowerTarget = null;
      double[] upperTarget = null;

      // InitializeArrays fills reddIn with this ear's air thresholds, reug with bone-conduction
      // thresholds and recd with the opposite ear's air thresholds, all on the nine-frequency
      // grid. The library calls below receive them in those roles.
      var reug = new double[9];
      var recd = new double[9];
      var reddIn = new double[9];

      var target1 = new double[19];
      var target2 = new double[19];
      // Every slot is set to 1 before CompressionThreshold_NL2 receives the array.
      var reug_used = new int[19];

      // Starts at 1 for the leading 0.0 slot and rises once per crossover below.
      var noOfBandwidthCompressors = 1;

      var dateOfBirth = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
      var limit = ConvertLimit(FittingSettings.FittingNalSettings.Limiting);
      var orientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
      var position = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);

      // A null IsBinaural counts as not binaural, giving code 0.
      var numberOfHa = ConvertHearingAidNumber(HearingAidSettings.IsBinaural != null && HearingAidSettings.IsBinaural.Value);
      var hearingInstrumentType = ConvertAidTypeEnum(HearingAidSettings.HearingAidType);
      var tubing = ConvertTubingEnum(HearingAidSettings.Tubing);
      var ventOut = ConvertVentoutEnum(HearingAidSettings.VentSize);
      var earpiece = ConvertRecdEarpiece(FittingSettings.FittingOutputSettings.RecdType);
      var coupler = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
      var depth = ConvertDepthEnum(HearingAidSettings.FittingDepth);

      // Offset added to every output value, including Min and Max. It stays 0 except for REARSpl
      // and PeakSpl.
      double poutTarget = 0;

      for (var fittingGainPoint = 0; fittingGainPoint < reug_used.Length; fittingGainPoint++)
        reug_used[fittingGainPoint] = 1;

      // Fills the three nine-point arrays. A false result, such as a missing required frequency,
      // returns null before any library call.
      if (!InitializeArrays(reddIn, reug, recd))
        return null;

      lock (s_libraryLock)
      {
        // Set all parameters
        SetClient();

        // One slot for the leading 0.0 plus one per crossover. With three crossovers the array has
        // length 4 and noOfBandwidthCompressors ends at 4. For Linear the length is 1 and the
        // count stays 1, which gives a single-channel, linear device.
        var crossoverFrequencies = new double[HearingAidSettings.CircuitType == HiCircuitType.Linear ? 1 :
          HearingAidSettings.CrossoverFrequencies.Count + 1];
        crossoverFrequencies[0] = 0.0;     //  Default for linear gain device
        if (HearingAidSettings.CircuitType != HiCircuitType.Linear)
        {
          foreach (var crossover in HearingAidSettings.CrossoverFrequencies)
            crossoverFrequencies[noOfBandwidthCompressors++] = crossover;
        }
        // The channel count passed to the library is capped at 19.
        NalNl2Imports.setBWC(Math.Min(noOfBandwidthCompressors, 19), crossoverFrequencies);

        // Prepare compression threshold
        for (var targetPoint = 0; targetPoint < target1.Length; targetPoint++)
          target1[targetPoint] = FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;

        // ConvertToTargetType throws for curve types outside the REIG, REAG and coupler groups.
        // This call runs before the switch, so such types end here with
        // ArgumentOutOfRangeException even when the switch lists them.
        NalNl2Imports.CompressionThreshold_NL2(target1, 0, (int)ConvertToTargetType(fittingCurveType),
          FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold, 
          hearingInstrumentType, orientation, position, reug_used);

        NalNl2Imports.SetCompSpeed(ConvertCompressionSpeed(HearingAidSettings.CompressionSpeed));

        // The internal curves are built here only the first time. After that, the property setters
        // and change handlers keep them current.
        if (m_internalRecd == null)
          SetInternalRecd();

        if (m_internalReur == null)
          SetInternalReur();

        // CLIENT_DATA is passed only when a non-empty REUG list is set. Otherwise m_internalReur
        // holds the predicted curve.
        NalNl2Imports.SetREURindiv(m_internalReur, m_reug != null && m_reug.Any() ? CLIENT_DATA : PREDICTED_DATA, 
          dateOfBirth, orientation, position);  // REUR just filled in (either measured or predicted)
        NalNl2Imports.SetRECDh_indiv_NL2(m_internalRecd);  // RECD just filled in (either measured or predicted)

        // The predicted transducer RECD goes into target2 and is stored straight back in the
        // library. It uses the earpiece and coupler codes both derived from RecdType.
        NalNl2Imports.GetRECDt_indiv_NL2(target2, PREDICTED_DATA, dateOfBirth, hearingInstrumentType, tubing, ventOut,
          earpiece, coupler, depth
        );  // Predicted RECD transducer (1/2cc or real ear)
        NalNl2Imports.SetRECDt_indiv_NL2(target2);  // Predicted RECD transducer (1/2cc or real ear)

        // Set custom REDD transform? If not, use age to set age-specific default
        NalNl2Imports.SetREDDindiv(null, 0);

        // Converts reddIn and recd in place for the transducer in use. It must run before the
        // switch, because every target call below takes these converted arrays.
        AdjustAudiogram(reddIn, recd);

        switch (fittingCurveType)
        {
          case FittingCurveType.REIG:
            NalNl2Imports.RealEarInsertionGain_NL2(redd, reddIn, reug, inputLevel, limit,
              noOfBandwidthCompressors, orientation, position, recd, numberOfHa);
            break;
          case FittingCurveType.REAG:
            NalNl2Imports.RealEarAidedGain_NL2(redd, reddIn, reug, inputLevel, limit,
              noOfBandwidthCompressors, orientation, position, recd, numberOfHa);
            break;
          case FittingCurveType.REARSpl:
            NalNl2Imports.RealEarAidedGain_NL2(redd, reddIn, reug, inputLevel, limit,
              noOfBandwidthCompressors, orientation, position, recd, numberOfHa);
            // REARSpl returns the aided gain plus the input level, so the points are output
            // levels. With a 65 dB input and 20 dB gain the point is 85.
            poutTarget = inputLevel;
            break;
          case FittingCurveType.LtasSpl:
          case FittingCurveType.SPECTRUM_NOISE:
          case FittingCurveType.PeakSpl:

            lowerTarget = new double[19];
            upperTarget = new double[19];

            NalNl2Imports.Speech_o_Gram_NL2(redd, upperTarget, lowerTarget, new double[19], reddIn, reug,
              inputLevel, limit, noOfBandwidthCompressors, position, orientation, recd, numberOfHa);
            // Only PeakSpl is raised by a fixed 10 dB. The same offset is applied to
            // the Min and Max bands below.
            if (fittingCurveType == FittingCurveType.PeakSpl)
              poutTarget = 10.0;
            break;
          case FittingCurveType.AcInSpl:
            NalNl2Imports.Speech_o_Gram_NL2(new double[19], new double[19], new double[19], redd, reddIn, reug, 
              inputLevel, limit, noOfBandwidthCompressors, position, orientation, recd, numberOfHa);
            break;
          // CouplerSpl is the coupler gain too: its caller (HIT's Spl view) adds the input level.
          case FittingCurveType.CouplerSpl:
          case FittingCurveType.CouplerGain:
            NalNl2Imports.TccCouplerGain_NL2(
              redd, reddIn, reug, inputLevel, limit, noOfBandwidthCompressors, orientation, position,
              ConvertNALTargetType(), hearingInstrumentType, recd, numberOfHa,
              tubing, ventOut, PREDICTED_DATA, new int[19]);
            break;
          case FittingCurveType.CouplerOSPL90:
            // The OSPL90 call takes no input level, so inputLevel has no effect on this curve.
            NalNl2Imports.getMPO_NL2(redd, 1, reddIn, reug, noOfBandwidthCompressors, limit);
            break;
          case FittingCurveType.Undefined:
          case FittingCurveType.PredictedRecd:
          case FittingCurveType.PredictedReug:
          case FittingCurveType.UclInSpl:
          case FittingCurveType.FREQ_RESPONSE:
            break;
          default:
            throw new ArgumentOutOfRangeException("fittingCurveType");
        }
      }
      // Each slot becomes one point at its grid frequency. For example, PeakSpl with redd 60,
      // upper 70 and lower 45 gives a point of 70 with Max 80 and Min 55.
      for (var resultPoint = 0; resultPoint < 19; resultPoint++)
      {
        if (redd[resultPoint] != NalNl2Imports.NO_VALUE)
        {

          var point = new FittingPoint(IndexToFrequency19(resultPoint), redd[resultPoint] + poutTarget);
          // Only the speech-spectrum cases allocate the bands. A band pair is kept only when both
          // of its slots hold values.
          if (lowerTarget != null && upperTarget != null && lowerTarget[resultPoint] != NalNl2Imports.NO_VALUE && upperTarget[resultPoint] != NalNl2Imports.NO_VALUE)
          {
            point.Max = upperTarget[resultPoint] + poutTarget;
            point.Min = lowerTarget[resultPoint] + poutTarget;
          }
          fittingGainPoints.Add(point);
        }
      }

      return fittingGainPoints;
    }


    /// <summary>
    /// Only NonTonal and Tonal are accepted. Any other language throws, which stops every
    /// GetTarget call.
    /// </summary>
    private int ConvertToLanguage(FittingLanguage languageType)
    {
      switch (languageType)
      {
        case FittingLanguage.NonTonal:
          return 0;
        case FittingLanguage.Tonal:
          return 1;
        default:
          throw new ArgumentException("Cannot be undefined: " + languageType);
      }
    }

    /// <summary>
    /// Predicted REDD on the nine-point grid. Unlike GetPredictedRecd, it keeps NO_VALUE slots and
    /// never returns null.
    /// </summary>
    private IList<GainPoint> GetRedd9()
    {
      var redd = new List<GainPoint>();
      var reddArray = new double[9];
      NalNl2Imports.GetREDDindiv9(reddArray, PREDICTED_DATA);
      for (var i = 0; i < 9; i++)
      {
        var fittingGainPoint = new GainPoint(IndexToFrequency9(i), reddArray[i]);
        redd.Add(fittingGainPoint);
      }
      return redd;
    }

    /// <summary>
    /// Predicted REDD on the 19-point grid. Every slot becomes a point, NO_VALUE ones included, so
    /// the list always has 19 entries.
    /// </summary>
    private IList<GainPoint> GetRedd19()
    {
      var redd = new List<GainPoint>();
      var reddArray = new double[19];
      NalNl2Imports.GetREDDindiv(reddArray, PREDICTED_DATA);  // PREDICTED REDD WITHOUT RI
      for (var i = 0; i < reddArray.Length; i++)
      {
        var fittingGainPoint = new GainPoint(IndexToFrequency19(i), reddArray[i]);
        redd.Add(fittingGainPoint);
      }
      return redd;
    }

    /// <summary>
    /// Shifts both threshold arrays in place by a per-frequency correction that depends on the
    /// output transducer, and clamps each result to the range -10 to 130. NO_VALUE slots are left
    /// alone. Tdh leaves the arrays unchanged, and an unknown transducer throws.
    /// </summary>
    private void AdjustAudiogram(double[] audiogram, double[] audiogram1)
    {
      var dateOfBirth = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
      switch (FittingSettings.FittingOutputSettings.FittingTransducer)
      {
        // Undefined (a first start's settings) is an insert, as the DSL wrapper takes it.
        case Common.Config.TestSettings.Rem.Fitting.Enum.FittingTransducer.Undefined:
        case Common.Config.TestSettings.Rem.Fitting.Enum.FittingTransducer.InsertTip:
        case Common.Config.TestSettings.Rem.Fitting.Enum.FittingTransducer.InsertEarMold:
          {
            var reddClient = new double[9];
            var reddNal = new double[9];
            var loss = new double[9];
            var shift = new double[9];
            
            var hearingInstrumentType = ConvertAidTypeEnum(HearingAidSettings.HearingAidType);
            var tubing = ConvertTubingEnum(HearingAidSettings.Tubing);
            var ventOut = ConvertVentoutEnum(HearingAidSettings.VentSize);
            var depth =ConvertDepthEnum(HearingAidSettings.FittingDepth);
            var earpiece = ConvertRecdEarpiece(FittingSettings.FittingOutputSettings.RecdType);
            var coupler = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
            
            NalNl2Imports.GetRECDt_indiv9_NL2(reddClient, PREDICTED_DATA ,dateOfBirth, 
              hearingInstrumentType, tubing, ventOut, earpiece, coupler, depth);
            // The second curve uses fixed constants in place of the client's date of birth, tubing
            // and vent codes. Only aid type, earpiece, coupler and depth follow the settings.
            NalNl2Imports.GetRECDt_indiv9_NL2(reddNal, PREDICTED_DATA, 99990101, hearingInstrumentType,
              2, 1, earpiece, coupler, depth);
            NalNl2Imports.GetREDDindiv9(loss, PREDICTED_DATA);
            // shift adds loss and the next loop subtracts it again, so the net correction per slot
            // is reddClient minus reddNal. With a threshold of 40, reddClient 12 and reddNal 10,
            // the result is 42.
            for (var fittingGainPoint = 0; fittingGainPoint < 9; fittingGainPoint++)
              shift[fittingGainPoint] = loss[fittingGainPoint] + reddClient[fittingGainPoint] - reddNal[fittingGainPoint];
            // The loop bound is audiogram.Length, so audiogram1 must be at least as long. Clamping
            // turns 125 plus a 7 dB correction into 130.
            for (var fittingGainPoint = 0; fittingGainPoint < audiogram.Length; fittingGainPoint++)
            {
              if (audiogram[fittingGainPoint] != NalNl2Imports.NO_VALUE)
                audiogram[fittingGainPoint] = Math.Max(-10.0,
                  Math.Min(130.0, audiogram[fittingGainPoint] + shift[fittingGainPoint] - loss[fittingGainPoint]));
              if (audiogram1[fittingGainPoint] != NalNl2Imports.NO_VALUE)
                audiogram1[fittingGainPoint] = Math.Max(-10.0,
                  Math.Min(130.0, audiogram1[fittingGainPoint] + shift[fittingGainPoint] - loss[fittingGainPoint]));
            }
            break;
          }

        case Common.Config.TestSettings.Rem.Fitting.Enum.FittingTransducer.Loudspeaker0:
        case Common.Config.TestSettings.Rem.Fitting.Enum.FittingTransducer.Loudspeaker45:
        case Common.Config.TestSettings.Rem.Fitting.Enum.FittingTransducer.Loudspeaker90:
          {
            var reddClient = new double[9];
            var reddNal = new double[9];

            var referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
            var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
            
            // The first call passes a fixed constant as the date of birth with PREDICTED_DATA. The
            // second passes the client's date with CLIENT_DATA.
            NalNl2Imports.GetREURindiv9(reddClient, PREDICTED_DATA, 19700101, referenceOrientation, referencePosition);
            NalNl2Imports.GetREURindiv9(reddNal, CLIENT_DATA, dateOfBirth, referenceOrientation, referencePosition);
            // Correction per slot is reddNal minus reddClient, so 30 + 4 - 1 gives 33, then
            // clamped to the range -10 to 130.
            for (var fittingGainPoint = 0; fittingGainPoint < audiogram.Length; fittingGainPoint++)
            {
              if (audiogram[fittingGainPoint] != NalNl2Imports.NO_VALUE)
                audiogram[fittingGainPoint] = Math.Max(-10.0,
                  Math.Min(130.0, audiogram[fittingGainPoint] + reddNal[fittingGainPoint] - reddClient[fittingGainPoint]));
              if (audiogram1[fittingGainPoint] != NalNl2Imports.NO_VALUE)
                audiogram1[fittingGainPoint] = Math.Max(-10.0,
                    Math.Min(130.0,
                      audiogram1[fittingGainPoint] + reddNal[fittingGainPoint] - reddClient[fittingGainPoint]));
            }
            break;
          }

        // Thresholds from this transducer are passed on unchanged.
        case Common.Config.TestSettings.Rem.Fitting.Enum.FittingTransducer.Tdh:
          break;
        // Any transducer value not listed throws, which ends the GetTarget call.
        default:
          throw new ArgumentOutOfRangeException();
      }
    }


    /// <summary>
    /// REAG, REARSpl and the speech-spectrum curves all map to REAG. Every coupler curve maps to
    /// TWOCCGAIN, and any other value throws.
    /// </summary>
    private NalNl2Imports.TARGET_TYPE ConvertToTargetType(FittingCurveType fittingCurveType)
    {
      switch (fittingCurveType)
      {
        case FittingCurveType.REIG:
          return NalNl2Imports.TARGET_TYPE.REIG;
        case FittingCurveType.REAG:
        case  FittingCurveType.REARSpl:
        case  FittingCurveType.LtasSpl:
        case  FittingCurveType.SPECTRUM_NOISE:
        case  FittingCurveType.PeakSpl:
          return NalNl2Imports.TARGET_TYPE.REAG;
        case  FittingCurveType.CouplerGain:
        case FittingCurveType.CouplerSpl:
        case FittingCurveType.CouplerOSPL90:
          return NalNl2Imports.TARGET_TYPE.TWOCCGAIN;
        default:
          throw new ArgumentOutOfRangeException("fittingCurveType");
      }
    }

    /// <summary>
    /// Unlike most converters here, unlisted values throw instead of falling back to a default.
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
    /// Packs the date into one decimal integer, year times 10000 plus month times 100 plus day, so
    /// month 3 and day 7 add 307. The time of day is ignored.
    /// </summary>
    private int ConvertDateOfBirth(DateTime dateOfBirth)
    {
      return dateOfBirth.Year * 10000 + dateOfBirth.Month * 100 + dateOfBirth.Day;
    }

    /// <summary>
    /// Tip and mold variants of the same coupler get the same code.
    /// </summary>
    private int ConvertCouplerType(RecdType type)
    {
      switch (type)
      {
        case RecdType.HA1_Tip:
        case RecdType.HA1_Mold:
          return NAL2_COUPLER_HA1;
        case RecdType.HA2_Tip:
        case RecdType.HA2_Mold:
          return NAL2_COUPLER_HA2;
      }
      return NAL2_COUPLER_HA2;
    }

    /// <summary>
    /// Only the tip or mold part of RecdType matters here, not the coupler.
    /// </summary>
    private static int ConvertRecdEarpiece(RecdType type)
    {
      switch (type)
      {
        case RecdType.HA1_Tip:
        case RecdType.HA2_Tip:
          return NAL2_EARPIECE_TIP;
        case RecdType.HA2_Mold:
        case RecdType.HA1_Mold:
          return NAL2_EARPIECE_MOLD;
      }
      return NAL2_EARPIECE_TIP;
    }

    /// <summary>
    /// All CIC variants, Undefined and any unlisted value map to 0, so the library receives them as
    /// the same type.
    /// </summary>
    private int ConvertAidTypeEnum(HiType type)
    {
      switch (type)
      {
        case HiType.CIC:
          return 0;
        case HiType.CIC_Deep:
        case HiType.CIC_Shallow:
          return 0;
        case HiType.ITC:
          return 1;
        case HiType.ITE:
          return 2;
        case HiType.BTE:
          return 3;
        case HiType.Undefined:
          return 0;
      }
      return 0;
    }

    /// <summary>
    /// Unlisted depths are sent as Standard (0).
    /// </summary>
    private int ConvertDepthEnum(HiDepth depth)
    {
      switch (depth)
      {
        case HiDepth.Standard:
          return 0;
        case HiDepth.Shallow:
          return 1;
        case HiDepth.Deep:
          return 2;
      }
      return 0;
    }

    /// <summary>
    /// The library codes are not in enum order. For example, Cfa2 maps to 6 and No13 maps to 2.
    /// Keep this mapping in step with the library's tubing table.
    /// </summary>
    private int ConvertTubingEnum(HiTubing tubing)
    {
      // Unlisted values fall back to 0, the code also used for Libby4.
      switch (tubing)
      {
        case HiTubing.Libby4:
          return 0;
        case HiTubing.Libby3:
          return 1;
        case HiTubing.Cfa2:
          return 6;
        case HiTubing.Cfa3:
          return 7;
        case HiTubing.No13:
          return 2;
        case HiTubing.SixC5:
          return 8;
        case HiTubing.SixC10:
          return 9;
        case HiTubing.ThinTube:
          return 3;
        case HiTubing.RITC:
          return 4;
        case HiTubing.None:
          return 5;
      }
      return 0;
    }

    /// <summary>
    /// No HiVentTypes value maps to 5, and vents not listed become closed (0).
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
          return 6;
      }
      return 0;
    }

    /// <summary>
    /// REIR gives 0 and every other coupler target type gives 1, matching NAL2_TARGET_TYPE_REIR and
    /// NAL2_TARGET_TYPE_REAR. Only TccCouplerGain_NL2 receives it.
    /// </summary>
    private int ConvertNALTargetType()
    {
      switch (FittingSettings.FittingNalSettings.CouplerTargetType)
      {
        case NalCouplerTargetType.REIR:
          return 0;
        default:
          return 1;
      }
    }

    /// <summary>
    /// No range check: an index outside 0 to 8 throws IndexOutOfRangeException.
    /// </summary>
    private int IndexToFrequency9(int idx)
    {
      return m_frequencies9[idx];
    }

    /// <summary>
    /// No range check: an index outside 0 to 18 throws IndexOutOfRangeException.
    /// </summary>
    private int IndexToFrequency19(int idx)
    {
      return m_frequencies19[idx];
    }

    /// <summary>
    /// Needs an exact match and returns -1 for a frequency off the grid, such as 750 Hz.
    /// InitializeArrays skips such points.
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
    /// Linear scan that returns the first point with exactly this frequency, or -1.
    /// </summary>
    private int FrequencyToIndex(IList<FittingPoint> points, int freq)
    {
      for (var i = 0; i < points.Count; ++i)
      {
        if (points[i].Frequency == freq)
          return i;
      }
      return -1;
    }

    private int FrequencyToIndex(IList<GainPoint> points, int freq)
    {
      for (var i = 0; i < points.Count; ++i)
      {
        if (points[i].Frequency == freq)
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Unlisted values go to the library as None (0).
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
    /// Binaural gives 1 and monaural gives 0.
    /// </summary>
    private int ConvertHearingAidNumber(bool isBinaural)
    {
      return isBinaural ? 1 : 0;
    }

    private int ConvertGender(Gender gender)
    {
      switch (gender)
      {
        case Gender.Unknown:
          return 0;
        case Gender.Male:
          return 1;
        case Gender.Female:
          return 2;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Years15 to Years18 give 0, and every other age, including unlisted values, gives 1.
    /// </summary>
    private int ConvertClientAgeToType(FittingAge age)
    {
      switch (age)
      {
        case FittingAge.Years15 :
        case FittingAge.Years16 :
        case FittingAge.Years17 :
        case FittingAge.Years18 :
          return 0;
      }
      return 1;
    }

    /// <returns>0 = unexperienced, 1 = experienced</returns>
    private int ConvertHearingAidExperience(HearingAidExperience hearingAidExperience)
    {
      switch (hearingAidExperience)
      {
        case HearingAidExperience.NewUser:
          return 0;
        case HearingAidExperience.Experienced:
          return 1;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Unlisted speeds go to the library as Fast (0).
    /// </summary>
    private int ConvertCompressionSpeed(HiCompressionSpeed compressionSpeed)
    {
      switch (compressionSpeed)
      {
        case HiCompressionSpeed.Fast:
          return 0;
        case HiCompressionSpeed.Dual:
          return 1;
        case HiCompressionSpeed.Slow:
          return 2;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Parse the stored audiogram data set and put it into the corresponding arrays
    /// which will later be fed to the algorithm calculating the targets.
    /// </summary>
    /// <param name="thresholds">The thresholds to process.</param>
    /// <param name="bcThresholds">The bone conduction thresholds to process.</param>
    /// <param name="thresholds1">The thresholds to process for the opposite earside (not required).</param>
    /// <returns>True iff all required points were present. (The other audiogram can never break this.)</returns>
    private bool InitializeArrays(
      double[] thresholds,
      double[] bcThresholds,
      double[] thresholds1)
    {
      // All three arrays are reset to NO_VALUE using the first array's length, so each must hold
      // at least that many slots. A missing data set leaves them all NO_VALUE.
      for (var i = 0; i < thresholds.Length; ++i)
        thresholds[i] = bcThresholds[i] = thresholds1[i] = NalNl2Imports.NO_VALUE;

      if (m_dataSet == null)
        return false;

      // Air thresholds for this ear, transducer and HL mode. A null result from
      // EnsureRequiredThresholds makes the method report false.
      AudiometryCurveData tmpEarSide = EnsureRequiredThresholds(
        m_dataSet.GetCommonAudiogram(Earside, Transducer, ThresholdType.Threshold, AudioMode.HL),
        c_RequiredFrequencies);

      if (tmpEarSide == null)
        return false;

      if (tmpEarSide != null)
      {
        // Get the audiogram to play with...
        foreach (var currentPoint in tmpEarSide)
        {
          // Points whose status rules them out, or whose frequency is off the nine-point grid,
          // keep NO_VALUE.
          if (currentPoint.Status.CanUseForFitting())
          {
            var frequencyIndex = FrequencyToIndex9(currentPoint.Frequency);
            if (frequencyIndex != -1)
              thresholds[frequencyIndex] = currentPoint.Level;
          }
        }
      }

      if (thresholds1 != null)
      {
        // The opposite ear is read with the transducer of this ear's audiogram. A missing opposite
        // audiogram only leaves thresholds1 at NO_VALUE.
        AudiometryCurveData tmpOtherEarSide = m_dataSet.GetCommonAudiogram(Earside.Opposite(), tmpEarSide.TransducerData?.Transducer,
          ThresholdType.Threshold, AudioMode.HL);

        if (tmpOtherEarSide != null)
        {
          foreach (var currentPoint in tmpOtherEarSide)
          {
            if (currentPoint.Status.CanUseForFitting())
            {
              var frequencyIndex = FrequencyToIndex9(currentPoint.Frequency);
              if (frequencyIndex != -1)
                thresholds1[frequencyIndex] = currentPoint.Level;
            }
          }
        }
      }
      // Bone thresholds are used only when UseBone is set and the first matching bone curve has
      // usable points at both 500 and 2000 Hz. Otherwise bcThresholds stays all NO_VALUE.
      if (FittingSettings.FittingOutputSettings.UseBone)
      {
        AudiometryCurveData tmpBoneConduction = m_dataSet.FirstOrDefault(
          n => n.TransducerData?.Transducer?.Type == TransducerType.BC &&
               n.Earside == this.Earside &&
               n.ThresholdType.IsThreshold());
        var points500And2000 = tmpBoneConduction?.Where(p => p.Status.CanUseForFitting());

        if (points500And2000 != null &&
            points500And2000.Any(n => n.Frequency == 500) &&
            points500And2000.Any(n => n.Frequency == 2000))
        {
          foreach (var currentPoint in points500And2000)
          {
            if (currentPoint.Status.CanUseForFitting())
            {
              var frequencyIndex = FrequencyToIndex9(currentPoint.Frequency);
              if (frequencyIndex != -1)
                bcThresholds[frequencyIndex] = currentPoint.Level;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Converts an HL curve to SPL by adding the predicted REDD, interpolated at each point's
    /// frequency. Points below the first or above the last REDD frequency (125 and 8000 Hz) are
    /// dropped. A null or empty curve gives null, and 40 dB HL at 1000 Hz with a REDD of 12 gives
    /// 52.
    /// </summary>
    private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
    {
      if (curveData == null || curveData.Count == 0)
        return null;

      var result = new List<FittingPoint>();
      var redd19 = GetRedd19();
      if (redd19.Count == 0)
        return null;
      var calibration = new LogInterpolator(redd19.Select(p => (double)p.Frequency).ToArray(), redd19.Select(p => p.Gain).ToArray());
      foreach (var p in curveData)
      {
        if (p.Frequency < redd19.First().Frequency)
          continue;
        if (p.Frequency > redd19.Last().Frequency)
          continue;
        result.Add(new FittingPoint(p.Frequency, p.Level + calibration[p.Frequency]));
      }
      return result;
    }

    private IList<FittingPoint> ACAudiogramInSpl()
    {
      // Takes every point of the air audiogram whatever its status, unlike InitializeArrays, which
      // filters on CanUseForFitting.
      return MakeSplAudiogram(m_dataSet?.GetCommonAudiogram(Earside, Transducer, ThresholdType.Threshold, AudioMode.HL));
    }

    private IList<FittingPoint> UclAudiogramInSpl()
    {
      // Uses the first UCL curve for this ear, whatever its transducer.
      return MakeSplAudiogram(m_dataSet?.FirstOrDefault(n => n.Earside == this.Earside && n.ThresholdType == ThresholdType.UCL));
    }
    #endregion

    #region Overrides of BaseTargetCalculator

    /// <summary>
    /// After the base update, only predicted curves are rebuilt. Once a measured list has been
    /// assigned, even an empty one, the internal curve is left as it is.
    /// </summary>
    protected override void UpdateHearingAidSetting()
    {
      base.UpdateHearingAidSetting();
      if (m_reug == null)
        SetInternalReur();
      if (m_recd == null)
        SetInternalRecd();
    }

    #endregion

    #region Imlementation of ITargetCalculator
    /// <summary>
    /// Assigning a new list rebuilds m_internalRecd at once. Null or an empty list switches to the
    /// prediction, and assigning the same reference does nothing.
    /// </summary>
    public override IList<GainPoint> Recd
    {
      get { return m_recd; }
      set
      {
        if (m_recd == value)
          return;
        m_recd = value;
        SetInternalRecd();
      }
    }

    /// <summary>
    /// Same behaviour as Recd, for the REUG list and m_internalReur.
    /// </summary>
    public override IList<GainPoint> Reug
    {
      get { return m_reug; }
      set
      {
        if (m_reug == value)
          return;
        m_reug = value;
        SetInternalReur();
      }
    }

    /// <summary>
    /// Routes each curve type to its producer. Real-ear, speech-spectrum and coupler curves go
    /// through GetTarget with inputLevel, while the predicted, SPL-audiogram and REDD curves ignore
    /// inputLevel.
    /// </summary>
    public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel)
    {
      switch (fittingCurveType)
      {
        case FittingCurveType.REIG:
        case FittingCurveType.REAG :
        case FittingCurveType.REARSpl : 
        case FittingCurveType.LtasSpl : 
        case FittingCurveType.SPECTRUM_NOISE : 
        case FittingCurveType.PeakSpl :
          return GetTarget(inputLevel, fittingCurveType);
        case FittingCurveType.PredictedRecd:
          return GetPredictedRecd();
        case FittingCurveType.PredictedReug:
          return GetPredictedReur();
        case FittingCurveType.AcInSpl:
          return ACAudiogramInSpl();
        case FittingCurveType.UclInSpl:
          return UclAudiogramInSpl();
        case FittingCurveType.CouplerGain:
        case FittingCurveType.CouplerSpl:
          return GetTarget(inputLevel, fittingCurveType);
        case FittingCurveType.CouplerOSPL90:
          return GetTarget(inputLevel, fittingCurveType);
        // Returns the predicted REDD with each GainPoint converted to a FittingPoint, NO_VALUE
        // slots included.
        case FittingCurveType.Redd:
          // The predicted REDD.
          var tmpRedd = GetRedd19();
          if (tmpRedd == null)
            return null;
          var result = tmpRedd.Select(p => (FittingPoint) p);

          return result?.ToList();
        default:
          throw new ArgumentOutOfRangeException("fittingCurveType");
        // Undefined and FREQ_RESPONSE give null, and any other unlisted type throws through
        // default.
        case FittingCurveType.Undefined:
        case FittingCurveType.FREQ_RESPONSE:
          return null;
      }
    }
    #endregion

    #region Overrides of BaseTargetCalculator

    /// <summary>
    /// Does nothing while CanInvokeTargetsUpdated is false. A caller-supplied list is passed on as
    /// it is.
    /// </summary>
    protected override void UpdateTargets(List<FittingCurveType> changedCurves = null)
    {
      if (!CanInvokeTargetsUpdated)
        return;
      // This default list covers only the curves that depend on fitting settings. The SPL
      // audiograms and the REDD are not in it.
      if (changedCurves == null)
        changedCurves = new List<FittingCurveType>(10)
        {
          FittingCurveType.PredictedRecd,
          FittingCurveType.PredictedReug,
          FittingCurveType.REIG,
          FittingCurveType.REAG,
          FittingCurveType.CouplerGain,
          FittingCurveType.CouplerSpl,
          FittingCurveType.CouplerOSPL90,
          FittingCurveType.REARSpl,
          FittingCurveType.LtasSpl,
          FittingCurveType.PeakSpl,
          FittingCurveType.SPECTRUM_NOISE
        };
      InvokeTargetsUpdated(Earside, changedCurves);
    }

    /// <summary>
    /// The predicted RECD depends on hearing-aid settings, so it is rebuilt before the base handler
    /// runs, but only when no measured RECD list is set.
    /// </summary>
    protected override void OnHearingAidSettingsChanged(string propertyName)
    {
      if (m_recd == null)
        SetInternalRecd();
      base.OnHearingAidSettingsChanged(propertyName);
    }

    /// <summary>
    /// Both internal curves are rebuilt before the base handler runs, since the predictions use the
    /// client's date of birth.
    /// </summary>
    protected override void OnClientChanged()
    {
      SetInternalRecd();
      SetInternalReur();
      base.OnClientChanged();
    }

    #endregion

    #region Implementation of IDisposable

    /// <summary>
    /// Detaches from the NAL settings so that the settings object stops calling back into this
    /// instance.
    /// </summary>
    public override void Dispose()
    {
      if (FittingSettings?.FittingNalSettings != null)
        FittingSettings.FittingNalSettings.PropertyChanged -= OnNalSettingsPropertyChanged;
      base.Dispose();
    }
    #endregion
  }
}
