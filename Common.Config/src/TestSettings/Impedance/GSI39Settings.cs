/*
 * Holds the serial-port options of a middle-ear device: port name, baud rate, parity and XOn/XOff
 * flow control. Each property reads its backing field and routes writes through the base
 * SetProperty, while the attributes place all four in GSI39_Group and supply the choices offered
 * to the user.
 */
using Common.Config.Attributes;
using Common.Config.Helpers;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Impedance
{
	/// <summary>
	/// Serial-port options for a GSI39 device under the middle-ear module.
	/// </summary>
	[SettingFlags(ModuleId.Imp, global::Common.Interfaces.Setup.SettingFlags.IncludeLegacy)]
	public class GSI39Settings : RootSettings
	{
		#region Fields
		/// <summary>
		/// Starts as null, so no port is set until one is picked from the names resolved by
		/// AvailableCOMPorts.
		/// </summary>
		private string m_portName;
		/// <summary>
		/// Defaults to 115200 baud, 8 data bits and no parity, with XOn/XOff off.
		/// </summary>
		private int m_baudRate = 115200;
		private Parity m_parity = Parity.Eight_Bits_No_Parity;
		private bool m_xOn_xOff;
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

		/// <summary>
		/// The default of 115200 is the first of the six listed rates.
		/// </summary>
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

		/// <summary>
		/// Choices are limited to the four listed modes, and unlike the port and baud rate no
		/// combo-box view is requested here.
		/// </summary>
		[Group("GSI39_Group")]
		[Label("Parity_Desc")]
		[AvailableValuesList(Parity.Eight_Bits_No_Parity, Parity.Seven_Bits_Eveb_Parity, Parity.Seven_Bits_Odd_Parity, Parity.Seven_Bits_SPC_Parity)]
		public Parity Parity
		{
			get
			{
				return m_parity;
			}
			set
			{
				SetProperty(value, ref m_parity);
			}
		}

		[Group("GSI39_Group")]
		[Label("XOnXOff_Desc")]
		public bool XOnXOff
		{
			get
			{
				return m_xOn_xOff;
			}
			set
			{
				SetProperty(value, ref m_xOn_xOff);
			}
		}
		#endregion Properties
	}
}
