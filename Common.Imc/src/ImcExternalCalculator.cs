/*
 * Connects an external IMC target service to the suite's target calculator framework. Register
 * turns an IMC capability request into one calculator per rationale and selects each one for every
 * supported test. Each calculator serves targets only from the static TargetCache. On a cache miss
 * it sends an IMC request and returns null. ProcessImcTargets fills that cache from IMC replies,
 * including curves built from any audiograms, and then notifies the calculator for the ear
 * concerned. Every cache read and write takes a lock on TargetCache.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.SuiteTools;
using Common.TargetCalculator;

namespace Common.Imc
{
    /// <summary>
    /// Serves as the per-rationale factory and holds the capability lists that Register gives it.
    /// GetCalculator lazily creates the per-ear ImcTargetCalculator instances, which read those
    /// lists through their parent.
    /// </summary>
    class ImcExternalTargetCalculator : IExternalTargetCalculator
    {
        /// <summary>
        /// Reads ImcControl.Current on every access, so each use sees whichever instance is current
        /// at that moment.
        /// </summary>
        internal static ImcControl ImcControl => ImcControl.Current;
        /// <summary>
        /// Initialised once per type. It reuses a manager already registered with SuiteProps and
        /// registers a new one only when none resolves, so all rationales share a single manager.
        /// </summary>
        public static TargetCalculatorManager TargetManager { get; } =
            SuiteProps.Resolve<TargetCalculatorManager>() ??
            SuiteProps.Register<TargetCalculatorManager>(new TargetCalculatorManager());

        /// <summary>
        /// Has one slot per ear, indexed by Earside.Index(), so that index must be 0 or 1.
        /// </summary>
        private readonly ImcTargetCalculator[] m_calculators = new ImcTargetCalculator[2];

        /// <summary>
        /// Replaced with a new list on each Register call. Every calculator created in that call
        /// shares this one list instance.
        /// </summary>
        static IList<TestId> m_supportedTests;
        /// <summary>
        /// Keys are friendly rationale name, then ear, then curve type, then input level.
        /// Audiogram-derived curves are always stored at level 0.
        /// </summary>
        internal static readonly Dictionary<string, Dictionary<Earside, Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>>> TargetCache = new Dictionary<string, Dictionary<Earside, Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>>>();
        
        /// <summary>
        /// Matched by substring, so any rationale name containing the known name gets the friendly
        /// name.
        /// </summary>
        static readonly List<(string knownName, string friendlyName)> m_knownNamesMap = new List<(string, string)>
        {
            ("FVM.FittingRationale", "Proprietary Rationale"),
        };
        /// <summary>
        /// Holds pairs of full raw rationale name and friendly name, learned by ToFriendlyName.
        /// FromFriendlyName uses them to turn a friendly name back into the name IMC sent.
        /// </summary>
        static readonly List<(string knownName, string friendlyName)> m_nameMap = new List<(string knownName, string friendlyName)>();

        static string ToFriendlyName(string rationaleName)
        {
            // A default tuple has both fields null, so the null checks below mean no entry
            // matched.
            var pair = m_nameMap.FirstOrDefault(n => rationaleName.Equals(n.knownName, StringComparison.InvariantCultureIgnoreCase));
            if (pair.knownName != null || pair.friendlyName != null)
            {
                return pair.friendlyName;
            }
            // For example, "X.FVM.FittingRationale.2" contains the known name, so it maps to
            // "Proprietary Rationale". The pair is then recorded so the reverse lookup works.
            pair = m_knownNamesMap.FirstOrDefault(n => rationaleName.IndexOf(n.knownName, StringComparison.InvariantCultureIgnoreCase) != -1);
            if (pair.knownName != null || pair.friendlyName != null)
            {
                m_nameMap.Add((rationaleName, pair.friendlyName));
                return pair.friendlyName;
            }
            // Names with no match pass through unchanged, both here and in FromFriendlyName.
            return rationaleName;
        }

        static string FromFriendlyName(string friendlyName)
        {
            // Returns the first recorded raw name for this friendly name. Unknown names come back
            // as given.
            var pair = m_nameMap.FirstOrDefault(n => n.friendlyName.Equals(friendlyName, StringComparison.InvariantCultureIgnoreCase));
            if (pair.knownName != null || pair.friendlyName != null)
            {
                return pair.knownName;
            }
            return friendlyName;
        }

        /// <summary>
        /// Builds the lists of supported tests, curve types and levels from one IMC request. It
        /// then registers a calculator per rationale, all sharing those lists.
        /// </summary>
        public static void Register(ImcRpcExternalPrescriptionRequest request)
        {
            m_supportedTests = new List<TestId>();
            var supportedCurveTypes = new List<FittingCurveType>();
            foreach (var target in request.supportedTargetTypes)
            {
                // Only "InsertionGain" and "REAR" give a test. Any other type string is dropped.
                var testId = TestIdFromImc(target);
                if (testId != TestId.Undefined)
                {
                    m_supportedTests.Add(testId);
                }

            }
            foreach (var test in m_supportedTests)
            {
                var curveTypes = test.ToFittingCurveTypes();
                if (curveTypes != null)
                {
                    supportedCurveTypes.AddRange(curveTypes);
                }
            }
            // These two audiogram-derived curves have no IMC target type. They are added on top of
            // whatever the tests supply, so they are always listed as supported.
            supportedCurveTypes.Add(FittingCurveType.OriginalTargetFirstUnitMeasurement);
            supportedCurveTypes.Add(FittingCurveType.OriginalTargetAllUnitMeasurement);
            var supportedLevels = request.supportedLevels;
            foreach (var rationale in request.supportedRationales)
            {
                var name = ToFriendlyName(rationale);
                var calc = new ImcExternalTargetCalculator
                {
                    Name = name,
                    SupportedTests = m_supportedTests,
                    SupportedCurveTypes = supportedCurveTypes,
                    SupportedLevels = supportedLevels
                };

                // Registered under the friendly name. ProcessImcTargets later looks the calculator
                // up by that same name.
                TargetManager.AddCustomCalculator(name, calc);
                foreach (var test in m_supportedTests)
                {
                    // Runs once per test for each rationale, in the order the rationales arrive.
                    TargetManager.SelectPrescription(test, name);
                }
            }
        }

        public string Name { get; set; }
        public FittingPrescriptionType FittingType { get { return FittingPrescriptionType.CustomDynamic; } }
        public IList<TestId> SupportedTests { get; set; }
        public IList<FittingCurveType> SupportedCurveTypes { get; set; }
        public IList<int> SupportedLevels { get; set; }
        public ITargetCalculator GetCalculator(Earside earside)
        {
            // Creates the calculator for an ear on first request and returns that same instance
            // afterwards.
            return m_calculators[earside.Index()] ??= new ImcTargetCalculator(this) { Name = Name, Earside = earside };
        }

        /// <summary>
        /// Serves one ear of one rationale. It answers from the cache and sends IMC requests on a
        /// miss. Results reach it later through NotifyTargetChange.
        /// </summary>
        class ImcTargetCalculator : CustomTargetCalculator
        {
            ImcExternalTargetCalculator m_parent;
            /// <summary>
            /// The last REUG curve set on this ear. It is forwarded with every IMC request.
            /// </summary>
            IList<GainPoint> m_reug;
            public ImcTargetCalculator(ImcExternalTargetCalculator parent) : base(parent.SupportedCurveTypes)
            {
                m_parent = parent;
            }

            IList<FittingPoint> FindCachedTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
            {
                return ImcExternalTargetCalculator.FindCachedTarget(Name, earside, fittingCurveType, inputLevel);
            }

            /// <summary>
            /// Returns cached points or null. After a null, a later call returns the curve once
            /// ProcessImcTargets has stored it.
            /// </summary>
            public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int requestedLevel)
            {
                IList<FittingPoint> prescribedTarget = null;
                var inputLevel = 0;

                // A level of 0 skips snapping and keeps key 0, which is the key for the
                // audiogram-derived curves. Any other level needs a non-empty SupportedLevels
                // list.
                if (requestedLevel != 0)
                {
                    // Snap the requested level to closest supported level
                    inputLevel = m_parent.SupportedLevels.OrderBy(l => Math.Abs(l - requestedLevel)).First();
                    // With supported levels 50, 65 and 80, a request for 63 snaps to 65 and is
                    // served. A request for 57 snaps to 50, which is 7 away, so it returns null.
                    // On a tie, OrderBy is stable, so the earlier listed level wins.
                    if (Math.Abs(requestedLevel - inputLevel) > 2.5)
                    {
                        return null;
                    }
                }

                switch (fittingCurveType)
                {
                    case FittingCurveType.REIG:
                    case FittingCurveType.REARSpl:
                        prescribedTarget = FindCachedTarget(Earside, fittingCurveType, inputLevel);
                        break;
                    // MCL/UCL curves are never returned from here. The call only makes sure a REAR
                    // request is sent when none is cached yet.
                    case FittingCurveType.OriginalTargetMcl:
                    case FittingCurveType.OriginalTargetUcl:
                        prescribedTarget = FindCachedTarget(Earside, FittingCurveType.REARSpl, inputLevel);
                        if (prescribedTarget == null) // the rear did not exist, request it
                        {
                            RequestTargetFromImc(CurveTypeToImc(FittingCurveType.REARSpl), inputLevel);
                        }
                        return null;
                    case FittingCurveType.OriginalTargetFirstUnitMeasurement:
                    case FittingCurveType.OriginalTargetAllUnitMeasurement:
                        // These curves come only from audiograms, which are stored at level 0.
                        // CurveTypeToImc gives null for them, so a miss sends no request.
                        prescribedTarget = FindCachedTarget(Earside, fittingCurveType, 0);
                        break;
                    case FittingCurveType.Undefined:
                        break;
                }

                // REIG and REAR misses get an IMC request. Every other type just returns null.
                if (prescribedTarget == null)
                {
                    var imcType = CurveTypeToImc(fittingCurveType);
                    if (imcType != null)
                    {
                        RequestTargetFromImc(imcType, inputLevel);
                    }
                    return null;
                }
                return prescribedTarget;
            }

            /// <summary>
            /// Sends the raw rationale name by reversing the friendly name. Each request covers a
            /// single level and a single ear.
            /// </summary>
            void RequestTargetFromImc(string imcTargetType, int inputLevel)
            {
                if (imcTargetType == null) 
                    return;
                var request = new ImcRpcRequestExternalTarget
                {
                    rationale = FromFriendlyName(Name),
                    levels = new[] { inputLevel },
                    sides = new[] { Earside.ToString() },
                    targetType = imcTargetType,
                    reug = m_reug == null ? null : new ImcRpcRemCurve 
                    {
                        points = m_reug.Select(p => new IpcRemPoint { Frequency = p.Frequency, Output = p.Gain }).ToList()
                    }
                };
                request.RequestExternalTarget();
            }
            public override IList<GainPoint> Reug
            {
                get => m_reug;
                set
                {
                    // Ignores an identical reference or an element-wise equal sequence, so
                    // repeated sets of the same curve don't throw away cached REIG.
                    if (m_reug == value || (value != null && m_reug != null && value.SequenceEqual(m_reug)))
                        return;
                    m_reug = value;
                    // Cached REIG was computed with the old REUG, so every level of it is dropped
                    // for this ear. The next REIG request then misses and asks IMC again, sending
                    // the new REUG. Listeners are told only when this ear already had cache
                    // entries.
                    if (RecalculateReig(Name, Earside))
                    { 
                        NotifyTargetChange(new List<FittingCurveType> { FittingCurveType.REIG });
                    }
                }
            }

            internal void NotifyTargetChange(IList<FittingCurveType> changedTargets)
            {
                InvokeTargetsUpdated(Earside, changedTargets);
            }
        }

        /// <summary>
        /// Matching is case-insensitive and mirrors CurveTypeToImc for the two shared types. An
        /// empty or unknown string gives Undefined.
        /// </summary>
        internal static FittingCurveType CurveTypeFromImc(string type)
        {
            if (string.IsNullOrEmpty(type)) return FittingCurveType.Undefined;
            if (type.Equals("InsertionGain", StringComparison.InvariantCultureIgnoreCase))
                return FittingCurveType.REIG;
            if (type.Equals("REAR", StringComparison.InvariantCultureIgnoreCase))
                return FittingCurveType.REARSpl;
            return FittingCurveType.Undefined;
        }

        internal static string CurveTypeToImc(FittingCurveType fittingCurveType)
        {
            switch (fittingCurveType)
            {
                case FittingCurveType.REIG:
                    return "InsertionGain";
                case FittingCurveType.REARSpl:
                    return "REAR";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses Enum.TryParse with its default case-sensitive matching. Anything that fails to
        /// parse becomes Undefined.
        /// </summary>
        internal static Earside EarsideFromImc(string side)
        {
            if (Enum.TryParse(side, out Earside result))
                return result;
            return Earside.Undefined;
        }

        internal static TestId TestIdFromImc(string type)
        {
            if (string.IsNullOrEmpty(type)) return TestId.Undefined;
            if (type.Equals("InsertionGain", StringComparison.InvariantCultureIgnoreCase))
                return TestId.REIG;
            if (type.Equals("REAR", StringComparison.InvariantCultureIgnoreCase))
                return TestId.REAR;
            return TestId.Undefined;
        }

        /// <summary>
        /// Handles an IMC target reply. The rationale, target type and audiograms apply to the
        /// whole reply, while side, level and curve vary per entry. Any invalid side, rationale or
        /// type throws InvalidParams.
        /// </summary>
        public static void ProcessImcTargets(ImcRpcExternalTarget targets)
        {
            foreach (var nTarget in targets.targets)
            {
                if (!Enum.TryParse(nTarget.side, out Earside earside))
                {
                    throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid earside");
                }

                // The calculator comes from the manager by friendly name, so it is the one
                // registered for that rationale.
                var calc = (ImcTargetCalculator)TargetManager.CreateCalculator(ToFriendlyName(targets.rationale), earside);
                if (calc == null)
                {
                    throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid target rationale: " + targets.rationale);
                }

                var changedCurves = new List<FittingCurveType>();
                // EnsureCache takes the same lock again. Monitor locks are re-entrant on the same
                // thread, so this does not block.
                lock (TargetCache) // double lock due to caching
                {
                    if (CurveTypeFromImc(targets.targetType) == FittingCurveType.Undefined)
                    {
                        throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid targetType: " + targets.targetType);
                    }


                    var points = ToFittingPoints(nTarget.curve);
                    // An empty or unusable curve leaves the cache alone, and the entry then
                    // reports no changed curve.
                    if (points?.Any() == true)
                    {
                        var curveType = CurveTypeFromImc(targets.targetType);
                        // Overwrites any curve already stored at this level. The level is cast to
                        // int to form the cache key.
                        EnsureCache(ToFriendlyName(targets.rationale), EarsideFromImc(nTarget.side), curveType)[(int)nTarget.level] = points;
                        changedCurves.Add(curveType);
                    }
                }
                // Runs once per target entry. After the first pass, the cached audiogram curves
                // make the later passes skip them.
                ProcessImcAudiograms(calc, targets, changedCurves);
                // Sends the notification outside the cache lock, even when changedCurves is empty.
                calc.NotifyTargetChange(changedCurves);
            }
        }
        

        /// <summary>
        /// Resamples an IMC curve onto the standard frequencies from 125 to 12500 Hz that lie
        /// inside the curve's range. The input points are taken in order, first to last. The result
        /// can be empty.
        /// </summary>
        private static IList<FittingPoint> ToFittingPoints(ImcRpcRemCurve curve)
        {
            if (curve?.points == null || !curve.points.Any())
            {
                return null;
            }
            var points = curve.points;
            var prescribedTarget = new List<FittingPoint>();
            var minFreq = points.First().Frequency;
            var maxFreq = points.Last().Frequency;
            foreach (var freq in Common.Interfaces.Core.Common.AudConstants.AllFrequencies)
            {
                if (freq >= 125 && freq <= 12500 &&
                    freq >= minFreq && freq <= maxFreq)
                {
                    // Each standard frequency takes its nearest IMC point. The tolerance is
                    // freq/12 in integer division, inclusive below and exclusive above. At 1000 Hz
                    // the tolerance is 83, so 1050 is kept and 1100 is dropped.
                    var point = points.OrderBy(p => Math.Abs(p.Frequency - freq)).First();
                    if ((point.Frequency <= freq && point.Frequency > freq - freq / 12)
                        || (point.Frequency > freq && point.Frequency < freq + freq / 12))
                    {
                        // Keeps the IMC point's own frequency, rounded half away from zero, so
                        // 1012.5 is stored as 1013 and not as 1000.
                        prescribedTarget.Add(new FittingPoint((int)Math.Round(point.Frequency, MidpointRounding.AwayFromZero), point.Output));
                    }
                }
            }
            return prescribedTarget;
        }

        /// <summary>
        /// Turns audiogram thresholds into the two original-target curves for the ear. A curve is
        /// processed only when nothing is cached for it yet, so the first audiogram per ear wins.
        /// </summary>
        private static void ProcessImcAudiograms(ImcTargetCalculator calc, ImcRpcExternalTarget targets, IList<FittingCurveType> changedCurves)
        {
            if (targets.audiograms == null)
            {
                return;
            }

            foreach (var audiogram in targets.audiograms)
            {
                var earside = ImcExternalTargetCalculator.EarsideFromImc(audiogram.side);
                // An audiogram must name a single ear. Anything else throws InvalidParams.
                if (!earside.IsSingleSide())
                {
                    throw new ImcRpcException(ImcRpcErrorCode.InvalidParams, "Invalid earside");
                }

                IList<FittingPoint> points;

                points = ToFittingPoints(audiogram.ac);
                if (points?.Any() == true && 
                    FindCachedTarget(calc.Name, earside, FittingCurveType.OriginalTargetFirstUnitMeasurement, 0) == null)
                {
                    // Writes the HL values into audiometry before MakeSpl. MakeSpl then changes
                    // the same point objects in place, so the cache holds SPL while audiometry
                    // keeps HL.
                    AddHLAudiogram(earside, ThresholdType.Threshold, TransducerType.AC, points);
                    if (audiogram.HLSPLConversion?.points?.Any() == true)
                    {
                        MakeSpl(points, audiogram.HLSPLConversion.points);
                    }

                    lock (ImcExternalTargetCalculator.TargetCache)
                        EnsureCache(ToFriendlyName(targets.rationale), EarsideFromImc(audiogram.side), FittingCurveType.OriginalTargetFirstUnitMeasurement)[0] = points;
                    changedCurves.Add(FittingCurveType.OriginalTargetFirstUnitMeasurement);


                    // Processed only when the AC threshold in the same audiogram was processed.
                    points = ToFittingPoints(audiogram.ucl);
                    if (points?.Any() == true &&
                        FindCachedTarget(calc.Name, earside, FittingCurveType.OriginalTargetAllUnitMeasurement, 0) == null)
                    {
                        AddHLAudiogram(earside, ThresholdType.UCL, TransducerType.AC, points);
                        if (audiogram.HLSPLConversion?.points?.Any() == true)
                        {
                            MakeSpl(points, audiogram.HLSPLConversion.points);
                        }

                        lock (ImcExternalTargetCalculator.TargetCache)
                            EnsureCache(ToFriendlyName(targets.rationale), EarsideFromImc(audiogram.side), FittingCurveType.OriginalTargetAllUnitMeasurement)[0] = points;
                        changedCurves.Add(FittingCurveType.OriginalTargetAllUnitMeasurement);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the ear's current audiometry curve and then locks it read-only. Later calls for
        /// that curve change nothing.
        /// </summary>
        static void AddHLAudiogram(Earside earside, ThresholdType thresholdType, TransducerType transducerType, IList<FittingPoint> points)
        {
            var curve = ImcControl.ImcData.GetCurrentAudiometryCurve(earside, thresholdType, transducerType);
            if (curve.IsReadOnly)
            {
                return;
            }
            curve.Clear();
            foreach (var point in points)
            {
                // Gains are rounded half away from zero, e.g. 12.5 becomes 13, and every point is
                // stored as heard.
                curve.Add(new Common.Data.Aud.Audiometry.AudiometryDataPoint(point.Frequency, (int)Math.Round(point.Gain, MidpointRounding.AwayFromZero), AudStatus.Heard));
            }
            curve.IsReadOnly = true;
            var dataSet = ImcControl.ImcData.GetAudiometryDataSet();
            if (dataSet != null)
            {
                // Clears the data set's new-data flag after the curve is filled from IMC.
                dataSet.HasNewData = false;
            }
        }

        /// <summary>
        /// Converts HL gains to SPL in place by adding the output of the nearest conversion point.
        /// For example, 40 at 1000 Hz with a nearest conversion of 7.5 becomes 47.5.
        /// </summary>
        static void MakeSpl(IList<FittingPoint> points, List<IpcRemPoint> hlToSpl)
        {
            foreach (var point in points)
            {
                var hlToSPlPoint = hlToSpl.OrderBy(p => Math.Abs(point.Frequency - p.Frequency)).First();
                point.Gain += hlToSPlPoint.Output;
            }
        }

        /// <summary>
        /// Creates any missing nested level and returns the live innermost dictionary. Callers
        /// write into that dictionary, so they hold the TargetCache lock while doing so.
        /// </summary>
        static Dictionary<int, IList<FittingPoint>> EnsureCache(string rationale, Earside earside, FittingCurveType targetType)
        {
            lock (TargetCache)
            {
                if (!TargetCache.ContainsKey(rationale))
                {
                    TargetCache[rationale] = new Dictionary<Earside, Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>>();
                }
                if (!TargetCache[rationale].ContainsKey(earside))
                {
                    TargetCache[rationale][earside] = new Dictionary<FittingCurveType, Dictionary<int, IList<FittingPoint>>>();
                }
                if (!TargetCache[rationale][earside].ContainsKey(targetType))
                {
                    TargetCache[rationale][earside][targetType] = new Dictionary<int, IList<FittingPoint>>();
                }

                return TargetCache[rationale][earside][targetType];
            }
        }

        /// <summary>
        /// Returns null for an empty name and for a miss at any nesting level. The lookup never
        /// creates cache entries.
        /// </summary>
        internal static IList<FittingPoint> FindCachedTarget(string rationaleName, Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            lock (TargetCache)
            {
                if (string.IsNullOrEmpty(rationaleName))
                {
                    return null;
                }

                if (!TargetCache.TryGetValue(rationaleName, out var targetsCache))
                {
                    return null;
                }
                if (!targetsCache.TryGetValue(earside, out var earsideCache))
                {
                    return null;
                }
                if (!earsideCache.TryGetValue(fittingCurveType, out var levelCache))
                {
                    return null;
                }
                if (!levelCache.TryGetValue(inputLevel, out var targetPoints))
                {
                    return null;
                }

                return targetPoints;
            }
        }
        /// <summary>
        /// Removes REIG at every input level for this rationale and ear. It returns true whenever
        /// the ear entry exists, even if no REIG was cached.
        /// </summary>
        internal static bool RecalculateReig(string rationaleName, Earside earside)
        {
            lock (TargetCache)
            {
                if (TargetCache.TryGetValue(rationaleName, out var targetsCache) && targetsCache.TryGetValue(earside, out var earsideCache))
                {
                    earsideCache.Remove(FittingCurveType.REIG);
                    return true;
                }
            }
            return false;
        }
    }

    enum ImcRpcErrorCode
    {
        /// <summary>
        /// The positive values are this application's own error codes, kept apart from the negative
        /// standard range below.
        /// </summary>
        InternalServerError = 1,
        VersionUnsupported = 2,

        // Json-rpc standard errors
        ParseError = -32700,
        InvalidRequest = -32600,
        MethodNotFound = -32601,
        InvalidParams = -32602,
        InternalError = -32603
    }

}
