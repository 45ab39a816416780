namespace Cores.RemHit
{
	public partial class FftReader
	{
		/// <summary>
		/// Frees the input chain of this reader: the reader, the input producer, the mixer and the device.
		/// </summary>
		private unsafe void _DisposeAction()
		{
			if (m_pixAudioReader != null)
			{
				Module1.DeletePointer(m_pixAudioReader);
				m_pixAudioReader = null;
			}
			if (m_inputProducer != null)
			{
				Module1.DeletePointer(m_inputProducer);
				m_inputProducer = null;
			}
			if (m_audioMixer != null)
			{
				Module1.AudioMixerDestruct(m_audioMixer);
				Module1.DeletePointer(m_audioMixer);
				m_audioMixer = null;
			}
			if (m_pixAudioDevice != null)
			{
				Module1.AudioDeviceDestruct(m_pixAudioDevice);
				Module1.DeletePointer(m_pixAudioDevice);
				m_pixAudioDevice = null;
			}
			System.GC.KeepAlive(this);
		}
	}
}
