/*
 * Provides the signal choices for a HIT test. The settings' signal list, seeded with defaults when
 * empty, is filtered by the settings' filter and sorted by enum value. The result is what Signals
 * exposes and the only values SignalType accepts. The selection is pushed into the attached
 * TestSignal, whose SubSignals changes are raised as IsSubSignalVisible changes. File and CD
 * players are not offered.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;

namespace Modules.HitModule.ViewModels.Common
{
	public class HitSignalsViewModel : PropertyChangeHelper, ISignalsViewModel
	{
		private readonly IObservableCollection<SignalType> m_signals;
		private readonly HitSignalSettings m_signalSettings;
		private SignalType m_signalType;
		private ITestSignal m_testSignal;
		private readonly TestId m_testId;
		private bool m_isActive;
		private readonly FilteredObservableCollection<SignalType> m_filteredSignals;

		public HitSignalsViewModel(TestId testId, HitSignalSettings signalSettings, ICommand signalSetupCommand = null)
		{
			m_signalSettings = signalSettings;
			m_testId = testId;
			SignalsSetupCommand = signalSetupCommand;

			// The defaults are added to the shared settings object itself, so they stay in the
			// settings after this view model is gone.
			if (m_signalSettings.Signals.Count == 0)
			{
				m_signalSettings.Signals.AddRange(HitSignalSettings.c_defaultSignals);
			}

			m_filteredSignals = new FilteredObservableCollection<SignalType>(m_signalSettings.Signals,
				sig => Filter(sig));
			// The comparer subtracts the integer enum values, so signals appear in ascending enum
			// order; for values 3 and 1 it returns 2, putting 1 first.
			m_signals = new SortedObservableCollection<SignalType>(m_filteredSignals, (s1, s2) => (int)s1 - (int)s2);
			// If the default signal is filtered out, the first visible signal is chosen. With an
			// empty list the setter rejects the value and m_signalType keeps its default.
			SignalType = m_signals.Contains(m_signalSettings.DefaultSignal) ? m_signalSettings.DefaultSignal : m_signals.FirstOrDefault();
		}

		/// <summary>
		/// The filter is read from the settings on every access, so Filter uses whatever the
		/// settings return at that moment.
		/// </summary>
		public Func<SignalType, bool> SignalFilter
		{
			get { return m_signalSettings.GetSignalFilter(); }
		}

		private bool Filter(SignalType signalType)
		{
			// With no filter, every signal is kept.
			if (SignalFilter != null)
			{
				return SignalFilter.Invoke(signalType);
			}

			return true;
		}

		public SignalType SignalType
		{
			get
			{
				return m_signalType;
			}
			set
			{
				// Values not in Signals are dropped silently, as is a repeat of the current value.
				if (value != m_signalType && m_signals.Contains(value))
				{
					SetProperty(value, ref m_signalType);
					if (m_testSignal != null)
					{
						// Keeps the attached test signal in step with the selection.
						m_testSignal.SignalType = m_signalType;
					}
					OnPropertyChanged(nameof(IsSubSignalVisible));
				}
			}
		}

		public IObservableCollection<SignalType> Signals
		{
			get { return m_signals; }
		}

		public bool IsActive
		{
			get
			{
				return m_isActive;
			}
			set
			{
				if (m_isActive == value) return;
				m_isActive = value;
				OnPropertyChanged(nameof(IsActive));
			}
		}

		public ITestSignal TestSignal
		{
			get { return m_testSignal; }
			set
			{
				if (value == m_testSignal) return;
				// The handler moves from the old signal to the new one, so only the current
				// signal's SubSignals changes update IsSubSignalVisible.
				if (m_testSignal != null)
				{
					m_testSignal.PropertyChanged -= OnTestSignalPropertyChanged;
				}
				m_testSignal = value;
				if (m_testSignal != null)
				{
					m_testSignal.PropertyChanged += OnTestSignalPropertyChanged;
				}
				OnPropertyChanged(nameof(TestSignal));
				OnPropertyChanged(nameof(IsSubSignalVisible));
			}
		}

		private void OnTestSignalPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(TestSignal.SubSignals):
					OnPropertyChanged(nameof(IsSubSignalVisible));
					break;
			}
		}

		public bool IsFilePlayerVisible
		{
			get { return false; }
		}

		public bool IsCdPlayerVisible
		{
			get { return false; }
		}

		public MediaPlayerViewModel FilePlayerViewModel => null;

		public MediaPlayerViewModel CdPlayerViewModel => null;

		public bool IsSubSignalVisible
		{
			get
			{
				// Beyond the checklist case, more than two subsignals are required: with 2 the
				// selector is hidden, and with 3 it is shown.
				return TestSignal != null &&
					TestSignal.SignalType != SignalType.REDDChecklist    //This signal never has subsignals and the others might
					&& TestSignal.SubSignals.Count > 2;
			}
		}

		public ICommand SignalsSetupCommand { get; }
	}
}
