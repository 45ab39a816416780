/*
 * Probe monitor settings for REM: an on/off switch, off by default, and a level starting at 70. No
 * attribute limits the level's range, so any int is accepted.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Rem.Common
{
	public class ProbeMonitorSettings : Settings
	{
		#region Fields
		private bool m_isEnabled;
		private int m_level = 70;
		#endregion

		#region Properties
		public bool IsEnabled
		{
			get
			{
				return m_isEnabled;
			}
			set
			{
				SetProperty(value, ref m_isEnabled);
			}
		}

		public int Level
		{
			get
			{
				return m_level;
			}
			set
			{
				SetProperty(value, ref m_level);
			}
		}


		#endregion Properties
	}
}
