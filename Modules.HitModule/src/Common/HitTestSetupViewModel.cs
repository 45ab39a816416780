using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// Setup page of a HIT test entry: the settings of its tests (HIT test or HIT fitting settings).
    /// </summary>
    internal class HitTestSetupViewModel : BaseSetupViewModel
    {
        public HitTestSetupViewModel(HitModuleViewModel hitModuleViewModel, ISettings settings, TestId testId)
            : base(SettingsResources.General_Group, settings, testId)
        {
        }
    }
}
