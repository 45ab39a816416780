/*
 * Builds one ear's summary of speech test results from the first session of the
 * AdaptiveAudiometryEcho module and turns it into localized text lines. UpdateData finds the
 * session's speech recognition, word recognition and QuickSin data sets, picks the curves that
 * match this ear, the selected transducer and the speech audio mode, and hands them to the SRT and
 * WR calculators. Changes to settings, the current audio mode, the selected output, the session
 * list or any watched data collection lead back to UpdateData or to a narrower update, and each
 * raises PropertyChanged for the texts it affects. Whenever a watched session, data set or curve
 * is replaced, the handler is removed from the old one before it is added to the new one. SRT and
 * WR results stay empty until OutputViewModel is set.
 */
using Common.Data.Aud.QuickSin;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Specialized;
using System.Linq;
using static Common.Interfaces.Enums.StatusExtensions;
using static Common.Interfaces.Enums.TestId;

namespace Modules.AudBaseModule.ViewModels
{
	public class AudSummary : PropertyChangeHelper
	{
		/// <summary>
		/// Fixed ear for this summary; every data lookup and every curve event filter compares
		/// against it.
		/// </summary>
		private readonly Earside m_earside;
		/// <summary>
		/// Session whose CollectionChanged is watched; it is replaced only through UpdateDataSet.
		/// </summary>
		private          ISession m_currentSession;
		/// <summary>
		/// Null until the OutputViewModel setter runs. SpeechAudioMode reads through it, so the
		/// update methods check it before building lookups.
		/// </summary>
		private          OutputsViewModel m_outputsViewModel;
		private readonly BaseAudViewModel m_audViewModel;
		private readonly SrtCalculator m_srtCalculator;
		private readonly WrCalculator m_wrCalculator;
		/// <summary>
		/// Fed with the curves returned when the last GetCommonData flag is true. It shares method
		/// and score settings with m_wrCalculator.
		/// </summary>
		private readonly WrCalculator m_aidedWrCalculator;
		private          WordRecognitionDataSet m_wordRecognitionDataSet;
		/// <summary>
		/// MCL and UCL curves are kept so that their CollectionChanged events can refresh Mcl and
		/// Ucl without a full update.
		/// </summary>
		private          SpeechCurveData m_mclData;
		private          SpeechCurveData m_uclData;
		private          double?         m_mcl;
		private          double?         m_ucl;
		private          QuickSinDataSet m_quickSinDataSet;
		private          double?         m_quickSinAvgSNRLoss;
		protected AudioMode m_speechAudioMode = AudioMode.Aided;

		public AudSummary(Earside earside, BaseAudViewModel audViewModel)
		{
			m_earside    = earside;
			m_audViewModel = audViewModel;

			var audSettings = AudViewModel.AudSettings;
			SrtSettings.PropertyChanged           += OnSpeechRecognitionSettingsPropertyChanged;
			WrSettings.PropertyChanged            += OnWordRecognitionSettingsPropertyChanged;
			audSettings.GeneralSpeechSettings.NormCurveSettings.PropertyChanged +=OnNormCurveSettingsPropertyChanged ;
			GeneralSpeechSettings.PropertyChanged += OnGeneralSpeechSettingsPropertyChanged;

			ModuleController.Sessions.CollectionChanged   += OnCurrentSessionsCollectionChanged;
			
			audSettings.ShownTestSettings.TestsToShow.CollectionChanged += OnShownTestsCollectionChanged;

			// Both WR calculators start with the same method and score. The settings handler keeps
			// them the same.
			m_srtCalculator      = new SrtCalculator(SrtSettings.SrtCalcualtionMethod, null, audSettings.GeneralSpeechSettings.NormCurveSettings.SelectedCurve?.Curves);
			m_wrCalculator       = new WrCalculator(WrSettings.WrCalcualtionMethod, WrSettings.WrCalculationScore);
			m_aidedWrCalculator  = new WrCalculator(WrSettings.WrCalcualtionMethod, WrSettings.WrCalculationScore);
			audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;

			// Takes the first matching session that already exists. If there is none, null is
			// passed, which leaves every result empty.
			UpdateDataSet(ModuleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.AdaptiveAudiometryEcho));
		}

		private BaseAudViewModel AudViewModel => m_audViewModel;

		private Common.Interfaces.ModuleInterface.IModuleController ModuleController => m_audViewModel.ModuleController;

		private Common.Config.TestSettings.Aud.AudSettings AudSettings                     => m_audViewModel.AudSettings;
		private Common.Config.TestSettings.Aud.SpeechRecognition.SpeechRecognitionSettings SrtSettings       => AudSettings.SpeechRecognitionSettings;
		private Common.Config.TestSettings.Aud.WordRecognition.WordRecognitionSettings WrSettings          => AudSettings.WordRecognitionSettings;
		private Common.Config.TestSettings.Aud.Common.GeneralSpeechSettings GeneralSpeechSettings => AudSettings.GeneralSpeechSettings;

		private OutputType OutputType => m_outputsViewModel.SelectedOutputViewModel.OutputType;

		private AudioMode AudioMode => AudViewModel.CurrentAudioMode;
		
		/// <summary>
		/// Converts the configured test audio mode using the selected output's type. It needs
		/// m_outputsViewModel and its selected output to be set.
		/// </summary>
		public virtual AudioMode SpeechAudioMode => GeneralSpeechSettings.TestAudioMode.ToAudioMode(OutputType);

		private void OnNormCurveSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(Common.Config.TestSettings.Aud.Speech.SpeechNormCurveSettings.SelectedCurve))
			{
				if (sender is Common.Config.TestSettings.Aud.Speech.SpeechNormCurveSettings settings)
				{
					// Only the first curve of the newly selected norm set is used, and only SRT is
					// recalculated.
					m_srtCalculator.NormCurve = settings.SelectedCurve?.Curves?.FirstOrDefault();
					UpdateSrt();
				}
			}
		}

		private void OnWordRecognitionSettingsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(Common.Config.TestSettings.Aud.WordRecognition.WordRecognitionSettings.WrCalcualtionMethod):
				case nameof(Common.Config.TestSettings.Aud.WordRecognition.WordRecognitionSettings.WrCalculationScore)
					:
					if (sender is Common.Config.TestSettings.Aud.WordRecognition.WordRecognitionSettings settings)
					{
						// The chained assignments give the unaided and aided calculators identical
						// settings before WR is rebuilt.
						m_wrCalculator.WrCalculationMethod        = m_aidedWrCalculator.WrCalculationMethod = settings.WrCalcualtionMethod;
						m_wrCalculator.WrCalculationScore         = m_aidedWrCalculator.WrCalculationScore  = settings.WrCalculationScore;
						UpdateWr();
					}
					break;
			}
		}

		private void OnSpeechRecognitionSettingsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(Common.Config.TestSettings.Aud.SpeechRecognition.SpeechRecognitionSettings.SrtCalcualtionMethod))
			{
				if (sender is Common.Config.TestSettings.Aud.SpeechRecognition.SpeechRecognitionSettings settings)
				{
					m_srtCalculator.SrtCalculationMethod = settings.SrtCalcualtionMethod;
					UpdateSrt();
				}
			}
		}

		private void OnGeneralSpeechSettingsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A new test audio mode changes SpeechAudioMode, so bound views are told about it and
			// every curve lookup is redone.
			if (e.PropertyName == nameof(GeneralSpeechSettings.TestAudioMode))
			{
				OnPropertyChanged(nameof(SpeechAudioMode));
				UpdateData();
			}
		}

		private void OnAudViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(BaseAudViewModel.CurrentAudioMode))
			{
				UpdateData();
			}
		}

		private void OnCurrentSessionsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Only the first new item is checked. With a multi-item add, later sessions
					// are ignored. A Remove does not clear the current session.
					if (args.NewItems[0] is ISession { ModuleId: ModuleId.AdaptiveAudiometryEcho } session)
					{
						UpdateDataSet(session);
					}
					break;
				case NotifyCollectionChangedAction.Replace:
					if (args.NewItems[0] is ISession { ModuleId: ModuleId.AdaptiveAudiometryEcho } sessionData)
					{
						UpdateDataSet(sessionData);
					}
					break;
			}
		}


		private void OnShownTestsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
		{
			// QuickSinText depends on whether QuickSin is in TestsToShow, so any change to that
			// list re-raises it.
			OnPropertyChanged(nameof(QuickSinText));
		}

		/// <summary>
		/// The two data-set methods return true when the set changed, because they have already
		/// refreshed. When they return false, the refresh is done here, since audio mode or output
		/// may have changed even though the set did not.
		/// </summary>
		private void UpdateData()
		{
			UpdateSrt();
			if (!UpdateWrDataSet())
				UpdateWr();
			if (!UpdateQuickSinDataset())
				UpdateQuickSin();
		}

		/// <summary>
		/// Null is allowed and clears all results. The old session is unhooked first so that its
		/// later changes no longer trigger updates.
		/// </summary>
		public void UpdateDataSet(ISession? session)
		{
			if (m_currentSession != null)
			{
				m_currentSession.CollectionChanged -= OnCurrentSessionCollectionChanged;
			}
			m_currentSession = session;
			if (m_currentSession != null)
			{
				m_currentSession.CollectionChanged += OnCurrentSessionCollectionChanged;
			}

			UpdateData();
		}

		private bool UpdateQuickSinDataset()
		{
			var foundDataSet = m_currentSession?.FirstOrDefault(n => n.TestId == QuickSin);
			// The comparison is by reference. A found item that is not a QuickSinDataSet becomes
			// null through 'as', which is the same as finding none.
			if (m_quickSinDataSet == foundDataSet as QuickSinDataSet)
			{
				return false;
			}

			if (m_quickSinDataSet != null)
			{
				m_quickSinDataSet.CollectionChanged -= OnQuickSinDataSetCollectionChanged;
			}

			m_quickSinDataSet = foundDataSet as QuickSinDataSet;

			if (m_quickSinDataSet != null)
			{
				m_quickSinDataSet.CollectionChanged += OnQuickSinDataSetCollectionChanged;
			}

			UpdateQuickSin();
			return true;
		}

		private void UpdateQuickSin()
		{
			if (m_quickSinDataSet == null)
			{
				QuickSinAvgSNRLoss = null;
				OnPropertyChanged(nameof(QuickSinText));
				return;
			}
			// Averages SnrLoss over this ear's points only. For example, losses of 3, 4 and 8 give
			// 5, which QuickSinText shows as "5" followed by the dB unit.
			var dataPoints = m_quickSinDataSet.Where(d => d.Earside == m_earside);
			// The Where query is never null; Count runs the filter, and an empty result clears the
			// value.
			if (dataPoints != null && dataPoints.Count() != 0)
			{
				QuickSinAvgSNRLoss = dataPoints.Select(x => x.SnrLoss).Average();
			}
			else
			{
				QuickSinAvgSNRLoss = null;
			}

			OnPropertyChanged(nameof(QuickSinText));
		}

		private void OnQuickSinDataSetCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
		{
			UpdateQuickSin();
		}

		public void UpdateSrt()
		{
			// A set with the wrong type yields null here, which is treated as no data.
			var dataSet = m_currentSession?.FirstOrDefault(n => n.TestId == SpeechRecognition) as SpeechRecognitionDataSet;
			if (dataSet != null && m_outputsViewModel != null)
			{
				// Tries three lookups in order: the selected transducer with SpeechAudioMode, then
				// any transducer with SpeechAudioMode, then any transducer unaided. For example,
				// with an aided speech mode and only an unaided curve recorded, the third lookup
				// supplies the curve.
				m_srtCalculator.CurveData =
					dataSet.GetCommonData(m_earside,
					                      m_outputsViewModel.SelectedOutputViewModel?.Transducer,
					                      SpeechAudioMode) ??
					dataSet.GetCommonData(m_earside,
					                      null,
					                      SpeechAudioMode) ??
					dataSet.GetCommonData(m_earside,
					                      null,
					                      AudioMode.Unaided);
			}
			else
			{
				m_srtCalculator.CurveData = null;
			}

			// Notifying SrtCalculator lets bindings to the calculator itself refresh, as well as
			// the text.
			OnPropertyChanged(nameof(SrtCalculator));
			OnPropertyChanged(nameof(SrtText));
		}

		public bool UpdateWrDataSet()
		{
			// Same swap pattern as UpdateQuickSinDataset: reference check, unhook the old set,
			// hook the new one, then rebuild WR.
			var foundDataSet = m_currentSession?.FirstOrDefault(n => n.TestId == WordRecognition) as WordRecognitionDataSet;
			if (m_wordRecognitionDataSet == foundDataSet)
			{
				return false;
			}

			if (m_wordRecognitionDataSet != null)
			{
				m_wordRecognitionDataSet.CollectionChanged -= OnWordRecognitionDataSetCollectionChanged;
			}

			m_wordRecognitionDataSet = foundDataSet;

			if (foundDataSet != null)
			{
				m_wordRecognitionDataSet.CollectionChanged += OnWordRecognitionDataSetCollectionChanged;
			}

			UpdateWr();
			return true;
		}

		/// <summary>
		/// Does nothing until an output view model is set. It fills both WR calculators from
		/// Threshold curves, using the same three-step fallback as UpdateSrt, with the last flag
		/// false for the unaided result and true for the aided one.
		/// </summary>
		private void UpdateWr()
		{
			if (m_outputsViewModel != null)
			{
				m_wrCalculator.CurveData = m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.Threshold, m_outputsViewModel.SelectedOutputViewModel?.Transducer, SpeechAudioMode, false) ??
				                           m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.Threshold, null,                                                   SpeechAudioMode, false) ??
				                           m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.Threshold, null,                                                   AudioMode.Unaided, false);

				OnPropertyChanged(nameof(WrText));

				m_aidedWrCalculator.CurveData = m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.Threshold, m_outputsViewModel.SelectedOutputViewModel?.Transducer, SpeechAudioMode, true) ??
				                                m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.Threshold, null,                                                   SpeechAudioMode, true) ??
				                                m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.Threshold, null,                                                   AudioMode.Unaided, true);

				OnPropertyChanged(nameof(WrAidedText));

				var mCLTemp = m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.MCL, m_outputsViewModel.SelectedOutputViewModel?.Transducer, SpeechAudioMode, false) ??
				              m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.MCL, null,                                                   SpeechAudioMode, false) ??
				              m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.MCL, null,                                                   AudioMode.Unaided, false);

				// MCL is re-read only when a different curve object is found. Changes inside the
				// same curve arrive through OnMclDataCollectionChanged instead.
				if (m_mclData != mCLTemp)
				{
					if (m_mclData != null)
					{
						m_mclData.CollectionChanged -= OnMclDataCollectionChanged;
					}
					m_mclData = mCLTemp;
					if(m_mclData != null)
					{
						m_mclData.CollectionChanged += OnMclDataCollectionChanged;
					}

					UpdateMcl();
				}

				// Unlike the other lookups, this UCL lookup passes no final flag, so
				// GetCommonData's default applies.
				var uCLTemp = m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.UCL, m_outputsViewModel.SelectedOutputViewModel?.Transducer, SpeechAudioMode) ??
				              m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.UCL, null,                                                   SpeechAudioMode) ??
				              m_wordRecognitionDataSet?.GetCommonData(m_earside, ThresholdType.UCL, null,                                                   AudioMode.Unaided);

				if (m_uclData != uCLTemp)
				{
					if (m_uclData != null)
					{
						m_uclData.CollectionChanged -= OnUclDataCollectionChanged;
					}
					m_uclData = uCLTemp;
					if (m_uclData != null)
					{
						m_uclData.CollectionChanged += OnUclDataCollectionChanged;
					}
					UpdateUcl();
				}
			}
		}
		
		private void UpdateMcl()
		{
			// Takes the first point's level. It is null when there is no curve or the curve is
			// empty.
			Mcl = m_mclData?.FirstOrDefault()?.Level;
		}

		private void UpdateUcl()
		{
			Ucl = m_uclData?.FirstOrDefault()?.Level;
		}

		private void OnUclDataCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			// Events from a curve of the other ear are ignored.
			if (sender is SpeechCurveData curveData && curveData.Earside == m_earside)
			{
				UpdateUcl();
			}
		}

		private void OnMclDataCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (sender is SpeechCurveData curveData && curveData.Earside == m_earside)
			{
				UpdateMcl();
			}
		}

		private string GetLevelText(double? level, double? maskingLevel, string prefix = null)
		{
			if (level != null)
			{
				var text = $"{prefix ?? string.Empty}{level:F0}";
				if (maskingLevel != null)
				{
					text += $"\u200A({maskingLevel:F0})";
				}
				text += "\u202F" + Resources.dB;
				return text;
			}
			return string.Empty;
		}

		public string SrtText
		{
			get
			{
				// Starts with the SRT label. Then come the short status when it is invalid, the
				// transducer type, the level with masking, and the audio mode. Without a level,
				// only "-" follows the label.
				var text = $"{Resources.Srt}:\u2009";
				if (SrtCalculator?.Level != null)
				{
					if (SrtCalculator.Status.IsInvalid())
					{
						text = text + $"{EnumLocalizationConverter.Convert(m_srtCalculator.Status, "short")},\u2009";
					}
					if (SrtCalculator.CurveData?.TransducerData?.Transducer != null)
					{
						text += SuiteProps.ResourceEnumString(SrtCalculator.CurveData?.TransducerData?.Transducer?.Type, true);
					}
					text += GetLevelText(SrtCalculator.Level, SrtCalculator.MaskingLevel, ",\u2009");
					text = text + " " + EnumLocalizationConverter.Convert(SrtCalculator.CurveData.AudioMode);
				}
				else
				{
					text += "-";
				}
				return text;
			}
		}

		private string GetWrText(bool aided)
		{
			var wrCalculator = aided ? AidedWrCalculator : WrCalculator;
			var text         = (aided ? Resources.WrAided : Resources.Wr) + ":\u2009";

			// A score takes priority. Status is consulted only when there is no score, so an
			// invalid status is shown only for a missing result.
			if (wrCalculator.Score != null)
			{
				if (wrCalculator.CurveData?.TransducerData?.Transducer != null)
				{
					text += SuiteProps.ResourceEnumString(wrCalculator.CurveData?.TransducerData?.Transducer?.Type, true);
				}

				// The score is rounded, so 92.3 appears as "92%", followed by the level text.
				text += $", {wrCalculator.Score:F0}%\u2009";
				text += GetLevelText(wrCalculator.Level, wrCalculator.MaskingLevel, null);
				text += " " + EnumLocalizationConverter.Convert(wrCalculator.CurveData.AudioMode, "short");
			}
			else if (wrCalculator.Status.IsInvalid())
			{
				text += SuiteProps.ResourceEnumString(wrCalculator.Status, true);
			}
			else
			{
				text += "-";
			}
			return text;
		}

		public string WrText      => GetWrText(false);
		public string WrAidedText => GetWrText(true);

		private string GetMclUclText(bool ucl)
		{
			// Reads the first point of the stored curve directly rather than the Mcl and Ucl
			// properties, so the text can also show the masking level.
			var curve = ucl ? m_uclData : m_mclData;
			var point = curve?.FirstOrDefault();
			var text  = (ucl ? Resources.Ucl : Resources.Mcl) + ":\u2009";
			if (point != null)
			{
				text += GetLevelText(point.Level, point.MaskingLevel, null);
				text = text + " " + EnumLocalizationConverter.Convert(ucl ? m_uclData.AudioMode : m_mclData.AudioMode);
			}
			else
			{
				text += "-";
			}
			return text;
		}

		public string MclText => GetMclUclText(false);
		public string UclText => GetMclUclText(true);

		public string QuickSinText
		{
			get
			{
				// An empty string hides the QuickSIN line when that test is not selected to be
				// shown.
				if (!AudSettings.ShownTestSettings.TestsToShow.Any(t => t == QuickSin))
				{
					return string.Empty;
				}
				var text = Resources.QuickSIN_Short + "\u2009";
				if(QuickSinAvgSNRLoss != null)
				{
					text += $"{QuickSinAvgSNRLoss:F0}\u202F{Resources.dB}";
				}
				else
				{
					text += "-";
				}
				return text;
			}
		}

		private void OnWordRecognitionDataSetCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
		{
			// Move is not listed, so reordering the set does not rebuild WR.
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					UpdateWr();
					break;
			}
		}

		private void OnCurrentSessionCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
		{
			// Any content change except Move re-runs the full lookup for SRT, WR and QuickSin.
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					UpdateData();
					break;
			}
		}

		public double? Mcl
		{
			get => m_mcl;
			set
			{
				// SetProperty returns true only when the value actually changed, so MclText is
				// re-raised only then.
				if (SetProperty(value, ref m_mcl))
				{
					OnPropertyChanged(nameof(MclText));
				}
			}
		}

		public double? Ucl
		{
			get => m_ucl;
			set
			{
				if (SetProperty(value, ref m_ucl))
				{
					OnPropertyChanged(nameof(UclText));
				}
			}
		}

		public OutputsViewModel OutputViewModel
		{
			get => m_outputsViewModel;
			set
			{
				// Assigning the same instance again does nothing. Otherwise the subscription is
				// moved and everything is recomputed, because transducer and audio mode come from
				// the output.
				if (value == m_outputsViewModel)
				{
					return;
				}
				if (m_outputsViewModel != null)
				{
					m_outputsViewModel.PropertyChanged -= OnOutputsViewModelPropertyChanged;
				}
				m_outputsViewModel = value;
				if (m_outputsViewModel != null)
				{
					m_outputsViewModel.PropertyChanged += OnOutputsViewModelPropertyChanged;
				}

				UpdateData();
				OnPropertyChanged(nameof(OutputViewModel));
			}
		}

		private void OnOutputsViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// Only a change of the selected output affects the lookups. Other output properties
			// are ignored.
			if (args.PropertyName == nameof(OutputsViewModel.SelectedOutputViewModel))
			{
				UpdateData();
			}
		}

		public SrtCalculator SrtCalculator => m_srtCalculator;

		public WrCalculator WrCalculator => m_wrCalculator;

		public WrCalculator AidedWrCalculator => m_aidedWrCalculator;

		public double? QuickSinAvgSNRLoss
		{
			get => m_quickSinAvgSNRLoss;
			// QuickSinText is not raised here, because UpdateQuickSin raises it after every
			// assignment.
			set => SetProperty(value, ref m_quickSinAvgSNRLoss);
		}

	}
}
