using System.Linq;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Aud
{
    public partial class AudSettings
    {
        /// <summary>
        /// All tests of the Aud module, in the order TestId lists them.
        /// </summary>
        private static TestId[] GetDefaultTests()
        {
            return System.Enum.GetValues(typeof(TestId)).Cast<TestId>().Where(t => t.ToModuleId() == ModuleId.Aud).ToArray();
        }
    }
}
