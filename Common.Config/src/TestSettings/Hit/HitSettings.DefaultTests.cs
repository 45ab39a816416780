using System.Linq;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Hit
{
    public partial class HitSettings
    {
        /// <summary>
        /// All tests of the Hit module, in the order TestId lists them.
        /// </summary>
        private static TestId[] GetDefaultTests()
        {
            return System.Enum.GetValues(typeof(TestId)).Cast<TestId>().Where(t => t.ToModuleId() == ModuleId.Hit).ToArray();
        }
    }
}
