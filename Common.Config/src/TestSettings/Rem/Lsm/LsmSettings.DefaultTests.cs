using System.Linq;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Rem.Lsm
{
    public partial class LsmSettings
    {
        /// <summary>
        /// All tests of the Lsm module, in the order TestId lists them.
        /// </summary>
        private static TestId[] GetDefaultTests()
        {
            return System.Enum.GetValues(typeof(TestId)).Cast<TestId>().Where(t => t.ToModuleId() == ModuleId.Lsm).ToArray();
        }
    }
}
