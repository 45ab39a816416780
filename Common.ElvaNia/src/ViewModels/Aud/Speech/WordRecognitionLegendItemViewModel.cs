/*
 * Builds the legend entry for one word recognition curve: a text description and a list of audio
 * symbols in unmasked and masked variants. The constructor resolves the aud settings and symbol
 * manager and creates a WrCalculator from the settings' calculation method and score plus the
 * curve data. It then builds the symbols, copies the curve comment, and fills the description and
 * the symbol list. After that, change notifications drive the updates: symbol set or transducer
 * changes rebuild the symbols, and calculator changes refresh either the symbol list (for
 * IsMasked) or the description. Curve masking flags refresh the symbol list, and settings changes
 * are pushed into the existing calculator. CreateAudioSymbols has to run before
 * UpdateAudioSymbols, because the latter only arranges the two cached symbol elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Symbol;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
    /// <summary>
    /// View model for a speech legend item
    /// </summary>
    public class WordRecognitionLegendItemViewModel : LegendItemViewModel
    {
        #region Fields
        /// <summary>
        /// The un masked symbol
        /// </summary>
        private UIElement m_unMaskedSymbol;

        /// <summary>
        /// The masked symbol
        /// </summary>
        private UIElement m_maskedSymbol;


        /// <summary>
        /// The Symbol Manager
        /// </summary>
        private readonly ISymbolManager m_symbolManager;

        /// <summary>
        /// Settings for aud
        /// </summary>
        private readonly AudSettings m_audSettings;

        /// <summary>
        /// The wr calculator
        /// </summary>
        private WrCalculator m_wrCalculator;

        /// <summary>
        /// The audio symbols
        /// </summary>
        private readonly IList<UIElement> m_audioSymbols = new ObservableCollection<UIElement>();

        #endregion //Fields


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WordRecognitionLegendItemViewModel"/> class.
        /// </summary>
        /// <param name="wrCurveViewModel">The wordRec curve view model.</param>
        public WordRecognitionLegendItemViewModel(WordRecognitionCurveViewModel wrCurveViewModel) :
            base(wrCurveViewModel)
        {
            // Settings and symbol manager come from the service locator and get weak handlers,
            // while the calculator created below is subscribed with a normal event handler.
            var settingsManager = SeldavexServiceProvider.Resolve<ISettingsManager>();
            m_audSettings = settingsManager.GetSetting<AudSettings>();
            // Of the word recognition settings, only calculation method and score changes are
            // acted on; see OnWordRecognitionSettingsPropertyChanged.
            AddWeakPropertyChangeHandler(m_audSettings.WordRecognitionSettings, OnWordRecognitionSettingsPropertyChanged);

            m_symbolManager = SeldavexServiceProvider.Resolve<ISymbolManager>();
            AddWeakPropertyChangeHandler(m_symbolManager, OnSymbolManagerPropertyChanged);

            // The calculator is built from the current settings and the curve data;
            // UpdateDescription and UpdateAudioSymbols return early until this field is set.
            m_wrCalculator = new WrCalculator(WrSettings.WrCalcualtionMethod, WrSettings.WrCalculationScore, SpeechCurveData);
            m_wrCalculator.PropertyChanged += OnWrCalculatorPropertyChanged;

            // Order matters: the symbols must exist before UpdateAudioSymbols places them in the
            // list, and the description reads values from the calculator created above.
            CreateAudioSymbols();
            Comment = SpeechCurveData.Comment;
            UpdateDescription();
            UpdateAudioSymbols();
        }
        #endregion //Constructors


        #region Private Properties
        /// <summary>
        /// Gets the <see cref="WordRecognitionSettings"/>.
        /// </summary>
        private WordRecognitionSettings WrSettings => m_audSettings.WordRecognitionSettings;
        #endregion //Private Properties


        #region Public Properties

        /// <summary>
        /// Gets the wordRec curve view model.
        /// </summary>
        public WordRecognitionCurveViewModel WordRecognitionCurveViewModel => CurveViewModel as WordRecognitionCurveViewModel;

        /// <summary>
        /// Gets the wordRec Curve Data.
        /// </summary>
        private WordRecognitionCurveData SpeechCurveData => WordRecognitionCurveViewModel?.WordRecognitionCurveData;
        #endregion //Public Properties


        #region Base class overrides

        /// <summary>
        /// Called when the CurveViewModel has been updated.
        /// </summary>
        protected override void CurveViewModelUpdated(ICurveViewModel oldCurveViewModel, ICurveViewModel newCurveViewModel)
        {
            // Detaching from the old curve data before attaching to the new keeps only the current
            // curve's notifications routed here; the pattern match skips null view models and
            // curve data without change notification.
            if (oldCurveViewModel?.CurveData is INotifyPropertyChanged oldCurveData)
            {
                oldCurveData.PropertyChanged -= OnWrCurveDataPropertyChanged;
            }

            if (newCurveViewModel?.CurveData is INotifyPropertyChanged newCurveData)
            {
                newCurveData.PropertyChanged += OnWrCurveDataPropertyChanged;
            }
        }
        #endregion //Base class overrides


        #region Private methods


        /// <summary>
        /// Called when symbol manager properties changed.
        /// </summary>
        private void OnSymbolManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of the current symbol set matters; the symbols are rebuilt from the
            // new set and then rearranged, since the list still holds the old elements.
            switch (args.PropertyName)
            {
                case nameof(ISymbolManager.CurrentSymbolSet):
                    CreateAudioSymbols();
                    UpdateAudioSymbols();
                    break;
            }
        }

        /// <summary>
        /// Creates the audio symbols.
        /// </summary>
        private void CreateAudioSymbols()
        {
            // The key combines the curve's ear side, transducer type, threshold type and aided
            // state with fixed values for the other parts; the same key drives both the color
            // lookup and both symbol elements.
            var symbolKey = SymbolKeyExtensions.Create
            (
                SpeechCurveData.Earside,
                false,
                SpeechCurveData.TransducerData?.Transducer?.Type,
                SpeechCurveData.ThresholdType,
                AudStatus.Symbol,
                SpeechCurveData.IsAided,
                false,
                false
            );

            // An explicit curve color wins; otherwise the symbol's line color is used, and if that
            // is null too, m_lineColor keeps whatever value it already had.
            if (CurveViewModel.Color != null)
            {
                m_lineColor = CurveViewModel.Color.Value;
            }
            else
            {
                var symbol = m_symbolManager.GetSymbol(symbolKey);
                if (symbol?.LineColor != null)
                {
                    var symbolColor = symbol.LineColor;
                    m_lineColor = symbolColor;
                }
            }

            // Both variants come from one key, the masked one differing only by AddIsMasked(true).
            // The fields are written directly, so no change notice goes out here; callers follow
            // with UpdateAudioSymbols.
            m_unMaskedSymbol = m_symbolManager.GetSymbolUI(symbolKey);
            m_maskedSymbol = m_symbolManager.GetSymbolUI(symbolKey.AddIsMasked(true));

        }



        /// <summary>
        /// Updates the symbol based on the masked/unmasked state.
        /// </summary>
        protected void UpdateAudioSymbols()
        {
            // Returns early when called before the constructor has created the calculator.
            if (m_wrCalculator == null) return;

            // The same collection instance is cleared and refilled, so bindings to AudioSymbols
            // receive the clear and add notifications instead of losing track of a replaced list.
            m_audioSymbols.Clear();
            // Without masked data, only the unmasked symbol is shown. With masked data, the symbol
            // matching the calculator's masked state comes first, and the unmasked one is omitted
            // when the curve data itself is masked. Example: HaveMasked true, calculator masked
            // and curve IsMasked false gives masked then unmasked; the same with an unmasked
            // calculator gives unmasked then masked.
            if (SpeechCurveData.HaveMasked)
            {
                if (m_wrCalculator.IsMasked)
                {
                    m_audioSymbols.Add(m_maskedSymbol);
                    if (!SpeechCurveData.IsMasked)
                        m_audioSymbols.Add(m_unMaskedSymbol);
                }
                else
                {
                    if (!SpeechCurveData.IsMasked)
                        m_audioSymbols.Add(m_unMaskedSymbol);

                    m_audioSymbols.Add(m_maskedSymbol);
                }
            }
            else
                m_audioSymbols.Add(m_unMaskedSymbol);

            // AudioSymbol depends on the calculator's IsMasked, so it is announced together with
            // the list.
            OnPropertyChanged(nameof(AudioSymbols));
            OnPropertyChanged(nameof(AudioSymbol));
        }

        /// <summary>
        /// Updates the Word Recognition description
        /// </summary>
        protected override void UpdateDescription()
        {
            // Same guard as in UpdateAudioSymbols: nothing is built before the calculator exists.
            if (m_wrCalculator == null)
                return;

            // The text starts with the transducer's long name, which is null when no transducer
            // data exists; every part below is appended with a leading comma.
            string description = SpeechCurveData.TransducerData?.Transducer?.LongLocalName;

            switch (SpeechCurveData.ThresholdType)
            {
                case ThresholdType.Threshold:
                    {
                        if (SpeechCurveData.IsAided)
                            description = description + ", " + Resources.Aided_String;
                        // Level and score are both required; without them, a Threshold curve shows
                        // only the name and the aided marker.
                        if (m_wrCalculator.Level.HasValue && m_wrCalculator.Score.HasValue)
                        {
                            // A both-ears curve with a second level shows left and right levels
                            // separately. Example: Level 65, Level2 70 and Score 88 give ", 65
                            // dB(Left)/70 dB(Right) mode, 88 %" with localized dB, ear and mode
                            // strings and thin spaces. N0 rounds each number to a whole value.
                            if (m_wrCalculator.CurveData.Earside == Earside.Both &&
                                m_wrCalculator.Level2.HasValue)
                            {
                                description += string.Format(", {0:N0}\u2009{1}({2})/{3:N0}\u2009{4}({5})\u2009{6}, {7:N0}\u2009%",
                                    m_wrCalculator.Level.Value,
                                    Resources.dB,
                                    Resources.Left,
                                    m_wrCalculator.Level2.Value,
                                    Resources.dB,
                                    Resources.Right,
                                    EnumLocalizationConverter.Convert(SpeechCurveData.AudioMode, "short"),
                                    m_wrCalculator.Score.Value);
                            }
                            else
                            {
                                // A masking level goes in parentheses after the level, for example
                                // ", 65 (40) dB mode, 88 %" for level 65, masking 40 and score 88.
                                if (m_wrCalculator.MaskingLevel.HasValue)
                                {
                                    description += string.Format(", {0:N0}\u2009({1:N0})\u2009{2}\u2009{3}, {4:N0}\u2009%",
                                    m_wrCalculator.Level.Value,
                                    m_wrCalculator.MaskingLevel.Value,
                                    Resources.dB,
                                    EnumLocalizationConverter.Convert(SpeechCurveData.AudioMode, "short"),
                                    m_wrCalculator.Score.Value);
                                }
                                else
                                {
                                    description += string.Format(", {0:N0}\u2009{1}\u2009{2}, {3:N0}\u2009%",
                                    m_wrCalculator.Level.Value,
                                    Resources.dB,
                                    EnumLocalizationConverter.Convert(SpeechCurveData.AudioMode, "short"),
                                    m_wrCalculator.Score.Value);
                                }
                            }
                        }
                    }
                    break;

                case ThresholdType.MCL:
                case ThresholdType.UCL:
                    {
                        // MCL and UCL show a single point's level without a score, taken from the
                        // current data point or else the first point; this branch adds no aided
                        // marker.
                        var dataPoint = SpeechCurveData?.CurrentDataPoint ?? SpeechCurveData?.FirstOrDefault();
                        if (dataPoint != null)
                        {
                            // The masking level is again shown in parentheses, for example ", 80
                            // (50) dB mode" for level 80 and masking 50.
                            if (dataPoint.MaskingLevel != null)
                            {
                                description +=
                                    string.Format(", {0:N0}\u2009({1:N0})\u2009{2}\u2009{3}",
                                        dataPoint.Level,
                                        dataPoint.MaskingLevel.Value,
                                        Resources.dB,
                                        EnumLocalizationConverter.Convert(SpeechCurveData.AudioMode, "short"));
                            }
                            else
                            {
                                description +=
                                    string.Format(", {0:N0}\u2009{1}\u2009{2}",
                                        dataPoint.Level,
                                        Resources.dB,
                                        EnumLocalizationConverter.Convert(SpeechCurveData.AudioMode, "short"));
                            }
                        }
                    }
                    break;
            }

            // Threshold types other than Threshold, MCL and UCL leave only the transducer name.
            Description = description;

        }



        /// <summary>
        /// Called when the Word Recognition Calculator property changes.
        /// </summary>
        private void OnWrCalculatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A masked-state change only reorders the symbols; every other calculator
                // property, such as level or score, rebuilds the description.
                case nameof(WrCalculator.IsMasked):
                    UpdateAudioSymbols();
                    break;
                default:
                    UpdateDescription();
                    break;
            }
        }

        /// <summary>
        /// Called when the Word Recognition Curve Data property changes.
        /// </summary>
        private void OnWrCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new transducer changes both the symbol key and the name in the description, so
                // the symbols are rebuilt before being arranged and then the text is renewed.
                // Other curve data properties are ignored here.
                case nameof(SpeechCurveData.TransducerData):
                    CreateAudioSymbols();
                    UpdateAudioSymbols();
                    UpdateDescription();
                    break;
                case nameof(SpeechCurveData.IsMasked):
                case nameof(SpeechCurveData.HaveMasked):
                    UpdateAudioSymbols();
                    break;
            }
        }

        /// <summary>
        /// Called when Word Recognition Settings has changed.
        /// </summary>
        private void OnWordRecognitionSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(WordRecognitionSettings.WrCalcualtionMethod):
                case nameof(WordRecognitionSettings.WrCalculationScore):
                    // Both values are copied into the existing calculator whichever one changed,
                    // so the calculator and its event subscription from the constructor stay in
                    // place.
                    if (sender is WordRecognitionSettings settings)
                    {
                        WRCalculator.WrCalculationMethod = settings.WrCalcualtionMethod;
                        WRCalculator.WrCalculationScore = settings.WrCalculationScore;
                    }
                    break;
            }
        }
        #endregion //Private methods


        #region Public Properties


        /// <summary>
        /// Gets the audio symbol.
        /// </summary>
        public UIElement AudioSymbol => m_wrCalculator.IsMasked ? m_maskedSymbol : m_unMaskedSymbol;

        /// <summary>
        /// Gets the audio symbols.
        /// </summary>
        public IList<UIElement> AudioSymbols => m_audioSymbols;

        /// <summary>
        /// Exposes the cached unmasked element; the private setter raises change notification, but
        /// CreateAudioSymbols writes the backing field without going through it.
        /// </summary>
        public UIElement UnMaskedSymbol
        {
            get { return m_unMaskedSymbol; }
            private set { SetProperty(value, ref m_unMaskedSymbol, nameof(UnMaskedSymbol)); }
        }


        /// <summary>
        /// Exposes the cached masked element, which is also assigned directly by CreateAudioSymbols
        /// rather than through this setter.
        /// </summary>
        public UIElement MaskedSymbol
        {
            get { return m_maskedSymbol; }
            private set { SetProperty(value, ref m_maskedSymbol, nameof(MaskedSymbol)); }
        }


        /// <summary>
        /// Gets the Word Recognition (WRS) calculator.
        /// </summary>
        public WrCalculator WRCalculator
        {
            // Returns the calculator created in the constructor; when the word recognition
            // settings change, its method and score are updated in place.
            get => m_wrCalculator;
            set => SetProperty(value, ref m_wrCalculator, nameof(WRCalculator));
        }
        #endregion //Public Properties

    }
}
