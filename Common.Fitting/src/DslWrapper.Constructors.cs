/*
 * Both constructors start with no native DSLmio instance and the change flag set, so the first
 * assessment update builds a fresh one; the first constructor also stores the settings.
 */
using System;
using Common.Config.TestSettings.Rem.Fitting;

namespace Common.Fitting
{
#pragma warning disable 1591
    public partial class DslWrapper : IDisposable
    {
        public unsafe DslWrapper(FittingSettings settings)
        {
            m_settingsChanged = true;
            m_dslmio = null;
            m_settings = settings;
        }

        public unsafe DslWrapper()
        {
            m_settingsChanged = true;
            m_dslmio = null;
        }
    }
#pragma warning restore 1591
}
