/*
 * Holds per-user view options, including a switch that swaps which ear each graph side shows.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;

namespace Common.Config.TestSettings
{
    /// <summary>
    /// UserSpecific stores this in the current user's folder and reloads it when the user changes.
    /// </summary>
    [UserSpecific]
    [SettingFlags(SettingFlags.Module)]
    public class GeneralSettings : RootSettings
    {
        private bool m_switchDualGraphs = true;
        private Earside m_defaultEarside = Earside.Right;
        private bool m_helpTopmost = true;

        [Group("View_Group")]
        [AvailableValuesList(Earside.Left, Earside.Right)]
        [Label("DefaultEarside_Desc")]
        public Earside DefaultEarside
        {
            get => m_defaultEarside;
            set => SetProperty(value, ref m_defaultEarside);
        }        

        [Group("View_Group")]
        [Label("SwitchDualGraphs_Desc")]
        public bool SwitchDualGraphs
        {
            get => m_switchDualGraphs;
            set => SetProperty(value, ref m_switchDualGraphs);
        }

        /// <summary>
        /// With SwitchDualGraphs on, the left side shows the right ear and the right side shows the
        /// left ear.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        [CloneIgnore]
        public Earside LeftEarside => SwitchDualGraphs ? Earside.Right : Earside.Left;

        [DoNotShow]
        [JsonIgnore]
        [CloneIgnore]
        public Earside RightEarside => SwitchDualGraphs ? Earside.Left : Earside.Right;

        /// <summary>
        /// Side 0 maps to LeftEarside and any other value to RightEarside; for example, with the
        /// default SwitchDualGraphs true, side 0 gives Earside.Right.
        /// </summary>
        public Earside SideToEarside(int side)
        {
            return side == 0 ? LeftEarside : RightEarside;
        }

        [Group("View_Group")]
        [Label("HelpTopmost_Desc")]
        public bool HelpTopmost
        {
            get => m_helpTopmost;
            set => SetProperty(value, ref m_helpTopmost);
        }
    }
}
