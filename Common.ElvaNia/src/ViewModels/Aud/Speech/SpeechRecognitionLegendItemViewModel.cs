/*
 * Builds the legend entry for a speech recognition curve. It takes the masked and unmasked symbols
 * and the line colour from the symbol manager, and composes a description from the transducer, the
 * aided state and the SRT result. It keeps its own SrtCalculator, separate from the curve view
 * model's, built from the application AudSettings; changes on that calculator refresh AudioSymbol
 * and the description. A settings change feeds the calculation method into the calculator, and a
 * symbol set change rebuilds the symbols and colour. A transducer change on the curve data
 * rebuilds the symbols, and CurveViewModelUpdated moves that curve data subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Symbol;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Color = System.Windows.Media.Color;
using Resources = Common.Localization.Properties.Resources;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
	public class SpeechRecognitionLegendItemViewModel: LegendItemViewModel
	{
		#region Fields

		private UIElement m_unMaskedSymbol;
		private UIElement m_maskedSymbol;

		private readonly ISymbolManager m_symbolManager;
		private readonly AudSettings m_audSettings;
		private SrtCalculator m_srtCalculator;

		#endregion Fields

		#region Constructors

		public SpeechRecognitionLegendItemViewModel(SpeechRecognitionCurveViewModel srtCurveViewModel):base(srtCurveViewModel)
		{
			// The settings and the symbol manager are resolved from the service provider rather
			// than passed in.
			ISettingsManager settingsManager = SeldavexServiceProvider.Resolve<ISettingsManager>();
			m_audSettings = settingsManager.GetSetting<AudSettings>();
			m_audSettings.SpeechRecognitionSettings.AddWeakPropertyChangeHandler(OnSrtSettingsPropertyChanged);

			m_symbolManager = SeldavexServiceProvider.Resolve<ISymbolManager>();
			m_symbolManager.AddWeakPropertyChangeHandler(OnSymbolManagerPropertyChanged);

			m_srtCalculator = new SrtCalculator(m_audSettings.SpeechRecognitionSettings.SrtCalcualtionMethod, 
			SpeechCurveData, m_audSettings.GeneralSpeechSettings.NormCurveSettings.SelectedCurve?.Curves);

			m_srtCalculator.PropertyChanged += OnSrtCalculatorPropertyChanged;

			// One key serves both symbols; the masked one only adds the masked flag.
			SymbolKey key = CreateSymbolKey();

			// ReSharper disable once PossibleInvalidOperationException
			m_lineColor = srtCurveViewModel.Color ?? m_symbolManager.GetSymbol(key)?.LineColor;

			m_unMaskedSymbol = m_symbolManager.GetSymbolUI(key);
			m_maskedSymbol = m_symbolManager.GetSymbolUI(key.AddIsMasked(true));

			// The ear side's colour is used only when no colour was chosen just above.
			m_lineColor = m_lineColor ?? SpeechCurveData.Earside.GetLineColor();

			Comment = SpeechCurveData.Comment;

			UpdateDescription();
		}

		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// The symbol key of this curve: its ear side, transducer type, threshold type and aided state.
		/// </summary>
		private SymbolKey CreateSymbolKey()
		{
			// ReSharper disable once UseDeconstruction
			return SymbolKeyExtensions.Create(SpeechCurveData.Earside, false,
				SpeechCurveData.TransducerData?.Transducer?.Type,
				SpeechCurveData.ThresholdType,
				AudStatus.Tested,
				SpeechCurveData.IsAided);
		}

		/// <summary>
		/// On a symbol set change, the colour comes only from the new symbol and falls back to
		/// black; neither the curve's own colour nor the ear side colour is consulted here.
		/// </summary>
		private void OnSymbolManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(ISymbolManager.CurrentSymbolSet))
			{
				SymbolKey key = CreateSymbolKey();

				UnMaskedSymbol = m_symbolManager.GetSymbolUI(key);
				LineColor = m_symbolManager.GetSymbol(key)?.LineColor ?? Colors.Black;

				MaskedSymbol = m_symbolManager.GetSymbolUI(key.AddIsMasked(true));
			}
		}

		protected override void UpdateDescription()
		{
			// Returns early while no calculator is set, leaving Description as it was.
			if (m_srtCalculator == null) { return; }

			// Starts from the transducer's long local name, which may be null; string
			// concatenation then treats it as empty.
			String description = SpeechCurveData.TransducerData?.Transducer?.LongLocalName;

			// ReSharper disable once SwitchStatementMissingSomeCases
			switch (SpeechCurveData.ThresholdType)
			{
				case ThresholdType.Threshold:
				case ThresholdType.Discomfort:
					if (SpeechCurveData.IsAided) { description += ", " + Resources.Aided_String; }

					// Level and score are appended only when both exist. For example, an aided
					// curve at level 34.6 with masking 50, a score of 82.4 and a valid status
					// gives the transducer name, the aided text, "35 (50) dB" with the short audio
					// mode, and then "82 %". N0 rounds each number to a whole value, and thin
					// spaces separate the units. An invalid status replaces the score with the
					// status's short form.
					if (m_srtCalculator.Level.HasValue && m_srtCalculator.Score.HasValue)
					{
						if (m_srtCalculator.MaskingLevel.HasValue)
						{
							description += $", {m_srtCalculator.Level.Value:N0}\u2009({m_srtCalculator.MaskingLevel.Value:N0})\u2009{Resources.dB}\u2009{SpeechCurveData.AudioMode.Convert("short")}, ";
						}
						else
						{
							description += $", {m_srtCalculator.Level.Value:N0}\u2009{Resources.dB}\u2009{SpeechCurveData.AudioMode.Convert("short")}, ";
						}

						if (m_srtCalculator.Status.IsInvalid()) { description += m_srtCalculator.Status.Convert("short"); }
						else { description += $"{m_srtCalculator.Score.Value:N0}\u2009%"; }
					}

					break;

				case ThresholdType.MCL:
				case ThresholdType.UCL:
				case ThresholdType.Tolerance:
					// These types show only the current data point's level, written in its default
					// string form rather than with N0.
					if (SpeechCurveData?.CurrentDataPoint!=null)
					{
						description += String.Format(", {0}\u2009{1}\u2009{2}", SpeechCurveData.CurrentDataPoint.Level, Resources.dB, SpeechCurveData.AudioMode.Convert("short"));
					}

					break;
			}

			Description = description;
		}

		#endregion Private Methods

		#region Properties

		public SpeechRecognitionCurveViewModel SpeechRecognitionCurveViewModel => CurveViewModel as SpeechRecognitionCurveViewModel;

		private SpeechRecognitionCurveData SpeechCurveData => SpeechRecognitionCurveViewModel?.SpeechRecognitionCurveData;

		/// <summary>
		/// Picks one of the two symbols by the calculator's masked state; the handlers below raise
		/// its change when MaskingLevel or Status changes.
		/// </summary>
		public UIElement AudioSymbol => m_srtCalculator.IsMasked ? m_maskedSymbol : m_unMaskedSymbol;

		public UIElement UnMaskedSymbol
		{
			get => m_unMaskedSymbol;
			private set { SetProperty(value, ref m_unMaskedSymbol); }
		}

		public UIElement MaskedSymbol
		{
			get => m_maskedSymbol;
			private set { SetProperty(value, ref m_maskedSymbol); }
		}

		public SrtCalculator SrtCalculator
		{
			get => m_srtCalculator;
			set { SetProperty(value, ref m_srtCalculator); }
		}

		#endregion Properties

		#region Event Handlers

		/// <summary>
		/// Any other calculator property, such as Level or Score, only refreshes the description.
		/// </summary>
		private void OnSrtCalculatorPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(SrtCalculator.MaskingLevel):
					OnPropertyChanged(nameof(AudioSymbol));
					break;

				case nameof(SrtCalculator.Status):
					OnPropertyChanged(nameof(AudioSymbol));
					UpdateDescription();
					break;

				default:
					UpdateDescription();
					break;
			}
		}

		private void OnSrtCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(SpeechRecognitionCurveData.TransducerData):
					// The symbols are keyed on the transducer type, so they are made anew.
					SymbolKey key = CreateSymbolKey();
					UnMaskedSymbol = m_symbolManager.GetSymbolUI(key);
					MaskedSymbol = m_symbolManager.GetSymbolUI(key.AddIsMasked(true));
					OnPropertyChanged(nameof(AudioSymbol));
					UpdateDescription();
					break;
			}
		}

		private void OnSrtSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(SpeechRecognitionSettings.SrtCalcualtionMethod):
					// The sender is checked so that only a SpeechRecognitionSettings instance
					// supplies the new method.
					if (sender is SpeechRecognitionSettings srtSettings)
					{
						SrtCalculator.SrtCalculationMethod = srtSettings.SrtCalcualtionMethod;
					}

					break;
			}
		}

		#endregion Event Handlers

		#region Overrides of LegendItemViewModel

		/// <summary>
		/// Moves the transducer handler from the old curve data to the new one, so only the current
		/// curve's changes rebuild the symbols.
		/// </summary>
		protected override void CurveViewModelUpdated(ICurveViewModel oldCurveViewModel, ICurveViewModel newCurveViewModel)
		{
			if (oldCurveViewModel?.CurveData != null)
			{
				oldCurveViewModel.CurveData.PropertyChanged -= OnSrtCurveDataPropertyChanged;
			}

			if (newCurveViewModel != null)
			{
				newCurveViewModel.CurveData.PropertyChanged += OnSrtCurveDataPropertyChanged;
			}
		}

		#endregion Overrides of LegendItemViewModel
	}
}
