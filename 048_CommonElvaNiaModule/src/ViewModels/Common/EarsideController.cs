using System;
using Common.Config.TestSettings;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Common
{
    /// <summary>
    /// The earside of the suite or of one module. The default earside is the one of the general
    /// settings (right without settings); the earsides count as swapped while the settings switch
    /// the dual graphs.
    /// </summary>
    public class EarsideController : PropertyChangeHelper, IEarsideController
    {
        private readonly GeneralSettings m_generalSettings;
        private Earside m_earside;
        private bool m_supportDualEarside;
        private bool m_isBothDisabled;

        public EarsideController(GeneralSettings generalSettings, Earside earside)
        {
            m_generalSettings = generalSettings;
            m_earside = earside;
        }

        public event Action<bool, Earside> EarsideChanging;

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (value == m_earside)
                    return;
                EarsideChanging?.Invoke(EarsidesSwapped, value);
                m_earside = value;
                OnPropertyChanged();
            }
        }

        public bool SupportDualEarside
        {
            get => m_supportDualEarside;
            set => SetProperty(value, ref m_supportDualEarside);
        }

        public bool IsBothDisabled
        {
            get => m_isBothDisabled;
            set => SetProperty(value, ref m_isBothDisabled);
        }

        public bool EarsidesSwapped => m_generalSettings?.SwitchDualGraphs ?? false;

        public Earside DefaultEarside => m_generalSettings?.DefaultEarside ?? Earside.Right;

        public Earside SingleEarside => m_earside.IsSingleSide() ? m_earside : DefaultEarside.SingleOrDefault(Earside.Right);

        public Earside MakeDefaultEarside() => Earside = DefaultEarside;

        public Earside MakeSingleEarside() => Earside = SingleEarside;

        /// <summary>
        /// Left, right, and both only when asked for, supported and not disabled.
        /// </summary>
        public Earside Toggle(bool supportDualEarside = false)
        {
            var includeBoth = supportDualEarside && m_supportDualEarside && !m_isBothDisabled;
            return Earside = m_earside switch
            {
                Earside.Left => Earside.Right,
                Earside.Right when includeBoth => Earside.Both,
                _ => Earside.Left
            };
        }
    }
}
