/*
 * Settings classes that are always saved. ClientSettings holds a hidden IP address, and
 * ConnectionSettings holds the auto-connect switch and the control port; both ConnectionSettings
 * properties raise change notifications through SetProperty.
 */
using Common.Config;
using Common.Config.Attributes;
using Common.Interfaces.Setup;

namespace SelviTix.VRAClient.ViewModels.Setup
{
	[SettingFlags(SettingFlags.AlwaysSave)]
	public class ClientSettings : RootSettings
	{
		[DoNotShow]
		public string IPAddress { get; set; }
	}

	[SettingFlags(SettingFlags.AlwaysSave)]
	public class ConnectionSettings : RootSettings
	{
		private bool m_autoConnect;

		[Group("Connection")]
		[Label("VRAClientAutoConnect")]
		public bool AutoConnect
		{
			get { return m_autoConnect; }
			set { SetProperty(value, ref m_autoConnect); }
		}

		/// <summary>
		/// Edited as a numeric range from 1025 to 65535 and starting at 39060;
		/// StudioConnectViewModel uses it both to connect and to broadcast-scan for the server.
		/// </summary>
		[Group("Connection")]
		[Label("Control Port Number")]
		[Common.Config.Attributes.View(Common.Config.Attributes.ViewType.NumericRange, 1025, 65535)]
		public int ControlPortNumber
		{
			get { return m_controlPortNumber; }
			set { SetProperty(value, ref m_controlPortNumber); }
		}
		private int m_controlPortNumber = 39060;

	}
}
