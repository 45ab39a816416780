using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Common.Config.Helpers;
using Common.Config;
using Common.Interfaces.Setup;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;

namespace Common.Config
{
    /// <summary>
    /// base class for common settings like connection params etc.
    /// </summary>
    [JsonObject]
    public class SharedRootSettings : RootSettings
    {
    }
}
