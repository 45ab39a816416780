/*
 * Drives the Stenger test graph on top of the audiogram graph base. It keeps two cursors, index 0
 * for the left ear and index 1 for the right, in step with an optional test view model's levels,
 * frequency, testing and audible flags and patient response. It rebuilds the ear-filtered
 * audiogram curve list when the data view model replaces its curves. Clicks set the test frequency
 * and delete requests go to the test view model. Dispose removes the handlers added here before
 * running the base cleanup.
 */
#region Using Directives

using Common.Config.TestSettings;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Aud.Stenger;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.WpfGraph;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

#endregion Using Directives

namespace Common.ElvaNia.Module.ViewModels.Aud.Stenger
{
	public class StengerGraphViewModel : BaseAudiogramGraphViewModel, IDisposable
	{
		#region Data Members

		private readonly IStengerDataViewModel m_stengerDataViewModel;
		private readonly IStengerTestViewModel m_stengerTestViewModel;
		private readonly GeneralSettings m_generalSettings;

		/// <summary>
		/// Fixed two-slot array: slot 0 is the left cursor and slot 1 the right, matching
		/// LeftCursor and RightCursor and the Level/Level2 split in the handler.
		/// </summary>
		private readonly CursorViewModel[] m_cursors = new CursorViewModel[2];
		/// <summary>
		/// -20000 stays in place until a test view model supplies a level; without one it is never
		/// replaced.
		/// </summary>
		private double m_leftLevel = -20000;
		private double m_rightLevel = -20000;

		#endregion Data Members

		#region C'Tor

		public StengerGraphViewModel( Earside earside, IStengerDataViewModel stengerDataViewModel, IStengerTestViewModel stengerTestViewModel = null )
			: base( earside, stengerDataViewModel.AudiogramCurveViewModels, stengerTestViewModel?.EarsideController, false )
		{
			m_stengerDataViewModel = stengerDataViewModel;
			m_stengerTestViewModel = stengerTestViewModel;

			// Cursors are created with the base's current patient response, before any test view
			// model values are copied in.
			m_cursors[0] = new CursorViewModel( Earside.Left, m_patientResponse );
			m_cursors[1] = new CursorViewModel( Earside.Right, m_patientResponse );

			if ( m_stengerTestViewModel != null )
			{
				m_stengerTestViewModel.PropertyChanged += OnStengerTestViewModelPropertyChanged;

				CursorFrequency = m_stengerTestViewModel.Frequency;
				// Level feeds the left cursor and LeftLevel, and Level2 feeds the right cursor and
				// RightLevel; the property change handler keeps the same pairing.
				LeftLevel = m_cursors[0].Level = m_stengerTestViewModel.Level;
				RightLevel = m_cursors[1].Level = m_stengerTestViewModel.Level2;
				m_cursors[0].IsTesting = m_stengerTestViewModel.IsTestingLeft;
				m_cursors[1].IsTesting = m_stengerTestViewModel.IsTestingRight;
				m_cursors[0].IsSoundAudible = m_stengerTestViewModel.IsSoundAudibleLeft;
				m_cursors[1].IsSoundAudible = m_stengerTestViewModel.IsSoundAudibleRight;
				if ( m_stengerTestViewModel.PatientResponse != null )
					PatientResponse = m_stengerTestViewModel.PatientResponse;
				// GeneralSettings come from the test view model when there is one; otherwise they
				// are read from the suite settings.
				m_generalSettings = m_stengerTestViewModel.GeneralSettings;
			}
			else
				m_generalSettings = SuiteProps.GetSetting<GeneralSettings>();

			m_stengerDataViewModel.PropertyChanged += OnStengerDataViewModelPropertyChanged;
			AudSettings = m_stengerDataViewModel?.AudSettings;

			ClickCommand = new GenericManualCommand<Point>( OnClick );
			DeleteCommand = new GenericManualCommand<Point>( OnDelete );
		}

		#endregion C'Tor

		#region Event Handling

		private void OnStengerDataViewModelPropertyChanged( object sender,
			PropertyChangedEventArgs args )
		{
			switch ( args.PropertyName )
			{
				case nameof( IStengerDataViewModel.StengerCurveData ):
					OnPropertyChanged( nameof( StengerCurveData ) );
					break;

				case nameof( IStengerDataViewModel.AudiogramCurveViewModels ):
					// A new filtered view replaces the old one, not an update in place. It keeps
					// every curve when the graph is fixed to Both, otherwise only curves for its
					// own ear. Example: on a Left graph a Right curve is left out.
					AudiogramCurves = new FilteredObservableCollection<AudiogramCurveViewModel>(
						m_stengerDataViewModel.AudiogramCurveViewModels,
						( curve ) => m_earside == Earside.Both || curve.AudiometryCurveData.Earside == m_earside );
					break;
			}
		}

		private void OnStengerTestViewModelPropertyChanged( object sender,
			PropertyChangedEventArgs args )
		{
			switch ( args.PropertyName )
			{
				case nameof( IStengerTestViewModel.Level ):
					m_cursors[0].Level = m_stengerTestViewModel.Level;
					LeftLevel = m_stengerTestViewModel.Level;
					break;

				case nameof( IStengerTestViewModel.Level2 ):
					m_cursors[1].Level = m_stengerTestViewModel.Level2;
					RightLevel = m_stengerTestViewModel.Level2;
					break;

				case nameof( IStengerTestViewModel.Frequency ):
					CursorFrequency = m_stengerTestViewModel.Frequency;
					break;

				case nameof( IStengerTestViewModel.IsTestingLeft ):
					m_cursors[0].IsTesting = m_stengerTestViewModel.IsTestingLeft;
					break;

				case nameof( IStengerTestViewModel.IsTestingRight ):
					m_cursors[1].IsTesting = m_stengerTestViewModel.IsTestingRight;
					break;

				case nameof( IStengerTestViewModel.IsSoundAudibleLeft ):
					m_cursors[0].IsSoundAudible = m_stengerTestViewModel.IsSoundAudibleLeft;
					break;

				case nameof( IStengerTestViewModel.IsSoundAudibleRight ):
					m_cursors[1].IsSoundAudible = m_stengerTestViewModel.IsSoundAudibleRight;
					break;

				case nameof( IStengerTestViewModel.PatientResponse ):
					PatientResponse = m_stengerTestViewModel.PatientResponse;
					break;

				case nameof( IStengerTestViewModel.Transducer ):
					OnPropertyChanged( nameof( Transducer ) );
					break;
			}
		}

		#endregion Event Handling

		#region Properties

		public double LeftLevel
		{
			get => m_leftLevel;
			set => SetProperty( value, ref m_leftLevel );
		}

		public double RightLevel
		{
			get => m_rightLevel;
			set => SetProperty( value, ref m_rightLevel );
		}

		public override IPatientResponse PatientResponse
		{
			get => m_patientResponse;
			set
			{
				// When the response changes, both cursors are given the response held by the test
				// view model.
				if ( SetProperty( value, ref m_patientResponse ) )
					m_cursors[0].PatientResponse = m_cursors[1].PatientResponse = m_stengerTestViewModel.PatientResponse;
			}
		}

		public override ITransducer Transducer => m_stengerTestViewModel?.Transducer;

		public StengerCurveData StengerCurveData => m_stengerDataViewModel?.StengerCurveData;

		public GeneralSettings GeneralSettings => m_generalSettings;

		public CursorViewModel LeftCursor => m_cursors[0];

		public CursorViewModel RightCursor => m_cursors[1];

		#endregion Properties

		#region Methods

		private void OnClick( Point point )
		{
			// Only clicks with Y above 120 act. The X value is rounded by the base's
			// RoundFrequency and set as the test frequency, which then returns through the
			// Frequency case to move the cursor.
			if ( point.Y > 120 )
				if ( m_stengerTestViewModel is { } testVM )
					testVM.Frequency = RoundFrequency( point.X );
		}

		private void OnDelete( Point point )
		{
			m_stengerTestViewModel?.DeletePoint( point );
		}

		#endregion Methods

		#region ICommands

		public ICommand ClickCommand { get; private set; }

		#endregion ICommands

		#region Interfaces

		/// <summary>
		/// Removes the handlers added in this class before the base cleanup runs.
		/// </summary>
		public override void Dispose()
		{
			if ( m_stengerTestViewModel is { } testVM )
				testVM.PropertyChanged -= OnStengerTestViewModelPropertyChanged;

			if ( m_stengerDataViewModel is { } dataVM )
				dataVM.PropertyChanged -= OnStengerDataViewModelPropertyChanged;

			base.Dispose();
		}

		#endregion Interfaces
	}
}
