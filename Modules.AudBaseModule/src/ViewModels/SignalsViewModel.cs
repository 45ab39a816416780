using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows.Input;
using Seldavex.MvvmTools.Commands;

namespace Modules.AudBaseModule.ViewModels
{
	/// <summary>
	/// Lists the signal types that can be chosen. Tone and Warble are always offered, followed by
	/// the signals from the settings.
	/// </summary>
	public class SignalsViewModel : PropertyChangeHelper
	{
		private static readonly List<SignalType> c_permanentSignals = new List<SignalType>(2) { SignalType.Tone, SignalType.Warble };
		private readonly ObservableCollection<SignalType> m_availableSignals = new ObservableCollection<SignalType>();

		private Common.Config.TestSettings.Common.ISignalSettings m_signalSettings;
		protected SignalType m_signalType = SignalType.Tone;

		/// <summary>
		/// Represents signal used as patient response
		/// </summary>
		/// <param name="signalSettings">Optional parameter to represent signal settings, usually located in hw settings</param>
		public SignalsViewModel(Common.Config.TestSettings.Common.ISignalSettings signalSettings = null)
		{
			// When settings are given, the SignalSettings setter fills the list, so filling it
			// again here is skipped.
			if(signalSettings != null)
			{
				SignalSettings = signalSettings;
				return;
			}

			PopulateSignals();
		}

		public ObservableCollection<SignalType> AvailableSignalTypes => m_availableSignals;

		public SignalType SignalType
		{
			get => m_signalType;
			set => SetProperty(value, ref m_signalType, nameof(SignalType));
		}

		public Common.Config.TestSettings.Common.ISignalSettings SignalSettings
		{
			get => m_signalSettings;
			set
			{
				// Setting the same instance again does nothing, which keeps the handler from being
				// added twice.
				if(m_signalSettings == value)
				{
					return;
				}
				// The handler is removed from the old settings so that changes there no longer
				// rebuild this list.
				if(m_signalSettings != null)
				{
					m_signalSettings.Signals.CollectionChanged -= OnSignalsCollectionChanged;
				}

				m_signalSettings = value;

				if(m_signalSettings != null)
				{
					m_signalSettings.Signals.CollectionChanged += OnSignalsCollectionChanged;
				}

				PopulateSignals();
				OnPropertyChanged(nameof(SignalSettings));
			}
		}

		/// <summary>
		/// Signal setup command
		/// </summary>
		public ICommand SignalsSetupCommand { get; set; }

		private void PopulateSignals()
		{
			// Notifications are held back while the list is rebuilt, so the UI sees one change
			// instead of an update per item.
			m_availableSignals.SuppressNotifications(true);
			m_availableSignals.Clear();

			c_permanentSignals.ForEach(s => m_availableSignals.Add(s));
			if(m_signalSettings?.Signals != null)
			{
				foreach(var signal in m_signalSettings?.Signals)
				{
					// Duplicates are skipped, so a permanent signal that is also listed in the
					// settings appears only once.
					if(!m_availableSignals.Contains(signal))
					{
						m_availableSignals.Add(signal);
					}
				}
			}

			m_availableSignals.SuppressNotifications(false);

			// If the current choice was dropped, the settings default (or the first permanent signal) is used instead.
			if(!m_availableSignals.Contains(SignalType))
			{
				SignalType = m_signalSettings != null ? m_signalSettings.DefaultSignal : c_permanentSignals[0];
			}
		}

		private void OnSignalsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			PopulateSignals();
		}
	}
}
