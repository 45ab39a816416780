using Common.Config.Attributes;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Rem.Mpo
{
	/// <summary>
	/// Class for MPO specific settings.
	/// </summary>
	public class MpoSettings : Settings, IRemThresholdOverlaySettings
	{
		/// <summary>
		/// 90 is one of the three levels the radio list offers (80, 85, 90); a value outside that
		/// list has no matching button.
		/// </summary>
		private int m_defaultLevel = 90;
		/// <summary>
		/// Range 1 to 5 in steps of 1 gives the choices 1, 2, 3, 4, 5; the default is 2.
		/// </summary>
		private int m_runCount = 2;
		/// <summary>
		/// Threshold starts hidden here, unlike the speech map settings, while UCL starts shown.
		/// </summary>
		private bool m_showHearingThreshold;
		private bool m_showUcl = true;

		/// <summary>
		/// Gets or sets the default level of the MPO.
		/// </summary>
		/// <value>
		/// The default level.
		/// </value>
		[Group("Mpo_Group")]
		[Label("DefaultLevel_Desc")]
		[AvailableValuesList(80, 85, 90)]
		[View(ViewType.ListRadioButton)]
		public int DefaultLevel
		{
			get { return m_defaultLevel; }
			set { SetProperty(value, ref m_defaultLevel); }
		}

		/// <summary>
		/// Gets or sets the run count.
		/// </summary>
		/// <value>
		/// The run count.
		/// </value>
		[Group("Mpo_Group")]
		[Label("RunCount_Desc")]
		[AvailableValuesRange(1, 5, 1)]
		[View(ViewType.ListRadioButton)]
		public int RunCount
		{
			get { return m_runCount; }
			set { SetProperty(value, ref m_runCount); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the show threshold.
		/// </summary>
		/// <value>
		/// <c>true</c> if [show hearing threshold]; otherwise, <c>false</c>.
		/// </value>
		[Group("View_Group")]
		[Label("ShowThresholdLevel_Desc")]
		public bool ShowThreshold
		{
			get { return m_showHearingThreshold; }
			set { SetProperty(value, ref m_showHearingThreshold); }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether [show UCL].
		/// </summary>
		/// <value>
		/// <c>true</c> if [show ucl]; otherwise, <c>false</c>.
		/// </value>
		[Group("View_Group")]
		[Label("ShowUcl_Desc")]
		public bool ShowUcl
		{
			get { return m_showUcl; }
			set { SetProperty(value, ref m_showUcl); }
		}
	}
}
