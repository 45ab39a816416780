/*
 * Drives an audiogram for one earside from up to three optional sources: a data view model for
 * curves and settings, a test view model for the live cursor and signal state, and a store view
 * model for saving and deleting points by click. The constructor copies each source's current
 * values into base-class properties and subscribes to PropertyChanged on the data and test models.
 * The two handlers then mirror later changes, and Dispose removes both subscriptions. Click
 * commands round the pressed point to a frequency and a level before passing it on, and each
 * command checks IsStatic and whether its source exists.
 */
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;

namespace Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>
    /// Audiogram of one earside (or both): the curves of the data view model, the cursor, signal and
    /// masking state of the running test when one is given, and storing or deleting points by
    /// clicking when a store view model is given. Without either it shows stored data only.
    /// </summary>
    public class AudiogramGraphViewModel : BaseAudiogramGraphViewModel
    {
        /// <summary>
        /// Any of the three models may be null; every use below is guarded by a null check, a
        /// can-execute check or a subscription that is made only when the model exists.
        /// </summary>
        private readonly IAudiometryDataViewModel m_audiometryDataViewModel;
        private readonly IAudiometryTestViewModel m_audiometryTestViewModel;
        private readonly IAudiometryStoreViewModel m_audiometryStoreViewModel;
        /// <summary>
        /// Starts true, so on a graph with a test model a press presents the signal until this flag
        /// is switched off.
        /// </summary>
        private bool m_canStartSignal = true;

        /// <summary>
        /// The earside controller comes from the test model, else from the store model, else it is
        /// null. The curves come from the data model and are null without one.
        /// </summary>
        public AudiogramGraphViewModel(Earside earside, IAudiometryDataViewModel audiometryDataViewModel,
            IAudiometryTestViewModel audiometryTestViewModel = null, IAudiometryStoreViewModel audiometryStoreViewModel = null, bool asIcon = false)
            : base(earside, audiometryDataViewModel?.AudiogramCurveViewModels,
                audiometryTestViewModel?.EarsideController ?? audiometryStoreViewModel?.EarsideController, asIcon)
        {
            m_audiometryDataViewModel = audiometryDataViewModel;
            m_audiometryTestViewModel = audiometryTestViewModel;
            m_audiometryStoreViewModel = audiometryStoreViewModel;

            // Settings, overlay curves and tinnitus points are copied once here;
            // OnAudiometryDataViewModelPropertyChanged keeps them current afterwards.
            if (m_audiometryDataViewModel != null)
            {
                AudiometryViewSettings = m_audiometryDataViewModel.AudiometryViewSettings;
                AudSettings = m_audiometryDataViewModel.AudSettings;
                OverlayCurves = m_audiometryDataViewModel.OverlayAudiogramCurveViewModels;
                TinnitusPoints = m_audiometryDataViewModel.TinnitusPoints;
                m_audiometryDataViewModel.PropertyChanged += OnAudiometryDataViewModelPropertyChanged;
            }

            if (m_audiometryTestViewModel != null)
            {
                // The test's current state is copied; later changes come through its events.
                FrequencyRange = m_audiometryTestViewModel.FrequencyRange;
                AudioMode = m_audiometryTestViewModel.AudioMode;
                CursorFrequency = m_audiometryTestViewModel.Frequency;
                CursorLevel = m_audiometryTestViewModel.Level;
                MaskingCursorLevel = m_audiometryTestViewModel.Level2;
                ShowMaskingCursor = m_audiometryTestViewModel.IsMaskingPresented;
                PatientResponse = m_audiometryTestViewModel.PatientResponse;
                m_audiometryTestViewModel.PropertyChanged += OnAudiometryTestViewModelPropertyChanged;
            }

            // Each execute method repeats its can-execute check, so a direct call with an unusable
            // point does nothing.
            StoreCommand = new GenericManualCommand<Point>(StorePoint, CanStorePoint);
            DeleteCommand = new GenericManualCommand<Point>(DeletePoint, CanDeletePoint);
            // Starting needs a test model, CanStartSignal and a graph that is not static; the
            // point itself is checked only when the command executes.
            StartSignalCommand = new GenericManualCommand<Point>(StartSignal, _ => CanStartSignal && m_audiometryTestViewModel != null && !IsStatic);
            // Stopping needs only a test model, so it still works on a static graph and after
            // CanStartSignal has been switched off.
            StopSignalCommand = new GenericManualCommand<Point>(_ => StopSignal(), _ => m_audiometryTestViewModel != null);
        }

        /// <summary>
        /// Whether pressing on the graph presents the signal at that frequency and level.
        /// </summary>
        public bool CanStartSignal
        {
            get => m_canStartSignal;
            set => SetProperty(value, ref m_canStartSignal);
        }

        public override ITransducer Transducer => m_audiometryTestViewModel?.Transducer;

        /// <summary>
        /// Falls back to the base class's limit when there is no test model.
        /// </summary>
        protected override int MaxSupportedFrequency => m_audiometryTestViewModel?.MaxSupportedFrequency ?? base.MaxSupportedFrequency;

        /// <summary>
        /// IsTesting, IsMasking and IsSoundAudible read the test model directly and are false
        /// without one. The test handler raises their change events.
        /// </summary>
        public override bool IsTesting => m_audiometryTestViewModel?.IsSignalPresented ?? false;

        public override bool IsMasking => m_audiometryTestViewModel?.IsMaskingPresented ?? false;

        public override bool IsSoundAudible => m_audiometryTestViewModel?.IsSoundAudible ?? false;

        /// <summary>
        /// The ear a click stores on: the graph's own ear, or the current ear on a graph of both.
        /// </summary>
        private Earside ClickEarside => m_earside == Earside.Undefined || m_earside == Earside.Both ? DataEarside : m_earside;

        /// <summary>
        /// A point can be stored only with a store model, on a graph that is not static, and when
        /// IsValidPoint accepts the point.
        /// </summary>
        private bool CanStorePoint(Point point) => m_audiometryStoreViewModel != null && !IsStatic && IsValidPoint(point);

        private void StorePoint(Point point)
        {
            // The point is stored rounded in both frequency and level, and on ClickEarside, which
            // on a graph of both ears is the current data ear.
            if (CanStorePoint(point))
                m_audiometryStoreViewModel.StorePoint(new Point(RoundFrequency(point.X), RoundLevel(point.Y)), ClickEarside);
        }

        /// <summary>
        /// Whether a point can be deleted is left to the store model, which gets the unrounded
        /// point and ClickEarside.
        /// </summary>
        private bool CanDeletePoint(Point point) =>
            m_audiometryStoreViewModel != null && !IsStatic && m_audiometryStoreViewModel.CanDeletePoint(point, ClickEarside);

        private void DeletePoint(Point point)
        {
            if (CanDeletePoint(point))
                m_audiometryStoreViewModel.DeletePoint(point, ClickEarside);
        }

        private void StartSignal(Point point)
        {
            if (!CanStartSignal || m_audiometryTestViewModel == null || IsStatic || !IsValidPoint(point))
                return;
            // Frequency and level are written before the signal is switched on, so the signal is
            // presented at the rounded point that was pressed. The resulting change events on the
            // test model then move the cursor through OnAudiometryTestViewModelPropertyChanged.
            m_audiometryTestViewModel.Frequency = RoundFrequency(point.X);
            m_audiometryTestViewModel.Level = RoundLevel(point.Y);
            m_audiometryTestViewModel.IsSignalPresented = true;
        }

        private void StopSignal()
        {
            if (m_audiometryTestViewModel != null)
                m_audiometryTestViewModel.IsSignalPresented = false;
        }

        /// <summary>
        /// Maps each changed data-model property onto the matching graph property; names not listed
        /// here are ignored.
        /// </summary>
        private void OnAudiometryDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IAudiometryDataViewModel.AudiogramCurveViewModels):
                    // The base class's filtered curve collection, when it exists, is pointed at
                    // the new source instead of being rebuilt.
                    if (m_filteredAudiogramCurves != null)
                        m_filteredAudiogramCurves.BaseObservableCollection = m_audiometryDataViewModel.AudiogramCurveViewModels;
                    break;
                case nameof(IAudiometryDataViewModel.OverlayAudiogramCurveViewModels):
                    OverlayCurves = m_audiometryDataViewModel.OverlayAudiogramCurveViewModels;
                    OnPropertyChanged(nameof(OverlayCurves));
                    break;
                case nameof(IAudiometryDataViewModel.TinnitusPoints):
                    TinnitusPoints = m_audiometryDataViewModel.TinnitusPoints;
                    break;
                case nameof(IAudiometryDataViewModel.AudSettings):
                    AudSettings = m_audiometryDataViewModel.AudSettings;
                    break;
                case nameof(IAudiometryDataViewModel.AudiometryViewSettings):
                    AudiometryViewSettings = m_audiometryDataViewModel.AudiometryViewSettings;
                    break;
            }
        }

        /// <summary>
        /// Cursor, masking cursor, response, range and mode values are copied into the graph's own
        /// properties. IsTesting, IsMasking, IsSoundAudible and Transducer read the test model
        /// directly, so for them only a change event is raised.
        /// </summary>
        private void OnAudiometryTestViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IAudiometryTestViewModel.Frequency):
                    CursorFrequency = m_audiometryTestViewModel.Frequency;
                    break;
                case nameof(IAudiometryTestViewModel.Level):
                    CursorLevel = m_audiometryTestViewModel.Level;
                    break;
                case nameof(IAudiometryTestViewModel.Level2):
                    MaskingCursorLevel = m_audiometryTestViewModel.Level2;
                    break;
                case nameof(IAudiometryTestViewModel.IsSignalPresented):
                    OnPropertyChanged(nameof(IsTesting));
                    break;
                case nameof(IAudiometryTestViewModel.IsMaskingPresented):
                    // A masking change both shows or hides the masking cursor and updates
                    // IsMasking.
                    ShowMaskingCursor = m_audiometryTestViewModel.IsMaskingPresented;
                    OnPropertyChanged(nameof(IsMasking));
                    break;
                case nameof(IAudiometryTestViewModel.IsSoundAudible):
                    OnPropertyChanged(nameof(IsSoundAudible));
                    break;
                case nameof(IAudiometryTestViewModel.PatientResponse):
                    PatientResponse = m_audiometryTestViewModel.PatientResponse;
                    break;
                case nameof(IAudiometryTestViewModel.Transducer):
                    OnPropertyChanged(nameof(Transducer));
                    break;
                case nameof(IAudiometryTestViewModel.FrequencyRange):
                    FrequencyRange = m_audiometryTestViewModel.FrequencyRange;
                    break;
                case nameof(IAudiometryTestViewModel.AudioMode):
                    AudioMode = m_audiometryTestViewModel.AudioMode;
                    break;
            }
        }

        /// <summary>
        /// Removing the two handlers means the models no longer hold a reference to this graph or
        /// call it after disposal; base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (m_audiometryDataViewModel != null)
                m_audiometryDataViewModel.PropertyChanged -= OnAudiometryDataViewModelPropertyChanged;
            if (m_audiometryTestViewModel != null)
                m_audiometryTestViewModel.PropertyChanged -= OnAudiometryTestViewModelPropertyChanged;
            base.Dispose();
        }
    }
}
