/*
 * Screen settings for the VRA test that add a keep-screen-on switch, on by default, to the base
 * screen settings and report changes through SetProperty.
 */
using Common.Config.Attributes;
using Modules.VROAModule.Base;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAScreenSettings : BaseScreenSettings
    {
        private bool m_keepScreenOn = true;

        [Group("VROATestSettings")]
        [Label("VRASettingsKeepScreenOn")]
        public bool KeepScreenOn
        {
            get { return m_keepScreenOn; }
            set { SetProperty(value, ref m_keepScreenOn); }
        }
    }
}
