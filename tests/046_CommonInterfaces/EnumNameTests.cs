using System;
using System.Linq;
using System.Reflection;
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
            new[] { "Both", "Side" }, new[] { "Restricted", "Lowest" }, new[] { "Developer", "Highest" }
        };

        [Fact]
        public void EachValuePrintsTheNameItWasFirstDeclaredUnder()
        {
            // The Studio turns these names into text: module DLL names, resource keys, journal tags, Noah codes.
            var types = new[]
            {
                typeof(ModuleId), typeof(AccessLevel), typeof(AudStatus), typeof(OutputType), typeof(OutputPinType), typeof(VROAEventType),
                typeof(global::Noah.NoahHelper).Assembly.GetType("Noah.Enums.NoahDataTypeCode", true)
            };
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
