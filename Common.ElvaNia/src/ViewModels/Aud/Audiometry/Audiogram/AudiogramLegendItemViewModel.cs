/*
 * Builds the legend entry for one audiogram curve: its line colour, dash pattern, masked and
 * unmasked symbol elements, and a text description built from transducer, audio mode, aided state
 * and the PTA, HFA, AI and SII values. The constructor subscribes to the symbol manager, the view
 * settings and the calculators, then builds the symbols and the first description. Symbol changes
 * go through CreateAudioSymbols, which rebuilds the three symbol elements and then calls
 * UpdateAudioSymbols to recompute the visible list and raise change notifications. Calculator
 * results and transducer changes lead to UpdateDescription.
 */
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram
{
    public class AudiogramLegendItemViewModel : LegendItemViewModel
    {
        #region Fields

        /// <summary>
        /// Symbol size used whenever SymbolSize is null.
        /// </summary>
        private const int c_SymbolSize = 12;
        /// <summary>
        /// Null means the default size; a changed value rebuilds every symbol element.
        /// </summary>
        private Double? m_symbolSize;

        private UIElement m_maskedSymbol;
        private UIElement m_unMaskedSymbol;
        /// <summary>
        /// Null when the symbol set has no alternate-masking symbol; UpdateAudioSymbols then uses
        /// the unmasked symbol.
        /// </summary>
        private UIElement m_haveMaskedSymbol;
        /// <summary>
        /// The same list instance is cleared and refilled in place, so bindings learn of new
        /// contents only through the AudioSymbols change notification.
        /// </summary>
        private readonly IList<UIElement> m_audioSymbols = new List<UIElement>();
        private readonly PTACalculator m_ptaCalculator;
        private readonly PTACalculator m_hfaCalculator;
        private readonly AICalculator m_aiCalculator;
        private readonly SIICalculator m_siiCalculator;
        private readonly ISymbolManager m_symbolManager;
        private readonly AudiometryViewSettings m_audViewSettings;

        #endregion

        #region constructor

        public AudiogramLegendItemViewModel(AudiogramCurveViewModel audiogramCurveViewModel)
            : base(audiogramCurveViewModel)
        {
            m_symbolManager = SeldavexServiceProvider.Resolve<ISymbolManager>();
            m_symbolManager.AddWeakPropertyChangeHandler(OnSymbolManagerPropertyChanged);
            m_audViewSettings = audiogramCurveViewModel.AudiometryViewSettings;
            m_audViewSettings.AddWeakPropertyChangeHandler(OnAudiometryViewSettingsPropertyChanged);
            // Needs m_symbolManager and m_audViewSettings already assigned, since building symbols
            // reads both.
            CreateAudioSymbols();
            // PTA and HFA use the same calculator type over the same curve data and differ only in
            // the frequency list taken from the general settings.
            m_ptaCalculator = new PTACalculator(audiogramCurveViewModel.AudSettings.AudiometryGeneralSettings.PTAFrequencies, audiogramCurveViewModel.AudiometryCurveData);
            m_ptaCalculator.AddWeakPropertyChangeHandler(OnAudiogramPropertyChanged);
            m_hfaCalculator = new PTACalculator(audiogramCurveViewModel.AudSettings.AudiometryGeneralSettings.HFAFrequencies, audiogramCurveViewModel.AudiometryCurveData);
            m_hfaCalculator.AddWeakPropertyChangeHandler(OnAudiogramPropertyChanged);
            var audiogramCurveData = audiogramCurveViewModel.AudiometryCurveData;
            m_aiCalculator = new AICalculator(audiogramCurveData);
            m_aiCalculator.AddWeakPropertyChangeHandler(OnAudiogramPropertyChanged);
            // The SII calculator exists only for HL curves that have no transducer or a
            // non-bone-conduction one; otherwise m_siiCalculator stays null and the description
            // leaves SII out.
            if (audiogramCurveData.TransducerData == null || !audiogramCurveData.TransducerData.Type.IsBC())
            {
                if (audiogramCurveData.AudioMode.IsHL())
                {
                    m_siiCalculator = new SIICalculator(audiogramCurveData);
                    m_siiCalculator.AddWeakPropertyChangeHandler(OnAudiogramPropertyChanged);
                }
            }
            // UpdateDescription returns early while m_ptaCalculator is null, so this call gives
            // the first real description once every calculator is built.
            UpdateDescription();
        }

        #endregion

        #region public properties

        public AudiogramCurveViewModel AudiogramCurveViewModel => m_curveViewModel as AudiogramCurveViewModel;

        AudiometryCurveData AudiometryCurveData => AudiogramCurveViewModel?.AudiometryCurveData;

        #endregion

        #region Overrides

        /// <summary>
        /// Moves the curve-data handler from the old curve to the new one; without the removal, the
        /// old curve's changes would still reach this legend item.
        /// </summary>
        protected override void CurveViewModelUpdated(ICurveViewModel oldCurveViewModel, ICurveViewModel newCurveViewModel)
        {
            if (oldCurveViewModel?.CurveData != null)
            {
                oldCurveViewModel.CurveData.PropertyChanged -= OnAudiometryCurveDataPropertyChanged;
            }
            if (newCurveViewModel?.CurveData != null)
            {
                newCurveViewModel.CurveData.PropertyChanged += OnAudiometryCurveDataPropertyChanged;
            }
        }

        public Double? SymbolSize
        {
            get => m_symbolSize;
            set
            {
                // Symbols are rebuilt only when SetProperty reports an actual change.
                if (SetProperty(value, ref m_symbolSize))
                {
                    CreateAudioSymbols();
                }
            }
        }

        /// <summary>
        /// A single representative symbol: the masked one as soon as the curve has any masked
        /// point.
        /// </summary>
        public UIElement AudioSymbol => AudiometryCurveData.HaveMasked ? m_maskedSymbol : m_unMaskedSymbol;

        public IList<UIElement> AudioSymbols => m_audioSymbols;

        #endregion

        #region private methods

        private void CreateAudioSymbols()
        {
            var symbolKey = SymbolKeyExtensions.Create(
                AudiometryCurveData.Earside,
                false,
                AudiometryCurveData.TransducerData?.Transducer?.Type,
                AudiometryCurveData.ThresholdType,
                AudStatus.Valid,
                AudiometryCurveData.IsAided,
                false,
                false);
            // A colour set on the curve overrides the symbol set's line colour; if neither is
            // available, m_lineColor keeps its earlier value. The dash array below behaves the
            // same way.
            if (CurveViewModel.Color != null)
            {
                m_lineColor = CurveViewModel.Color.Value;
            }
            else
            {
                var lineColor = m_symbolManager.GetSymbol(symbolKey)?.LineColor;
                if (lineColor.HasValue)
                {
                    m_lineColor = lineColor.GetValueOrDefault();
                }
            }
            var strokeDashArray = m_symbolManager.GetSymbol(symbolKey)?.StrokeDashArray;
            if (strokeDashArray != null)
            {
                m_lineDashArray = new DoubleCollection(strokeDashArray);
            }
            // The key was built unmasked; the masked variant is derived from it through
            // AddIsMasked so both share earside, transducer and threshold type.
            m_unMaskedSymbol = m_symbolManager.GetSymbolUI(symbolKey, symbolSize: SymbolSize ?? c_SymbolSize);
            m_maskedSymbol = m_symbolManager.GetSymbolUI(symbolKey.AddIsMasked(true), symbolSize: SymbolSize ?? c_SymbolSize);
            // The alternate-masking symbol is requested without a stand-in; it stands for a curve
            // that mixes masked and unmasked points and may be null, in which case the plain
            // unmasked symbol is used instead.
            m_haveMaskedSymbol = m_symbolManager.GetSymbolUI(symbolKey.AddAltMasking(true), symbolSize: SymbolSize ?? c_SymbolSize, createIfNotFound: false);
            UpdateAudioSymbols();
        }

        private void UpdateAudioSymbols()
        {
            m_audioSymbols.Clear();
            // The unmasked-style symbol appears unless every point is masked, or, when every point
            // is masked, if unmasked points exist and the settings show them. Example: IsAllMasked
            // true, HaveUnmasked true, ShowUnmaskedPoints false gives only the masked symbol.
            if (!AudiometryCurveData.IsAllMasked || (AudiometryCurveData.HaveUnmasked && m_audViewSettings.ShowUnmaskedPoints))
            {
                // For a curve with both kinds of points, the alternate-masking symbol replaces the
                // plain unmasked one when the symbol set provides it.
                m_audioSymbols.Add(m_haveMaskedSymbol != null && AudiometryCurveData.HaveMasked ? m_haveMaskedSymbol : m_unMaskedSymbol);
            }
            if (AudiometryCurveData.HaveMasked)
            {
                m_audioSymbols.Add(m_maskedSymbol);
            }
            // Both properties are raised because AudioSymbol also depends on HaveMasked.
            OnPropertyChanged(nameof(AudioSymbols));
            OnPropertyChanged(nameof(AudioSymbol));
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only a change of the current symbol set triggers a rebuild, which picks up that set's
        /// shapes, colours and dash patterns.
        /// </summary>
        void OnSymbolManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ISymbolManager.CurrentSymbolSet):
                    CreateAudioSymbols();
                    break;
            }
        }

        void OnAudiometryCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A comment change only needs forwarding; symbols and description stay as they
                // are.
                case nameof(BaseAudiometryCurveData<AudiometryDataPoint>.Comment):
                    OnPropertyChanged(nameof(Comment));
                    break;
                case nameof(BaseMaskedAudiometryCurveData<AudiometryDataPoint>.HaveMasked):
                case nameof(AudiometryCurveData.IsAllMasked):
                case nameof(AudiometryCurveData.HaveUnmasked):
                    UpdateAudioSymbols();
                    break;
                // The transducer feeds the symbol key and the description text, so both are
                // rebuilt.
                case nameof(BaseAudiometryCurveData<AudiometryDataPoint>.TransducerData):
                    CreateAudioSymbols();
                    UpdateDescription();
                    break;
            }
        }

        /// <summary>
        /// Any property change reported by a calculator rebuilds the description, whatever the
        /// property name.
        /// </summary>
        void OnAudiogramPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateDescription();
        }

        /// <summary>
        /// Only ShowUnmaskedPoints matters here, as it decides whether the unmasked symbol is
        /// listed for a fully masked curve.
        /// </summary>
        private void OnAudiometryViewSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AudiometryViewSettings.ShowUnmaskedPoints):
                    UpdateAudioSymbols();
                    break;
            }
        }

        #endregion

        #region Overrides

        protected override void UpdateDescription()
        {
            // Also returns early when this runs before the constructor has built the calculators.
            if (m_ptaCalculator == null)
            {
                return;
            }
            string description;
            var audiometryCurveData = AudiometryCurveData;
            // Threshold curves describe the transducer and scores; other threshold types name
            // the threshold type and append the transducer name only when one is set.
            if (audiometryCurveData.ThresholdType == ThresholdType.Threshold)
            {
                description = audiometryCurveData.TransducerShortName;
                if (string.IsNullOrEmpty(description))
                {
                    // Fallback order: the curve's transducer short name, then the localised
                    // transducer type, then the localised Phones value.
                    description = EnumLocalizationConverter.Convert(audiometryCurveData.TransducerData?.Transducer?.Type, "short");
                }
                if (string.IsNullOrEmpty(description))
                {
                    description = EnumLocalizationConverter.Convert(TransducerType.Phones, "short");
                }
                if (audiometryCurveData.AudioMode != AudioMode.HL)
                {
                    // A thin space (U+2009) joins the mode to the transducer text; the HL mode
                    // adds nothing.
                    description += "\u2009" + EnumLocalizationConverter.Convert(audiometryCurveData.AudioMode, "short");
                }
                if (audiometryCurveData.IsAided)
                {
                    description += ", " + Resources.Aided_String;
                }
                if (m_ptaCalculator.PTAValue.HasValue)
                {
                    description += $", {Resources.PTA}:\u2009{m_ptaCalculator.PTAValue}";
                }
                if (m_hfaCalculator.PTAValue.HasValue)
                {
                    description += $", {Resources.HFA}:\u2009{m_hfaCalculator.PTAValue}";
                }
                if (m_aiCalculator?.AIValue.HasValue == true)
                {
                    // AI is stored as a fraction and shown as a rounded percentage: 0.456 becomes
                    // 45.6 and then "46%" under the N0 format.
                    description += string.Format(", {0}:\u2009{1:N0}%", Resources.AI, m_aiCalculator.AIValue * 100);
                }
                if (m_siiCalculator?.SII.HasValue == true)
                {
                    description += string.Format(", {0}:\u2009{1:N0}%", Resources.SII, m_siiCalculator.SII * 100);
                }
            }
            else
            {
                // Non-threshold curves carry no score values even when calculators hold them.
                description = EnumLocalizationConverter.Convert(audiometryCurveData.ThresholdType, "short");
                if (audiometryCurveData.AudioMode != AudioMode.HL)
                {
                    description += "\u2009" + EnumLocalizationConverter.Convert(audiometryCurveData.AudioMode, "short");
                }
                if (!string.IsNullOrEmpty(audiometryCurveData.TransducerShortName))
                {
                    description += ", " + audiometryCurveData.TransducerShortName;
                }
            }
            // Description is assigned once, after the whole string is built.
            Description = description;
        }

        #endregion
    }
}
