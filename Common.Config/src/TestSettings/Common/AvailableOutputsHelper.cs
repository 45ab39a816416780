/*
 * Builds the lists of outputs that settings screens offer, read from a hardware device's outputs,
 * with fixed fallback lists when no hardware, device or output list is reachable. Every list
 * property calls GetHardware, which resolves the hardware manager lazily and caches hardware per
 * module. It then filters the device outputs with an output-type predicate and boxes them as
 * objects. AvailableOutputs and TransducerOutputs also drop the speaker output FF when the
 * device's feature control denies the speaker feature. Each getter builds a new list, so the
 * WithUndefined variants can insert into it freely.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Common
{
    public static class AvailableOutputsHelper
    {
        /// <summary>
        /// Resolved on first use and tried again on every call while still null, so a manager that
        /// becomes resolvable later is still found.
        /// </summary>
        private static IHardwareManager m_hwManager;
        /// <summary>
        /// Per-module cache filled by GetHardware; the Undefined case, meaning the active hardware,
        /// is never stored here.
        /// </summary>
        private static readonly Dictionary<ModuleId, IHardware> m_hardware = new Dictionary<ModuleId, IHardware>();

        private static IHardware GetHardware(ModuleId moduleId = ModuleId.Undefined)
        {
            // The requested module is mapped to the module whose hardware it needs; Undefined means
            // the active hardware.
            moduleId = moduleId.HardwareNeeded();

            if (m_hwManager == null)
                m_hwManager = SuiteProps.Resolve<IHardwareManager>();

            // The active hardware is fetched on every call rather than cached.
            if (moduleId == ModuleId.Undefined)
            {
                return m_hwManager?.GetActiveHardware();
            }
            else
            {
                if (m_hardware.TryGetValue(moduleId, out var hardware))
                    return hardware;

                // Once the hardware manager is available, the result is cached even when null, so a
                // module without hardware is not looked up again.
                hardware = m_hwManager?.GetHardware(moduleId, true);
                if (m_hwManager != null)
                    m_hardware[moduleId] = hardware;
                return hardware;
            }
        }

        /// <summary>
        /// Returns the cache dictionary itself, not a copy; entries added or removed through it
        /// change what GetHardware returns for those modules.
        /// </summary>
        public static IDictionary<ModuleId, IHardware> Hardware => m_hardware;

        public static IList<object> AvailableOutputs
        {
            get
            {
                var hw = GetHardware();
                var outputs = hw?.Device?.Outputs?.Cast<object>().ToList();
                // Null means the hardware, its device or its output list was missing; an empty
                // list from the device is returned as it is, without the fallback.
                if (outputs != null)
                {
                    // If the speaker feature is denied then remove speaker as output
                    if (hw?.Device?.GetInterface<IFeatureControl>()?.IsDenied(AudFeature.Speaker) == true)
                    {
                        // Remove drops only the first entry equal to OutputType.FF; for example,
                        // device outputs AC1, FF, External with the speaker denied give AC1,
                        // External.
                        outputs.Remove(OutputType.FF);
                    }
                    
                    return outputs;
                }

                // The fallback is not passed through the speaker check, since there is no device
                // to ask.
                return new List<object> {OutputType.AC1, OutputType.FF, OutputType.External};
            }
        }

        public static IList<object> TransducerOutputs
        {
            get
            {
                // Reads the hardware needed for the Aud module rather than the active hardware
                // that most other lists use.
                var hw = GetHardware(ModuleId.Aud);
                var outputs = hw?.Device?.Outputs?
                    .Where(o => o.IsTransducer())
                    .Cast<object>().ToList();
                if (outputs != null)
                {
                    // If the speaker feature is denied then remove speaker as output
                    if (hw?.Device?.GetInterface<IFeatureControl>()?.IsDenied(AudFeature.Speaker) == true)
                    {
                        outputs.Remove(OutputType.FF);
                    }
                    
                    return outputs;
                }

                return new List<object> {OutputType.AC1, OutputType.FF, OutputType.External};
            }
        }

        public static IList<object> AirOutputs
        {
            get
            {
                var hw = GetHardware();
                var outputs = hw?.Device?.Outputs?
                    .Where(o => o.IsAir())
                    .Cast<object>().ToList();

                return outputs ?? new List<object>{ OutputType.AC1, OutputType.External };
            }
        }

        public static IList<object> FfOutputs
        {
            get
            {
                var hw = GetHardware();
                var outputs = hw?.Device?.Outputs?
                    .Where(o => o.IsFF())
                    .Cast<object>().ToList();

                return outputs ?? new List<object>{ OutputType.External };
            }
        }

        public static IList<object> PlaybackOutputs
        {
            get
            {
                var hw = GetHardware();
                var outputs = hw?.Device?.Outputs?
                    .Where(o => o.IsPlayback())
                    .Cast<object>().ToList();
                if (outputs != null)
                    return outputs;

                return new List<object> {OutputType.AC1, OutputType.External};
            }
        }


        public static IList<object> OutputsWithUndefined
        {
            get
            {
                var outputs = AvailableOutputs;
                // AvailableOutputs returns a fresh list on each read, so inserting here leaves
                // later reads unaffected; AC1, External becomes Undefined, AC1, External.
                outputs.Insert(0, OutputType.Undefined);
                return outputs;
            }
        }

        public static IList<object> TransducerOutputsWithUndefined
        {
            get
            {
                var outputs = TransducerOutputs;
                outputs.Insert(0, OutputType.Undefined);
                return outputs;
            }
        }

        public static IList<object> RecdOutputs
        {
            get
            {
                // Uses the Recd module's hardware and keeps only AC outputs plus External.
                var hw = GetHardware(ModuleId.Recd);
                var outputs = hw?.Device?.Outputs?
                    .Where(o => o.IsAC() || (o == OutputType.External))
                    .Cast<object>().ToList();
                if (outputs != null)
                    return outputs;

                return new List<object> { OutputType.AC1, OutputType.External };
            }
        }

        [Conditional("DEBUG")]
        private static void VerifyOutputs()
        {
        }
    }
}
