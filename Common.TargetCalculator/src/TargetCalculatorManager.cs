/*
 * Maps prescription names to target calculators and keeps the selected name for four fitting kinds
 * (REIG, REAR, LSM, coupler) in step with FittingSettings. Names resolve through
 * GetFittingPrescriptionType, first against registered plug-in calculators and then against the
 * enum. CreateCalculator then either asks a plug-in or builds a built-in calculator through
 * CreateTargetCalculator. Setting a selected name saves its type to the settings and logs
 * telemetry, and changes made in the settings flow back into the names through the PropertyChanged
 * handler. The constructor publishes the newest instance as Current and registers it in the
 * service provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Common.TargetCalculator
{
    public class TargetCalculatorManager : PropertyChangeHelper
    {
        /// <summary>
        /// Pairs every enum value with its localized display name. It is built once for all
        /// instances and is used to map display names back to types.
        /// </summary>
        private static readonly Dictionary<FittingPrescriptionType, string> m_typeMap;
        /// <summary>
        /// Plug-in calculators keyed by their exact registered name; these names take precedence
        /// over everything else in name lookup.
        /// </summary>
        private readonly Dictionary<string, IExternalTargetCalculator> m_externalCalculators =
            new Dictionary<string, IExternalTargetCalculator>();
        /// <summary>
        /// Selected display names for the four fitting kinds. The constructor fills them straight
        /// from the settings, without saving or raising change notifications.
        /// </summary>
        private string m_reigPrescription;
        private string m_rearPrescription;
        private string m_lsmPrescription;
        private string m_couplerPrescription;

        static TargetCalculatorManager()
        {
            // Covers every declared enum value, so each type has a display name to look up.
            m_typeMap = Enum
                .GetValues(typeof(FittingPrescriptionType))
                .Cast<FittingPrescriptionType>()
                .Select(t => new KeyValuePair<FittingPrescriptionType, string>(t, t.ToLocalString()))
                .ToDictionary(x => x.Key, x => x.Value);
        }
        
        public TargetCalculatorManager()
        {
            // Current always points at the most recently constructed instance.
            Current = this;
            SeldavexServiceProvider.Register<TargetCalculatorManager>(this);
            // Resolve is used here, unlike ResolveOrDefault for telemetry, so the settings manager
            // is expected to be registered before construction.
            FittingSettings = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<FittingSettings>();
            // This subscription lets edits made elsewhere in the settings update the selected
            // names.
            FittingSettings.PropertyChanged += OnFittingSettingsPropertyChanged;
            m_reigPrescription = FittingSettings.ReigFittingPrescriptionType.ToLocalString();
            m_rearPrescription = FittingSettings.RearFittingPrescriptionType.ToLocalString();
            m_lsmPrescription = FittingSettings.LsmFittingPrescriptionType.ToLocalString();
            m_couplerPrescription = FittingSettings.CouplerFittingPrescriptionType.ToLocalString();
            // Telemetry is optional: when no telemetry service resolves, no event is sent.
            TelemetryControl?.Event("Target", "Set", new List<(string, object)>
                {
                    ("REIG", m_reigPrescription),
                    ("REAR", m_rearPrescription),
                    ("LSM", m_lsmPrescription),
                    ("HIT", m_couplerPrescription),
                }
                );
        }

        public static TargetCalculatorManager Current { get; private set; }
        
        public FittingSettings FittingSettings { get; }
        
        public IList<string> GetPrescriptions(TestId testId)
        {
            // Plug-in names are listed first, followed by the test's built-in types as display
            // names.
            var customPrescriptions = m_externalCalculators
                .Where(c => c.Value.SupportedTests.Contains(testId))
                .Select(c => c.Key);
            // A test without built-in types has only the plug-in names.
            var buildInPrescriptions = FittingPrescriptionTypeExtensions.GetPrescriptionTypes(testId, false)?.Select(t => EnumLocalizationConverter.Convert(t, null));
            // The plug-in query is lazy and only runs at ToList, so it reflects the registrations
            // present at call time.
            return customPrescriptions.Concat(buildInPrescriptions ?? Enumerable.Empty<string>()).ToList();
        }

        public ITargetCalculator CreateCalculator(string name, Earside earside)
        {
            // Null, empty or unknown names become Invalid and yield no calculator.
            var type = GetFittingPrescriptionType(name);
            if (type == FittingPrescriptionType.Invalid) return null;
            // A plug-in is used only when the type it reports is custom; a registered name that
            // reports a built-in type falls through and gets a new built-in calculator for that
            // type.
            if (type.IsCustom() && m_externalCalculators.TryGetValue(name, out var external))
                return external?.GetCalculator(earside);

            var result = CreateTargetCalculator(type);
            // An Invalid earside leaves the built-in calculator's own earside as it is.
            if (result != null && earside != Earside.Invalid)
                result.Earside = earside;
            return result;
        }

        public ITargetCalculator CreateCalculator(TestId testId, Earside earside)
        {
            // A test of no fitting kind has no selection, so the name is null and the result is
            // null.
            var selectedPrescription = GetSelectedPrescription(testId);
            return CreateCalculator(selectedPrescription, earside);
        }

        /// <summary>
        /// Lookup order matters: plug-in names win over enum names, which win over display names.
        /// An unmatched name yields Invalid.
        /// </summary>
        public FittingPrescriptionType GetFittingPrescriptionType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return FittingPrescriptionType.Invalid;
            if (m_externalCalculators.TryGetValue(name, out var external))
                return external.FittingType;
            // Enum.TryParse here is case-sensitive, accepts exact enum names and also numeric
            // text; the localized display names are searched only when it fails.
            if (!Enum.TryParse(name, out FittingPrescriptionType result))
                result = m_typeMap.FirstOrDefault(m => m.Value.Equals(name)).Key;
            // Undefined is treated like a failed match, so callers only have to check for Invalid.
            return result == FittingPrescriptionType.Undefined ? FittingPrescriptionType.Invalid : result;
        }

        private void SaveSetting(TestId testId, string name)
        {
            var type = GetFittingPrescriptionType(name);
            // An unresolvable name is not written to the settings, but the telemetry below still
            // records it as given.
            if (type != FittingPrescriptionType.Invalid)
                FittingSettings.SetPrescriptionType(testId, type);
            TelemetryControl?.Event("Target", "Changed", new List<(string, object)>
                {
                    ("TestId", testId),
                    ("Rule", name),
                }
            );
        }

        public string ReigPrescription
        {
            get => m_reigPrescription;
            set
            {
                // The save runs only when SetProperty returns true, so assigning the same name
                // again neither saves nor logs.
                if (SetProperty(value, ref m_reigPrescription))
                    SaveSetting(TestId.ReigConfiguration, m_reigPrescription);
            }
        }

        public string RearPrescription
        {
            get => m_rearPrescription;
            set
            {
                if (SetProperty(value, ref m_rearPrescription))
                    SaveSetting(TestId.RearConfiguration, m_rearPrescription);
            }
        }

        public string LsmPrescription
        {
            get => m_lsmPrescription;
            set
            {
                if (SetProperty(value, ref m_lsmPrescription))
                    SaveSetting(TestId.HeadphoneLsmConfiguration, m_lsmPrescription);
            }
        }

        public string CouplerPrescription
        {
            get => m_couplerPrescription;
            set
            {
                if (SetProperty(value, ref m_couplerPrescription))
                    SaveSetting(TestId.CouplerConfiguration, m_couplerPrescription);
            }
        }

        public string GetSelectedPrescription(TestId testId)
        {
            // The checks run in this order, so a test matching more than one kind gets the first
            // match.
            if (testId.IsFittingREIG())
                return ReigPrescription;
            if (testId.IsFittingREAR())
                return RearPrescription;
            if (testId.IsFittingLSM())
                return LsmPrescription;
            if (testId.IsFittingCoupler())
                return CouplerPrescription;
            // GetFittingPrescriptionType turns this null into Invalid.
            return null;
        }

        public bool SelectPrescription(TestId testId, string name)
        {
            if (testId.IsFittingREIG())
            {
                // This is the static object Equals, so null names compare without throwing; an
                // unchanged name returns false and nothing is saved.
                if (!Equals(ReigPrescription, name))
                {
                    ReigPrescription = name;
                    return true;
                }
            }
            else if (testId.IsFittingREAR())
            {
                if (!Equals(RearPrescription, name))
                {
                    RearPrescription = name;
                    return true;
                }
            }
            else if (testId.IsFittingLSM())
            {
                if (!Equals(LsmPrescription, name))
                {
                    LsmPrescription = name;
                    return true;
                }
            }
            else if (testId.IsFittingCoupler())
            {
                if (!Equals(CouplerPrescription, name))
                {
                    CouplerPrescription = name;
                    return true;
                }
            }
            // Also reached for tests of no fitting kind, where nothing is stored.
            return false;
        }

        public FittingPrescriptionType GetSelectedPrescriptionType(TestId testId)
        {
            return GetFittingPrescriptionType(GetSelectedPrescription(testId));
        }

        public void AddCustomCalculator(string name, IExternalTargetCalculator externalCalculator)
        {
            // The indexer replaces any calculator already registered under the same name instead
            // of throwing.
            m_externalCalculators[name] = externalCalculator;
            TelemetryControl?.Event("Target", "ExternalRegistered", new List<(string, object)>
                {
                    ("Rule", name),
                }
            );
        }

        public bool RemoveCustomCalculator(string name)
        {
            // Returns false when the name was not registered. Selected names that used the plug-in
            // stay as they are and later resolve through the enum or to Invalid.
            return m_externalCalculators.Remove(name);
        }

        /// <summary>
        /// Copies setting changes back into the selected names. A change that the selection
        /// already holds, such as the manager's own save or a plug-in's custom type, leaves the
        /// selected name as it is.
        /// </summary>
        private void OnFittingSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(FittingSettings.ReigFittingPrescriptionType):
                    // Comparing types rather than names keeps a plug-in's name selected when its
                    // type matches. If the setter's own save raises this event again, the types
                    // then match, so the name is not set a second time.
                    if (GetSelectedPrescriptionType(TestId.REIG) != FittingSettings.ReigFittingPrescriptionType)
                        ReigPrescription = FittingSettings.ReigFittingPrescriptionType.ToLocalString();
                    break;
                case nameof(FittingSettings.RearFittingPrescriptionType):
                    if (GetSelectedPrescriptionType(TestId.REAR) != FittingSettings.RearFittingPrescriptionType)
                        RearPrescription = FittingSettings.RearFittingPrescriptionType.ToLocalString();
                    break;
                case nameof(FittingSettings.LsmFittingPrescriptionType):
                    if (GetSelectedPrescriptionType(TestId.LiveSpeechMap) != FittingSettings.LsmFittingPrescriptionType)
                        LsmPrescription = FittingSettings.LsmFittingPrescriptionType.ToLocalString();
                    break;
                case nameof(FittingSettings.CouplerFittingPrescriptionType):
                    if (GetSelectedPrescriptionType(TestId.HitFitting) != FittingSettings.CouplerFittingPrescriptionType)
                        CouplerPrescription = FittingSettings.CouplerFittingPrescriptionType.ToLocalString();
                    break;
            }
        }

        public static ITargetCalculator CreateTargetCalculator(FittingPrescriptionType prescriptionType)
        {
            // Each call returns a new instance, so calculators are not shared between callers.
            switch (prescriptionType)
            {
                case FittingPrescriptionType.MSS:
                    return new MssTargetCalculator();
                case FittingPrescriptionType.Berger:
                    return new BergerTargetCalculator();
                case FittingPrescriptionType.Dsl:
                    return new DslTargetCalculator();
                case FittingPrescriptionType.HalfGain:
                    return new HalfGainTargetCalculator();
                case FittingPrescriptionType.NalNl1:
                    return new NalNl1TargetCalculator();
                case FittingPrescriptionType.NalR:
                    return new NalRTargetCalculator();
                case FittingPrescriptionType.NalRp:
                    return new NalRpTargetCalculator();
                case FittingPrescriptionType.Pogo1:
                    return new Pogo1TargetCalculator();
                case FittingPrescriptionType.Pogo2:
                    return new Pogo2TargetCalculator();
                case FittingPrescriptionType.ThirdGain:
                    return new ThirdGainTargetCalculator();
                case FittingPrescriptionType.NalNl2:
                    return new NalNl2TargetCalculator();
                // These kinds share one calculator class, which takes the type as a constructor
                // argument.
                case FittingPrescriptionType.Audiogram:
                case FittingPrescriptionType.LeftRight:
                case FittingPrescriptionType.RightLeft:
                case FittingPrescriptionType.BinauralMean:
                case FittingPrescriptionType.BinauralWorst:
                case FittingPrescriptionType.BinauralBetter:
                    return new AudiogramTargetCalculator(prescriptionType);
                // Marker and empty values have no calculator and return null.
                case FittingPrescriptionType.Invalid:
                case FittingPrescriptionType.None:
                case FittingPrescriptionType.CustomStart:
                case FittingPrescriptionType.CustomEnd:
                    return null;
                default:
                    // Any value not listed above, such as Undefined, throws instead of returning
                    // null.
                    throw new ArgumentOutOfRangeException($"Invalid {nameof(FittingPrescriptionType)}: {prescriptionType}");
            }
        }

        /// <summary>
        /// Resolved on every access, so a telemetry service registered after construction is still
        /// used; it is null when none is registered.
        /// </summary>
        private ITelemetryControl TelemetryControl => SeldavexServiceProvider.ResolveOrDefault<ITelemetryControl>();
    }
}
