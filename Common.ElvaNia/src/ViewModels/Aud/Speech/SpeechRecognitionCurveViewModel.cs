/*
 * Presents one speech recognition threshold curve. It owns an SrtCalculator built from the
 * configured calculation method, the curve data and the selected norm curves, and it keeps the
 * calculator's method and IsShowingSrt in step with the settings. When a speech test is given, it
 * also tracks whether this curve matches the test's aided state and ear side, and mirrors the
 * test's level. Without a test, IsCurrentCurve and Level keep their defaults, false and zero.
 */
using System;
using System.ComponentModel;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Common.Localization.Properties;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
	public class SpeechRecognitionCurveViewModel: BaseSpeechCurveViewModel<SpeechRecognitionCurveData>
	{
		#region Fields

		private readonly ISpeechTestViewModel m_speechRecognitionTest;

		private readonly ISpeechDataViewModel m_speechRecognitionData;

		private readonly SpeechRecognitionSettings m_settings;
		private readonly SrtCalculator m_srtCalculator;

		private Boolean m_isShowingNotCurrent;
		private Boolean m_showScoresUsedForSrtCalc;
		private Boolean m_isShowingSrt;
		private Boolean m_isCurrentCurve;
		private Int32 m_level;

		#endregion Fields

		#region Constructors

		public SpeechRecognitionCurveViewModel(SpeechRecognitionCurveData srtCurveData, 
			ISpeechDataViewModel speechData, ISpeechTestViewModel speechTest = null): base(srtCurveData)
		{
			m_speechRecognitionData = speechData;
			m_speechRecognitionTest = speechTest;

			m_settings = m_speechRecognitionData.AudSettings.SpeechRecognitionSettings;
			m_settings.PropertyChanged += OnSettingsPropertyChanged;

			// SelectedCurve may be null, in which case the calculator receives null norm curves.
			m_srtCalculator = new SrtCalculator(m_settings.SrtCalcualtionMethod, 
				srtCurveData, m_speechRecognitionData.AudSettings.GeneralSpeechSettings.NormCurveSettings.SelectedCurve?.Curves);

			IsShowingSrt = m_srtCalculator.SrtCalculationMethod != SrtCalculationMethod.None;

			if (m_speechRecognitionTest != null)
			{
				m_speechRecognitionTest.PropertyChanged += OnSpeechRecognitionTestPropertyChanged;
				UpdateCurrentCurve();
				Level = m_speechRecognitionTest.Level;
			}
		}

		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// Only the aided state and the ear side are compared; a transducer change re-runs this
		/// method but does not enter the comparison.
		/// </summary>
		private void UpdateCurrentCurve()
		{
			IsCurrentCurve = SpeechCurveData.IsAided == m_speechRecognitionTest.IsAided && SpeechCurveData.Earside == m_speechRecognitionTest.EarsideController.Earside;
		}

		private void OnSpeechRecognitionTestPropertyChanged(Object sender, PropertyChangedEventArgs args)
		{
			// ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
			switch (args.PropertyName)
			{
				// This case is matched as a literal property name rather than through nameof.
				case "Earside":
				case nameof(ISpeechTestViewModel.Transducer):
				case nameof(ISpeechTestViewModel.IsAided):
					UpdateCurrentCurve();
					break;

				case nameof(ISpeechTestViewModel.Level):
					Level = m_speechRecognitionTest.Level;
					break;
			}
		}

		private void OnSettingsPropertyChanged(Object sender, PropertyChangedEventArgs args)
		{
			// ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
			switch (args.PropertyName)
			{
				// The flag and the calculator are updated together, so the SRT is shown exactly
				// when a calculation method other than None is selected.
				case nameof(SpeechRecognitionSettings.SrtCalcualtionMethod):
					IsShowingSrt = m_settings.SrtCalcualtionMethod != SrtCalculationMethod.None;
					m_srtCalculator.SrtCalculationMethod = m_settings.SrtCalcualtionMethod;
					break;

				case nameof(SpeechRecognitionSettings.ShowOnlyCurrentScore):
					// This path ignores IsCurrentCurve, as does the IsCurrentCurve setter.
					IsShowingNotCurrent = !m_settings.ShowOnlyCurrentScore;
					break;
			}
		}

		#endregion Private Methods

		#region Properties

		public SpeechRecognitionCurveData SpeechRecognitionCurveData
		{
			get { return m_speechCurveData; }
		}

		public Boolean IsShowingNotCurrent
		{
			get { return m_isShowingNotCurrent; }
			set { SetProperty(value, ref m_isShowingNotCurrent); }
		}

		public Boolean ShowScoresUsedForSrtCalc
		{
			get { return m_showScoresUsedForSrtCalc; }
			set { SetProperty(value, ref m_showScoresUsedForSrtCalc); }
		}

		public Boolean IsShowingSrt
		{
			get { return m_isShowingSrt; }
			set { SetProperty(value, ref m_isShowingSrt); }
		}

		/// <summary>
		/// True for every data test id except Adaptive.
		/// </summary>
		public Boolean IsShowingSimpleSrt => m_speechRecognitionData.DataTestId != TestId.Adaptive;

		public SrtCalculator SrtCalculator => m_srtCalculator;

		/// <summary>
		/// When the value actually changes, IsShowingNotCurrent is reset to the negation of
		/// ShowOnlyCurrentScore. For example, a curve that matches the test goes from false to true
		/// in the constructor and so takes that value. A curve that never matches keeps
		/// IsShowingNotCurrent false until ShowOnlyCurrentScore itself changes.
		/// </summary>
		public Boolean IsCurrentCurve
		{
			get => m_isCurrentCurve;
			set
			{
				if (SetProperty(value, ref m_isCurrentCurve))
				{
					IsShowingNotCurrent = !m_settings.ShowOnlyCurrentScore;
				}
			}
		}

		private Int32 Level
		{
			get => m_level;
			set => SetProperty(value, ref m_level);
		}

		public override string Description => Resources.Srt + ", " + base.Description;

		/// <summary>
		/// Adaptive data gives 1.0, Automated gives 0.25, and any other test id gives 0.75.
		/// </summary>
		public Double? SrtOpacity => m_speechRecognitionData.DataTestId == TestId.Adaptive ? 1.0 :
			m_speechRecognitionData.DataTestId == TestId.Automated ? 0.25 :
			0.75;

		/// <summary>
		/// A speech recognition curve sets no word recognition opacity.
		/// </summary>
		public Double? WrOpacity => null;

		#endregion Properties
	}
}
