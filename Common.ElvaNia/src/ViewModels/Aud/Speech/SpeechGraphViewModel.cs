/*
 * Drives one speech audiometry graph for a fixed ear. It shows the data view model's speech
 * recognition, word recognition and overlay curves through sorted wrappers, ordered against the
 * ear that is currently shown. It passes level, masking and patient response changes from an
 * optional test view model on to the view, and turns graph clicks into store, delete and
 * change-level calls. It picks the frame brush from the ear shown. Handlers on the settings, data,
 * test and ear controller objects stay attached until Dispose removes them, so each instance
 * should be disposed when its view goes away.
 */
#region Using Directives

using Common.Config.TestSettings.Aud.Speech;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.WpfGraph;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using A = Common.Config.TestSettings.Aud;
using AudioMode = Common.Interfaces.Enums.AudioMode;

#endregion Using Directives

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
	public class SpeechGraphViewModel : BaseGraphViewModel, IDisposable
	{
		#region Data Members

		protected Brush m_transducerWatermarkBrush;
		protected Visibility m_showTransducerWatermark;

		protected Brush m_frameBrush;

		// Reflects the data being displayed in this graph.
		protected readonly Earside m_earside;

		// Reflects the current visual earside.
		private IEarsideController m_earsideController;

		/// <summary>
		/// Starts at HL, so LevelUnit shows the HL unit until AudioMode is set.
		/// </summary>
		private AudioMode m_audioMode = AudioMode.HL;

		/// <summary>
		/// Stays true unless the data belongs to a word recognition test, where the word
		/// recognition setting ShowSrtOnGraph decides.
		/// </summary>
		private bool m_showSrt = true;

		private readonly ISpeechTestViewModel m_speechTestViewModel;
		private readonly ISpeechDataViewModel m_speechDataViewModel;
		private A.AudSettings m_audSettings;
		/// <summary>
		/// Each wrapper mirrors a source collection from the data view model and orders it with
		/// GetPriority; the final true argument is passed through to the wrapper unchanged.
		/// </summary>
		private readonly SortedObservableCollection<SpeechRecognitionCurveViewModel> m_sortedSrtCurveViewModels;
		private readonly SortedObservableCollection<WordRecognitionCurveViewModel> m_sortedWrCurveViewModels;
		private readonly SortedObservableCollection<WordRecognitionCurveViewModel> m_overlayWrCurveViewModels;

		#endregion Data Members

		#region C'Tor

		public SpeechGraphViewModel( Earside earside,
			ISpeechDataViewModel speechDataViewModel,
			ISpeechTestViewModel speechTestViewModel = null,
			IEarsideController earsideController = null )
		{
			m_earside = earside;
			m_speechTestViewModel = speechTestViewModel;
			m_speechDataViewModel = speechDataViewModel;
			// Must run before the sorted wrappers are built and before UpdateFrameBrush, because
			// GetPriority and DataEarside both read EarsideController.
			EarsideController = earsideController;
			// Must come after m_speechDataViewModel is assigned: the setter reads TestId from it
			// to decide whether to subscribe to word recognition settings. It also fills
			// WordRecognitionSettings, which the ShowSrt check below needs.
			AudSettings = speechDataViewModel.AudSettings;

			m_sortedSrtCurveViewModels =
				new SortedObservableCollection<SpeechRecognitionCurveViewModel>(
					m_speechDataViewModel?.SpeechRecognitionCurveViewModels,
					( c1, c2 ) => GetPriority( c1, c2 ), true );
			m_sortedWrCurveViewModels =
				new SortedObservableCollection<WordRecognitionCurveViewModel>(
					m_speechDataViewModel?.WordRecognitionCurveViewModels,
					( c1, c2 ) => GetPriority( c1, c2 ), true );
			if ( speechDataViewModel.DataTestId == TestId.WordRecognition && WordRecognitionSettings != null )
				ShowSrt = WordRecognitionSettings.ShowSrtOnGraph;
			m_overlayWrCurveViewModels =
				new SortedObservableCollection<WordRecognitionCurveViewModel>(
					m_speechDataViewModel?.OverlayWordRecognitionCurveViewModels,
					( c1, c2 ) => GetPriority( c1, c2 ), true );

			// Each command takes the graph point from the view and hands it to the test view
			// model. Store, Delete and ChangeLevel return without action when no test view model
			// was given.
			StorePointCommand = new GenericManualCommand<Point>( Store );
			DeletePointCommand = new GenericManualCommand<Point>( Delete );
			ChangeLevelCommand = new GenericManualCommand<Point>( ChangeLevel );

			UpdateFrameBrush();

			// These subscriptions are undone in Dispose; without that, the test and data view
			// models would keep this graph alive.
			if ( speechTestViewModel != null )
				speechTestViewModel.PropertyChanged += OnSpeechTestViewModelPropertyChanged;
			if ( speechDataViewModel != null )
				speechDataViewModel.PropertyChanged += OnSpeechDataViewModelPropertyChanged;
		}

		#endregion C'Tor

		#region Properties

		public ISpeechDataViewModel SpeechDataViewModel => m_speechDataViewModel;

		public ISpeechTestViewModel SpeechTestViewModel => m_speechTestViewModel;

		public ITransducer Transducer => m_speechTestViewModel?.Transducer;

		public TestId TestId => m_speechDataViewModel.DataTestId;

		public Visibility ShowTransducerWatermark
		{
			get { return m_showTransducerWatermark; }
			set { SetProperty( value, ref m_showTransducerWatermark ); }
		}

		public System.Windows.Media.Brush TransducerWatermarkBrush
		{
			get { return m_transducerWatermarkBrush; }
			set { SetProperty( value, ref m_transducerWatermarkBrush ); }
		}

		protected virtual A.AudSettings AudSettings
		{
			get => m_audSettings;
			set
			{
				// Assigning the same instance is a no-op, so handlers are never attached twice
				// through this path.
				if ( value == m_audSettings )
					return;

				// The old handlers are detached first, while AudiometryViewSettings and
				// WordRecognitionSettings still resolve through the previous m_audSettings; once
				// the field is replaced they would point to the new objects.
				if ( m_audSettings != null )
				{
					AudiometryViewSettings.PropertyChanged -= OnAudiometryViewSettingsPropertyChanged;
					WordRecognitionSettings.PropertyChanged -= OnWrSettingsPropertyChanged;
				}

				m_audSettings = value;

				if ( m_audSettings != null )
				{
					AudiometryViewSettings.PropertyChanged += OnAudiometryViewSettingsPropertyChanged;
					// The word recognition handler is attached only for word recognition data, the
					// same condition the handler itself checks before changing ShowSrt.
					if ( TestId == TestId.WordRecognition )
						WordRecognitionSettings.PropertyChanged += OnWrSettingsPropertyChanged;
				}

				UpdatePresets();
			}
		}

		public SpeechNormCurveSettings SpeechNormCurveSettings => AudSettings.GeneralSpeechSettings.NormCurveSettings;

		public Brush FrameBrush
		{
			get { return m_frameBrush; }
			set { SetProperty( value, ref m_frameBrush ); }
		}

		public bool ShowSrt
		{
			get { return m_showSrt; }
			set { SetProperty( value, ref m_showSrt ); }
		}

		public int Level
		{
			// Returns -20000 when the graph has no test view model, as in a read-only view. The
			// setter forwards to the test view model and raises Level only if the value differs.
			get { return m_speechTestViewModel?.Level ?? -20000; }
			set
			{
				if ( value == m_speechTestViewModel.Level )
					return;

				m_speechTestViewModel.Level = value;
				OnPropertyChanged( nameof( Level ) );
			}
		}

		public int Level2
		{
			get { return m_speechTestViewModel?.Level2 ?? -20000; }
			set
			{
				if ( value == m_speechTestViewModel.Level2 )
					return;

				m_speechTestViewModel.Level2 = value;
				OnPropertyChanged( nameof( Level2 ) );
			}
		}

		/// <summary>
		/// Example: with AudioMode HL the text is the localized HL name followed by a thin space
		/// and "(dB)"; any mode that IsHL rejects uses the SPL name instead.
		/// </summary>
		public string LevelUnit => ( AudioMode.IsHL()
			? EnumResources.Common_Interfaces_Enums_AudioMode_HL
			: EnumResources.Common_Interfaces_Enums_AudioMode_SPL ) +
			"\u2009(" + Resources.dB + ")";

		public AudioMode AudioMode
		{
			get { return m_audioMode; }
			// LevelUnit is derived from AudioMode, so its change notification is raised only when
			// SetProperty reports an actual change.
			set { if ( SetProperty( value, ref m_audioMode ) ) OnPropertyChanged( nameof( LevelUnit ) ); }
		}

		public AudiometryViewSettings AudiometryViewSettings => m_audSettings?.AudiometryViewSettings;

		public SpeechRecognitionSettings SpeechRecognitionSettings => m_audSettings?.SpeechRecognitionSettings;

		public WordRecognitionSettings WordRecognitionSettings => m_audSettings?.WordRecognitionSettings;

		public IObservableCollection<SpeechRecognitionCurveViewModel> SpeechRecognitionCurveViewModels =>
			m_sortedSrtCurveViewModels;

		public IObservableCollection<WordRecognitionCurveViewModel> WordRecognitionCurveViewModels =>
			m_sortedWrCurveViewModels;

		public IObservableCollection<WordRecognitionCurveViewModel> OverlayWordRecognitionCurveViewModels =>
			m_overlayWrCurveViewModels;

		public bool ShowLevelCursor => m_speechTestViewModel != null;

		/// <summary>
		/// Refreshed through the IsMaskingPresented case in the test view model handler; without a
		/// test view model it is always false.
		/// </summary>
		public bool ShowLevelCursor2 => ShowLevelCursor && m_speechTestViewModel.IsMaskingPresented;

		public IPatientResponse PatientResponse => m_speechTestViewModel?.PatientResponse;

		protected IEarsideController EarsideController
		{
			get { return m_earsideController; }
			set
			{
				if ( value == m_earsideController )
					return;

				if ( m_earsideController != null )
				{
					m_earsideController.PropertyChanged -= OnEarsideControllerPropertyChanged;
				}

				m_earsideController = value;

				if ( m_earsideController != null )
				{
					m_earsideController.PropertyChanged += OnEarsideControllerPropertyChanged;
				}
			}
		}

		protected Earside DataEarside
		{
			// Gives the ear chosen on the controller when one is attached, otherwise the graph's
			// fixed ear. Without a controller the setter does nothing.
			get { return EarsideController?.Earside ?? Earside; }
			set { if ( EarsideController != null ) EarsideController.Earside = value; }
		}

		public Earside Earside => m_earside;

		#endregion Properties

		#region Methods

		protected void UpdateFrameBrush()
		{
			// Left and Right map directly to their brushes. Both and any other value fall through
			// to the last branch, which without a controller uses the both-ears brush and
			// otherwise maps the controller's ear (Both to both, Right to right, anything else to
			// left).
			switch ( DataEarside )
			{
				case Earside.Left:
					FrameBrush = SuiteProps.ResourceBrush( "LeftEarBrush" );
					break;

				case Earside.Right:
					FrameBrush = SuiteProps.ResourceBrush( "RightEarBrush" );
					break;

				case Earside.Both:
				default:
					if ( EarsideController == null )
						FrameBrush = SuiteProps.ResourceBrush( "BothEarsBrush" );
					else
						FrameBrush = SuiteProps.ResourceBrush(
							EarsideController.Earside == Earside.Both
							? "BothEarsBrush"
							: EarsideController.Earside == Earside.Right
								? "RightEarBrush"
								: "LeftEarBrush" );
					break;
			}
		}

		protected void UpdatePresets()
		{
			// Transducer Watermark
			if ( AudiometryViewSettings != null )
			{
				// Freezing the translucent white brush (alpha 53 of 255) makes it unmodifiable.
				// The visibility field is written directly, so no change notification is raised
				// from here.
				TransducerWatermarkBrush = Graph.Freeze( new SolidColorBrush { Color = Color.FromArgb( 53, 255, 255, 255 ) } );
				m_showTransducerWatermark = AudiometryViewSettings.ShowTransducerWatermark
					? Visibility.Visible : Visibility.Hidden;
				// Removing the handler before adding it leaves exactly one subscription, even
				// though the AudSettings setter has already attached the same handler.
				AudiometryViewSettings.PropertyChanged -= OnAudiometryViewSettingsPropertyChanged;
				AudiometryViewSettings.PropertyChanged += OnAudiometryViewSettingsPropertyChanged;
			}
		}

		private void Store( Point point )
		{
			if ( m_speechTestViewModel == null )
				return;

			// While the test view model's controller is on Both, the point is stored for this
			// graph's own ear. Otherwise it goes to the ear the controller selects. Example: a
			// right-ear graph while the controller shows Left stores to Left.
			m_speechTestViewModel.StorePoint(
				point,
				m_speechTestViewModel.EarsideController.Earside == Earside.Both
					? m_earside
					: m_speechTestViewModel.EarsideController.Earside );
		}

		private void Delete( Point point )
		{
			if ( m_speechTestViewModel == null )
				return;

			if ( !CanDelete( point ) )
				return;

			// A graph fixed to Both deletes on the ear its own controller currently shows
			// (DataEarside); a single-ear graph always uses its own ear.
			m_speechTestViewModel.DeletePoint( point, m_earside == Earside.Both ? DataEarside : m_earside );
		}

		private bool CanDelete( Point point )
		{
			// Gives false when there is no test view model, so Delete then does nothing.
			return m_speechTestViewModel?.CanDeletePoint( point, m_earside == Earside.Both ? DataEarside : m_earside ) ?? false;
		}

		private void ChangeLevel( Point point )
		{
			if ( m_speechTestViewModel == null )
				return;

			m_speechTestViewModel.ChangeLevel( point );
		}

		/// <summary>
		/// The sort order from GetPriority depends on the controller's ear, so both sorted wrappers
		/// are re-sorted whenever that ear changes. The overlay collection is not re-sorted here.
		/// </summary>
		protected void OnEarsideChanged()
		{
			UpdateFrameBrush();

			m_sortedWrCurveViewModels.Update();
			m_sortedSrtCurveViewModels.Update();
		}

		#endregion Methods

		#region Event Handling

		private void OnEarsideControllerPropertyChanged( object sender,
			PropertyChangedEventArgs args )
		{
			switch ( args.PropertyName )
			{
				case nameof( IEarsideController.Earside ):
					// Listeners of Earside are notified before the brush and sort order are
					// refreshed.
					OnPropertyChanged( nameof( Earside ) );
					OnEarsideChanged();
					break;
			}
		}

		private void OnSpeechTestViewModelPropertyChanged( object sender,
			PropertyChangedEventArgs args )
		{
			switch ( args.PropertyName )
			{
				case nameof( ISpeechTestViewModel.Level ):
					OnPropertyChanged( nameof( Level ) );
					break;

				case nameof( ISpeechTestViewModel.Level2 ):
					OnPropertyChanged( nameof( Level2 ) );
					break;

				case nameof( ISpeechTestViewModel.IsMaskingPresented ):
					OnPropertyChanged( nameof( ShowLevelCursor2 ) );
					break;

				case nameof( ISpeechTestViewModel.PatientResponse ):
					OnPropertyChanged( nameof( PatientResponse ) );
					break;
			}
		}

		private void OnSpeechDataViewModelPropertyChanged( object sender,
			PropertyChangedEventArgs args )
		{
			switch ( args.PropertyName )
			{
				// When the data view model replaces a whole collection, the matching sorted
				// wrapper is pointed at the new source. The overlay wrapper keeps the source it
				// was built with.
				case nameof( ISpeechDataViewModel.SpeechRecognitionCurveViewModels ):
					m_sortedSrtCurveViewModels.BaseObservableCollection =
						m_speechDataViewModel?.SpeechRecognitionCurveViewModels;
					break;

				case nameof( ISpeechDataViewModel.WordRecognitionCurveViewModels ):
					m_sortedWrCurveViewModels.BaseObservableCollection =
						m_speechDataViewModel?.WordRecognitionCurveViewModels;
					break;
			}
		}

		private void OnAudiometryViewSettingsPropertyChanged( object sender,
			PropertyChangedEventArgs args )
		{
			switch ( args.PropertyName )
			{
				case nameof( AudiometryViewSettings.ShowTransducerWatermark ):
					ShowTransducerWatermark = AudiometryViewSettings.ShowTransducerWatermark
					? Visibility.Visible : Visibility.Hidden;
					break;
			}
		}

		private void OnWrSettingsPropertyChanged( object sender,
			PropertyChangedEventArgs args )
		{
			switch ( args.PropertyName )
			{
				case nameof( WordRecognitionSettings.ShowSrtOnGraph ):
					if ( this.TestId == TestId.WordRecognition )
						ShowSrt = WordRecognitionSettings.ShowSrtOnGraph;
					break;
			}
		}

		#endregion Event Handling

		#region Interfaces

		/// <summary>
		/// Detaches every handler this instance added. Setting EarsideController to null runs its
		/// setter, which removes the ear controller handler.
		/// </summary>
		public virtual void Dispose()
		{
			if ( m_speechTestViewModel != null )
				m_speechTestViewModel.PropertyChanged -= OnSpeechTestViewModelPropertyChanged;

			if ( m_speechDataViewModel != null )
				m_speechDataViewModel.PropertyChanged -= OnSpeechDataViewModelPropertyChanged;

			if ( AudiometryViewSettings != null )
				AudiometryViewSettings.PropertyChanged -= OnAudiometryViewSettingsPropertyChanged;

			if ( WordRecognitionSettings != null )
				WordRecognitionSettings.PropertyChanged -= OnWrSettingsPropertyChanged;

			EarsideController = null;
		}

		#endregion Interfaces

		#region ICommands

		public ICommand ChangeLevelCommand { get; }

		public GenericManualCommand<Point> StorePointCommand { get; }

		public GenericManualCommand<Point> DeletePointCommand { get; set; }

		#endregion ICommands

		/// <summary>
		/// Orders two curves only when a controller exists and their ears differ. A curve whose ear
		/// is not the controller's ear gets -1 and one whose ear matches gets 1. Example: with the
		/// controller on Right, a Left curve compared to a Right curve gives -1. Equal ears or no
		/// controller give 0.
		/// </summary>
		private int GetPriority<T>( BaseSpeechCurveViewModel<T> c1, BaseSpeechCurveViewModel<T> c2 ) where T : SpeechCurveData
		{
			if ( EarsideController != null && c1.SpeechCurveData.Earside != c2.SpeechCurveData.Earside )
			{
				if ( c1.SpeechCurveData.Earside != this.EarsideController.Earside )
					return -1;
				return 1;
			}

			return 0;
		}
	}
}
