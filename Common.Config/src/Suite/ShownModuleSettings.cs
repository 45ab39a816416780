using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.Suite
{
    /// <summary>
    /// The modules the suite shows. An empty list means none was chosen yet.
    /// </summary>
    [SettingFlags(SettingFlags.Common)]
    public class ShownModuleSettings : RootSettings
    {
        [DoNotShow]
        public ObservableCollection<ModuleId> ModuleIds { get; set; } = new ObservableCollection<ModuleId>();
    }
}
