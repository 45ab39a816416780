/*
 * Serial link settings for an impedance instrument: a port name and a baud rate. The port choices
 * come from the AvailableCOMPorts resolver. The baud rate is picked from a fixed list and starts
 * at 115200, the first entry in that list.
 */
using Common.Config.Attributes;
using Common.Config.Helpers;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Impedance
{
	[SettingFlags(ModuleId.Imp, global::Common.Interfaces.Setup.SettingFlags.IncludeLegacy)]
	public class MT10Settings : RootSettings
	{
		#region Fields
		/// <summary>
		/// Null until chosen, because no default port is set.
		/// </summary>
		private string m_portName;
		private int m_baudRate = 115200;
		#endregion Fields

		#region Properties
		[Group("GSI39_Group")]
		[Label("Comport_Desc")]
		[AvailableValuesResolver(null, typeof(AvailableCOMPorts), "Settings.dll", false)]
		[View(ViewType.ComboBox)]
		public string PortName
		{
			get
			{
				return m_portName;
			}
			set
			{
				SetProperty(value, ref m_portName);
			}
		}

		[Group("GSI39_Group")]
		[Label("BaudRate_Desc")]
		[AvailableValuesList(115200, 57600, 38400, 19200, 9600, 4800)]
		[View(ViewType.ComboBox)]
		public int BaudRate
		{
			get
			{
				return m_baudRate;
			}
			set
			{
				SetProperty(value, ref m_baudRate);
			}
		}
		#endregion Properties
	}
}
