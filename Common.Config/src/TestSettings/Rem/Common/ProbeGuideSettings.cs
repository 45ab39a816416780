/*
 * Probe guide options for REM: AutoStop, on by default, and AutoSwitchEars, off by default. Both
 * are plain flags set through SetProperty, with no grouping or view attributes.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Rem.Common
{
	public class ProbeGuideSettings : Settings
	{
		#region Fields
		private bool m_autoStop = true;
		private bool m_autoSwitchEars;
		#endregion
		#region Properties
		public bool AutoStop
		{
			get
			{
				return m_autoStop;
			}
			set
			{
				SetProperty(value, ref m_autoStop);
			}
		}

		public bool AutoSwitchEars
		{
			get
			{
				return m_autoSwitchEars;
			}
			set
			{
				SetProperty(value, ref m_autoSwitchEars);
			}
		}

		#endregion Properties
	}
}
