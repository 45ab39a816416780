/*
 * A software patient response button that can be attached to a hardware IPatientResponse. The
 * enabled state is kept in step both ways: setting IsEnabled writes through to the hardware, and
 * hardware changes update the local flag. IsPushed reads true when either the soft button or the
 * hardware reports a push. Dispose removes the property-change handler from the hardware and drops
 * the reference.
 */
using Common.Interfaces.Core.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.ComponentModel;

namespace Modules.AudBaseModule.ViewModels
{
	public class SoftPatientResponse : PropertyChangeHelper, IPatientResponse
	{
		private IPatientResponse m_hwPatientResponse;
		private bool m_isEnabled = false;
		private bool m_isPushed = false;

		public SoftPatientResponse()
		{
		}

		public SoftPatientResponse(IPatientResponse hwPatientResponse)
		{
			HwPatientResponse = hwPatientResponse;
		}

		public IPatientResponse HwPatientResponse 
		{
			get => m_hwPatientResponse;
			set
			{
				SetProperty(value, ref m_hwPatientResponse, OnHwPatientResponsePropertyChanged, nameof(HwPatientResponse));
				// The current enabled state of the attached hardware button is taken over directly.
				if(m_hwPatientResponse != null && m_isEnabled != m_hwPatientResponse.IsEnabled)
				{
					m_isEnabled = m_hwPatientResponse.IsEnabled;
					OnPropertyChanged(nameof(IsEnabled));
				}
			}
		}

		public bool IsEnabled
		{
			get => m_isEnabled;
			set
			{
				// The hardware is written only when the local value actually changed.
				if(SetProperty(value, ref m_isEnabled, nameof(IsEnabled)))
				{
					if(m_hwPatientResponse != null)
					{
						m_hwPatientResponse.IsEnabled = value;
					}
				}
			}
		}

		public bool IsPushed
		{ 
			// A hardware push counts even when the soft flag is false.
			get => m_isPushed || (m_hwPatientResponse?.IsPushed ?? false); 
			// Pushing while disabled stores false; for example, with IsEnabled false, setting
			// IsPushed to true leaves m_isPushed false.
			set => SetProperty( (IsEnabled && value), ref m_isPushed, nameof(IsPushed)); 
		}

		private void OnHwPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch(args.PropertyName)
			{
				case nameof(HwPatientResponse.IsPushed):
					OnPropertyChanged(nameof(IsPushed));
					break;
				case nameof(HwPatientResponse.IsEnabled):
					// The field is set directly instead of through IsEnabled, so a change coming
					// from the hardware is not written back to it.
					if(m_isEnabled != m_hwPatientResponse.IsEnabled)
					{
						m_isEnabled = m_hwPatientResponse.IsEnabled;
						OnPropertyChanged(nameof(IsEnabled));
					}
					break;
			}
		}

		public void Dispose()
		{
			if(m_hwPatientResponse != null)
			{
				m_hwPatientResponse.PropertyChanged -= OnHwPatientResponsePropertyChanged;
				m_hwPatientResponse = null;
			}
		}
	}
}
