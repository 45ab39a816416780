/*
 * Adds a TransducerData property to ObservableData, and assignments are silently dropped while the
 * inherited m_isReadOnly flag is set.
 */
using Common.Data.Helpers;

namespace Common.Data.Aud.Common
{
	public class AudiometryObservableData : ObservableData
	{
		public TransducerData TransducerData
		{
			get => m_transducerData;
			set
			{
				if(m_isReadOnly)
				{
					return;
				}
				SetProperty(value, ref m_transducerData, nameof(TransducerData));
			}
		}

		#region Data

		TransducerData m_transducerData;

		#endregion
	}
}
