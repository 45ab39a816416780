/*
 * Reflection test that each value of the listed enums prints, through ToString, the name of the
 * first field declared with that value. Aliases that share a value are allowed only as the pairs
 * in the synonym table. The test collects one message for each value that prints another name, so
 * a single failure lists every offender.
 */
using System;
using System.Linq;
using System.Reflection;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Modules.VROA.VROAWrapper;
using Xunit;

namespace Tests.CommonInterfaces
{
    public class EnumNameTests
    {
        // Values that the first commit itself declares under two names; either may print.
        private static readonly string[][] FirstCommitSynonyms =
        {
            new[] { "Both", "Side" }, new[] { "Restricted", "Lowest" }, new[] { "Developer", "Highest" },
            new[] { "CustomNoise10", "CustomNoiseLast" }, new[] { "CustomSpeech10", "CustomSpeechLast" }
        };

        /// <summary>
        /// NoahDataTypeCode is found by name in the assembly that holds NoahHelper; the true
        /// argument makes a missing type throw instead of returning null.
        /// </summary>
        [Fact]
        public void EachValuePrintsTheNameItWasFirstDeclaredUnder()
        {
            // The Studio turns these names into text: module DLL names, resource keys, stored test names,
            // journal tags, Noah codes.
            var types = new[]
            {
                typeof(ModuleId), typeof(AccessLevel), typeof(AudStatus), typeof(OutputType), typeof(OutputPinType), typeof(VROAEventType),
                typeof(SignalType), typeof(CustomSignalType), typeof(TestId), typeof(TransducerType),
                typeof(Common.Interfaces.Playlists.SpeechMaterialType), typeof(Common.Interfaces.Targets.FittingCurveType),
                typeof(global::Noah.NoahHelper).Assembly.GetType("Noah.Enums.NoahDataTypeCode", true),
                typeof(FittingAge), typeof(RecdType), typeof(NalLimiting), typeof(FittingVerificationSignal), typeof(ScreenSide), typeof(SymbolKey),
                typeof(EnvSensorType), typeof(Common.SuiteTools.JsonTools.Flags)
            };
            // Public static fields are an enum's members; grouping them by value as Int64 gathers
            // aliases, and the first field of each group is the one expected to print. For
            // example, if Both and Side share a value, ToString may print either, and the synonym
            // pair lets that pass.
            var wrong = from type in types
                        from first in type.GetFields(BindingFlags.Public | BindingFlags.Static)
                            .GroupBy(f => Convert.ToInt64(f.GetValue(null))).Select(g => g.First())
                        let printed = first.GetValue(null).ToString()
                        where printed != first.Name && !FirstCommitSynonyms.Any(s => s.Contains(printed) && s.Contains(first.Name))
                        select $"{type.Name}.{first.Name} prints {printed}";
            Assert.Empty(wrong);
        }
    }
}
