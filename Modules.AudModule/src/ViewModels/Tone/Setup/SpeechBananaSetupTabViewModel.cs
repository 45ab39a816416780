/*
 * Edits speech-spectrum curves: the user picks one of the saved curves, creates, renames or
 * deletes curve files, and in banana or phoneme mode adds, selects or removes points on a graph.
 * The chosen curve and the curve list both live in the shared SpeechBananaSettings, so the
 * selection setter writes there rather than into a field. Commands that change a curve stay
 * disabled while no curve is selected or the selected one is read-only. UpdateCommands checks them
 * again after selection, access-level, read-only or point changes. Banana points are kept as an
 * ordered polyline, while phoneme points are simply appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Icons;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.ViewModels.Tone.Setup
{
	internal class SpeechBananaSetupTabViewModel : BaseSetupTabViewModel
	{
		/// <summary>
		/// Banana edits the ordered Points polyline and Phoneme edits the PhonemePoints list; each
		/// point action branches on this.
		/// </summary>
		internal enum SetupMode { Banana, Phoneme }

		//----------------------------------------------------------------------------------------------------------------------------------
		public SpeechBananaSetupTabViewModel(AudSettings audSettings, IConfiguration configuration) 
			: base(SettingsResources.SpeechSpectum_Group, "SpeechSpectrum", null) {

			m_speechBananaSettings = audSettings.AudiometryViewSettings.SpeechBananaSettings;
			m_configuration = configuration;

			AddCommand = new GenericManualCommand<Point>(AddPoint);
			DeletePointCommand = new GenericManualCommand<TonePoint>(DeletePoint);
			// Clear, Rename and Delete are enabled only for a selected, non-read-only curve; New
			// stays available even with nothing selected.
			ClearCommand = new ManualCommand(ClearAllPoints, () => SelectedSpeechBananaSetting != null && !SelectedSpeechBananaSetting.IsReadOnly);
			NewCommand = new ManualCommand(ShowCreateNewDialog);
			RenameCommand = new ManualCommand(ShowRenameDialog, () => SelectedSpeechBananaSetting != null && !SelectedSpeechBananaSetting.IsReadOnly);
			DeleteCommand = new ManualCommand(DeleteCurve, () => SelectedSpeechBananaSetting != null && !SelectedSpeechBananaSetting.IsReadOnly);

			// Access-level changes alter CanEdit and CanChangeReadOnly, so they trigger the same
			// refresh as a selection change.
			if ( m_accessManager != null ) {
				m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
			}

			m_speechBananaSettings.PropertyChanged += OnSpeechBananaSettingPropertyChanged;
		}
		//----------------------------------------------------------------------------------------------------------------------------------
		protected override ISettings Settings => m_speechBananaSettings;

		//----------------------------------------------------------------------------------------------------------------------------------
		public SpeechBananaSetting SelectedSpeechBananaSetting {
			get => m_speechBananaSettings?.SelectedSpeechBananaSetting;
			private set {
				// An equal value returns early, so selecting the same curve again raises no change
				// notification.
				if (value == m_speechBananaSettings.SelectedSpeechBananaSetting) return;
				m_speechBananaSettings.SelectedSpeechBananaSetting = value;
				OnPropertyChanged(nameof(SelectedSpeechBananaSetting));
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public SpeechBananaSettings SpeechBananaSettings => m_speechBananaSettings;

		//----------------------------------------------------------------------------------------------------------------------------------
		private IObservableCollection<SpeechBananaSetting> AvailableSpeechBananaSettings => m_speechBananaSettings?.AvailableSpeechBananaSettings;

		//----------------------------------------------------------------------------------------------------------------------------------
		public SetupMode Mode {
			get => m_mode;
			set {
				// SetProperty reports whether the value changed; only then are the two derived
				// flags announced again.
				if (SetProperty(value, ref m_mode, nameof(Mode))) {
					OnPropertyChanged(nameof(IsBananaMode));
					OnPropertyChanged(nameof(IsPhonemeMode));
				}
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public bool IsBananaMode {
			get => m_mode == SetupMode.Banana;
			// The assigned value is ignored: writing either true or false selects banana mode.
			set => Mode = SetupMode.Banana;
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public bool IsPhonemeMode {
			get => m_mode == SetupMode.Phoneme;
			set => Mode = SetupMode.Phoneme;
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void DeleteCurve() {
			if ( SuiteProps.ConfirmationMessageBox(Resources.Clear_Data_Question, null, MessageBoxButton.YesNo) ) {
				SpeechBananaSetting setting = SelectedSpeechBananaSetting;
				// The index is taken before removal so the selection can move to the neighbour
				// that came before the deleted curve.
				int index = AvailableSpeechBananaSettings.IndexOf(setting);
				AvailableSpeechBananaSettings.Remove(setting);

				// The curve's file on disk is removed too, if present; a missing file is not an
				// error.
				if ( File.Exists(setting.Path) ) {
					File.Delete(setting.Path);
				}

				// Example: deleting the curve at index 2 selects the one now at index 1; deleting
				// index 0 selects the new first entry, or null when the list became empty.
				SelectedSpeechBananaSetting = index == 0 ? AvailableSpeechBananaSettings.FirstOrDefault() : AvailableSpeechBananaSettings[index - 1];
			}
		}
		//----------------------------------------------------------------------------------------------------------------------------------
		private void ShowRenameDialog() {
			string newName = SelectedSpeechBananaSetting.Name;

			// InputBox edits newName in place and returns true only when the input is accepted, so
			// the curve keeps its old name on cancel; NameValidator checks the typed text.
			if ( SuiteProps.InputBox(ref newName, Resources.Rename,
				$"{Resources.Name}:",
				NameValidator)
			   ) {
				SelectedSpeechBananaSetting.Name = newName;
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void ShowCreateNewDialog() {
			var vm = new CreateNewDialogViewModel<SpeechBananaSetting>(NameValidator, AvailableSpeechBananaSettings) {
					Title = Resources.CreateNewSpeechBanana,
				};
			// The new curve copies the selected one, or the first in the list when nothing is
			// selected.
			vm.BasedOn = SelectedSpeechBananaSetting ?? AvailableSpeechBananaSettings.FirstOrDefault();
			vm.Name = "";

			if ( SuiteProps.Dialog.ShowDialog(vm) == ButtonType.OK ) {
				var newSettings = new SpeechBananaSetting(vm.Name, vm.BasedOn);

				// The file is saved before the curve joins the list and becomes the selection.
				newSettings.Save();
				AvailableSpeechBananaSettings.Add(newSettings);
				SelectedSpeechBananaSetting = newSettings;
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private bool NameValidator(string arg) {
			// A name passes when it is non-empty, has no characters that are invalid in file
			// names, and is not yet used on disk. "My Curve" is checked as
			// DataPath/SpeechBanana/My_Curve.sbc, so names that differ only by a space versus an
			// underscore clash.
			return !string.IsNullOrEmpty(arg)
				&& arg.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& !File.Exists(Path.Combine(m_configuration.DataPath, "SpeechBanana", $"{arg.Replace(" ", "_")}.sbc"));
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public TonePoint SelectedBananaPoint {
			get => m_selectedBananaPoint;
			set => SetProperty(value, ref m_selectedBananaPoint);
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public TonePoint SelectedPhonemePoint {
			get => m_selectedPhonemePoint;
			set => SetProperty(value, ref m_selectedPhonemePoint);
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private double CalcDistance<TPoint> ( TPoint a, TPoint b ) where TPoint : TonePoint {
			// Euclidean distance in a plane where frequency is scaled as 40·log10(Hz). For 1000 Hz
			// against 2000 Hz at equal level this gives 40·0.301 ≈ 12.0, so one octave weighs like
			// a 12 dB level difference.
			return Math.Sqrt(Math.Pow(Math.Log10(a.Frequency) * 40 - Math.Log10(b.Frequency) * 40, 2) + Math.Pow(a.Level - b.Level, 2));
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void AddPoint(Point point) {
			if ( SelectedSpeechBananaSetting == null || SelectedSpeechBananaSetting.IsReadOnly ) return;
			// Clicks outside 125–8000 on X or 10–120 on Y are dropped without feedback.
			if ( point.X < 125 || point.X > 8000 || point.Y < 10 || point.Y > 120 ) return;
		
			if ( IsBananaMode ) {
				AddBananaPoint(point);
			} else {
				AddPhonemePoint(point);
			}
			UpdateCommands();
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void AddBananaPoint(Point point) {
			TonePoint newPoint = new TonePoint(point.X, point.Y);
			// With fewer than two points there is no segment to place into, so the point is
			// appended.
			if ( SelectedSpeechBananaSetting.Points.Count < 2 ) {
				SelectedSpeechBananaSetting.Points.Add(newPoint);
				return;
			}

			var closestPoint = FindClosest(newPoint);
			if ( closestPoint == null ) {
				SelectedSpeechBananaSetting.Points.Add(newPoint);
				return;
			} 

			// The new point goes directly before or after its nearest point, depending on how the
			// distances to the neighbours compare.
			int index = SelectedSpeechBananaSetting.Points.IndexOf(closestPoint);
			// The first point has no previous neighbour, so the distance to the closest point
			// itself takes that place and is compared with the distance to the second point.
			if ( index == 0 ) {
				double prevDistSquared = CalcDistance(newPoint, SelectedSpeechBananaSetting.Points[index]);
				double nextDistSquared = CalcDistance(newPoint, SelectedSpeechBananaSetting.Points[index + 1]);
				if ( prevDistSquared > nextDistSquared ) {
					SelectedSpeechBananaSetting.Points.Insert(index + 1, newPoint);
				} else {
					SelectedSpeechBananaSetting.Points.Insert(index, newPoint);
				}
			} else if ( index < SelectedSpeechBananaSetting.Points.Count - 1 ) {
				double prevDistSquared = CalcDistance(newPoint, SelectedSpeechBananaSetting.Points[index - 1]);
				double nextDistSquared = CalcDistance(newPoint, SelectedSpeechBananaSetting.Points[index + 1]);
				if ( prevDistSquared > nextDistSquared ) {
					SelectedSpeechBananaSetting.Points.Insert(index + 1, newPoint);
				} else {
					SelectedSpeechBananaSetting.Points.Insert(index, newPoint);
				}
			} else {
				// For the last point, the second-to-last point is compared with the last itself;
				// inserting at index + 1 appends.
				double twoPrevDistSquared = CalcDistance(newPoint, SelectedSpeechBananaSetting.Points[index - 1]);
				double prevDistSquared = CalcDistance(newPoint, SelectedSpeechBananaSetting.Points[index]);

				if ( twoPrevDistSquared > prevDistSquared ) {
					SelectedSpeechBananaSetting.Points.Insert(index + 1, newPoint);
				} else {
					SelectedSpeechBananaSetting.Points.Insert(index, newPoint);
				}
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void AddPhonemePoint(Point point) {
			if ( SelectedSpeechBananaSetting == null || SelectedSpeechBananaSetting.IsReadOnly ) return;
			// Phoneme points start without a label and are appended with no ordering.
			PhonemePoint newPoint = new PhonemePoint(point.X, point.Y, null);
			var phonemePoints = SelectedSpeechBananaSetting.PhonemePoints;
			phonemePoints.Add(newPoint);
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private TPoint FindClosest<TPoint>(TPoint point, IEnumerable<TPoint> points) where TPoint : TonePoint {
			// Returns the point with the smallest distance, the first one on ties, or null for an
			// empty or null sequence.
			if ( points == null ) return default(TPoint);
			double closestDistSquared = double.MaxValue;
			TPoint closestPoint = default(TPoint);
			foreach ( var currPoint in points ) {
				double distSquared = CalcDistance(point, currPoint);
				if ( distSquared < closestDistSquared ) {
					closestDistSquared = distSquared;
					closestPoint = currPoint;
				}
			}

			return closestPoint;
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private TonePoint FindClosest(TonePoint point) {
			// Both overloads return null when no curve is selected or its list is empty.
			return FindClosest(point, SelectedSpeechBananaSetting?.Points);
		}


		//----------------------------------------------------------------------------------------------------------------------------------
		private PhonemePoint FindClosest(PhonemePoint point) {
			return FindClosest(point, SelectedSpeechBananaSetting?.PhonemePoints);
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void DeletePoint(TonePoint point) {
			// In phoneme mode the argument must be a PhonemePoint, otherwise the cast throws
			// InvalidCastException.
			if (IsPhonemeMode) {
				DeletePhonemePoint((PhonemePoint)point);
				return;
			}

			if (CanDeletePoint(point)) {
				m_speechBananaSettings.SelectedSpeechBananaSetting.Points.Remove(point);
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private bool CanDeletePoint(TonePoint point) {
			if (point == null || SelectedSpeechBananaSetting == null || SelectedSpeechBananaSetting.IsReadOnly) {
				return false;
			}

			// Membership is checked in the list that matches the point's runtime type, so a point
			// that is not in the current curve is left alone.
			if (point is PhonemePoint phonemePoint) {
				return SelectedSpeechBananaSetting.PhonemePoints.Contains(phonemePoint);
			}

			return SelectedSpeechBananaSetting.Points.Contains(point);
		}
		//----------------------------------------------------------------------------------------------------------------------------------
		private void DeletePhonemePoint(PhonemePoint point) {
			if (CanDeletePoint(point)) {
				SelectedSpeechBananaSetting.PhonemePoints.Remove(point);
			}
		}
		//----------------------------------------------------------------------------------------------------------------------------------
		private void ClearAllPoints() {
			if ( SuiteProps.ConfirmationMessageBox(Resources.Clear_Data_Question, null, MessageBoxButton.YesNo) ) {
				// Only the list of the current mode is cleared; the curve's other list is kept.
				if (IsBananaMode) {
					SelectedSpeechBananaSetting?.Points.Clear();
				}
				else {
					SelectedSpeechBananaSetting?.PhonemePoints.Clear();
				}
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void UpdateCommands() {
			// Checks each command's enabled state again and announces again the derived flags that
			// depend on selection and access level.
			RenameCommand.Update();
			DeleteCommand.Update();
			ClearCommand.Update();
			DeletePointCommand.Update();
			AddCommand.Update();
			OnPropertyChanged(nameof(CanEdit));
			OnPropertyChanged(nameof(CanChangeReadOnly));
			OnPropertyChanged(nameof(IsSelectedReadOnly));
		}
		//----------------------------------------------------------------------------------------------------------------------------------
		private void OnSpeechBananaSettingPropertyChanged(object sender, PropertyChangedEventArgs args) {
			// Only selection changes matter here; other settings changes leave command states as
			// they are.
			if ( string.Equals(args.PropertyName, nameof(SelectedSpeechBananaSetting)) ) {
				UpdateCommands();
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args) {
			if ( string.Equals(args.PropertyName, "CurrentAccessLevel") ) {
				UpdateCommands();
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public  bool IsSelectedReadOnly {
			// No selection reads as read-only, which keeps editing disabled.
			get => SelectedSpeechBananaSetting == null || SelectedSpeechBananaSetting.IsReadOnly;
			set {
				if ( value == IsSelectedReadOnly ) return;

				// With no curve selected the write changes nothing, but notifications and the
				// command refresh still run.
				if ( SelectedSpeechBananaSetting != null ) {
					SelectedSpeechBananaSetting.IsReadOnly = value;
				}
				OnPropertyChanged(nameof(IsSelectedReadOnly));
				UpdateCommands();
			}
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public bool CanEdit => base.AccessManager.CurrentAccessLevel.CanSupervise();

		//----------------------------------------------------------------------------------------------------------------------------------
		public bool CanChangeReadOnly => base.AccessManager.CurrentAccessLevel >= AccessLevel.Manager;

		//----------------------------------------------------------------------------------------------------------------------------------
		public Action<bool, Point> DragEventAction {
			// A new delegate is returned on each read, in the form the graph's points take.
			get => (status, point) => OnDragEvent(status, point, null);
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public Func<double?, double?, (double? X, double? Y)?> DragPreviewMoveAction {
			// A fresh delegate bound to OnPreviewMoveEvent is returned on each read.
			get => new Func<double?, double?, (double?, double?)?>(OnPreviewMoveEvent);
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private void OnDragEvent(bool status, Point point, object context) {
			// Selects the existing point of the active mode that is nearest to the drag position,
			// or null when there are none; the point list itself is not changed here.
			if ( IsBananaMode ) {
				SelectedBananaPoint = FindClosest(new TonePoint(point));
				return;
			}
			SelectedPhonemePoint = FindClosest(new PhonemePoint(point, null));
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		private (double? X, double? Y)? OnPreviewMoveEvent(double? x, double? y) {
			// X is rounded to a whole number and Y to one decimal, with halves rounded away from
			// zero: (1000.5, 42.25) becomes (1001, 42.3). A null coordinate stays null, and two
			// nulls give a null result.
			if ( x != default || y != default ) {
				return (
						x == default ? default(double?) : Math.Round(x.Value, MidpointRounding.AwayFromZero),
						y == default ? default(double?) : Math.Round(y.Value, 1, MidpointRounding.AwayFromZero));
			}

			return default;
		}

		//----------------------------------------------------------------------------------------------------------------------------------
		public GenericManualCommand<TonePoint> DeletePointCommand { get; }
		public GenericManualCommand<Point> AddCommand { get; }
		public ManualCommand ClearCommand { get; }
		public ManualCommand NewCommand { get; }
		public ManualCommand RenameCommand { get; }
		public ManualCommand DeleteCommand { get; }

		//----------------------------------------------------------------------------------------------------------------------------------
		protected override UIElement CreateIcon() => new BananaPhonemeIcon();
		protected override UIElement CreateView() => new Modules.AudModule.Views.Tone.Setup.SpeechBananaSetup(this);

		//----------------------------------------------------------------------------------------------------------------------------------
		private SetupMode m_mode;
		/// <summary>
		/// The same settings object that other tabs edit; the selection and the curve list are read
		/// from it on every access.
		/// </summary>
		private readonly SpeechBananaSettings m_speechBananaSettings;
		/// <summary>
		/// Supplies DataPath, under which curve files are looked up by name.
		/// </summary>
		private readonly IConfiguration m_configuration;
		private TonePoint m_selectedBananaPoint;
		private TonePoint m_selectedPhonemePoint;
	}
}
