using System;
using Common.Config.TestSettings;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Common
{
    /// <summary>
    /// Holds the ear side that the modules work on. The general settings, when given, supply the
    /// natural default side and whether the sides are shown swapped; without them the default side
    /// is Right and nothing is swapped.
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
                {
                    return;
                }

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

        public bool EarsidesSwapped => m_generalSettings?.SwitchDualGraphs == true;

        public Earside DefaultEarside => m_generalSettings?.DefaultEarside ?? Earside.Right;

        public Earside SingleEarside => m_earside.IsSingleSide() ? m_earside : DefaultEarside;

        public Earside MakeDefaultEarside()
        {
            Earside = DefaultEarside;
            return m_earside;
        }

        public Earside MakeSingleEarside()
        {
            Earside = SingleEarside.SingleOrDefault(Earside.Right);
            return m_earside;
        }

        /// <summary>
        /// Left goes to Right; Right goes to Both when both sides are offered and allowed, else to
        /// Left; any other side goes to Left.
        /// </summary>
        public Earside Toggle(bool supportDualEarside = false)
        {
            switch (m_earside)
            {
                case Earside.Left:
                    Earside = Earside.Right;
                    break;
                case Earside.Right:
                    Earside = supportDualEarside && !m_isBothDisabled ? Earside.Both : Earside.Left;
                    break;
                default:
                    Earside = Earside.Left;
                    break;
            }

            return m_earside;
        }
    }
}
