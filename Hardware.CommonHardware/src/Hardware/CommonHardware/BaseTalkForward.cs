/*
 * Default talk-forward support: it reports mono microphone, stereo microphone and VoX detection
 * capabilities and keeps an enable flag that starts false.
 */
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
	//---------------------------------------------------------------------
	public class BaseTalkForward : IHardwareTalkForward
	{
		//---------------------------------------------------------------------
		private bool m_isEnabled;

		//---------------------------------------------------------------------
		public virtual TalkForwardCaps Capabilities
		{
			get
			{
				// The capabilities are fixed, so only subclasses can report a different set.
				return TalkForwardCaps.CanSendMonoMic | TalkForwardCaps.CanSendStereoMic | TalkForwardCaps.CanVoXDetection;
			}
		}
		//---------------------------------------------------------------------
		public virtual bool IsEnabled
		{
			get
			{
				return m_isEnabled;
			}
			set
			{
				m_isEnabled = value;
			}
		}
	}
}
