/*
 * Sets up the audiogram graph shown during the tinnitus test, with levels from -10 to 120 and
 * frequencies up to 12500 on the standard range, plus an overlay built from the test view model.
 * The graph starts on the selected signal's ear side, or on both ears when none is selected. It
 * takes its transducer and general settings from the test view model, and its snapping methods
 * clamp frequency and level to the graph's start and stop values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings;
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Modules.AudModule.Tinnitus.Views;
using Modules.BaseModule.ViewModels;

namespace Modules.AudModule.Tinnitus.ViewModels
{
    public class TinnitusGraphViewModel : BaseAudiogramGraphViewModel
    {
        private readonly TinnitusTestViewModel m_tinnitusTestViewModel;

        public TinnitusGraphViewModel(TinnitusTestViewModel tinTestVm, IObservableCollection<AudiogramCurveViewModel> audiograms)
            : base(tinTestVm.SelectedSignal?.Earside ?? Earside.Both, audiograms, tinTestVm.EarsideController, false)
        {
            m_tinnitusTestViewModel = tinTestVm;
            // Level limits and the y-axis share the same -10 to 120 span, so a snapped level
            // always falls inside the drawn area.
            m_startLevel = -10;
            m_stopLevel = 120;

            m_graphYMax = 120;
            m_graphYMin = -10;
            m_graphXMax = 12500;

            // StopFrequency is set to the x-axis maximum of 12500.
            StopFrequency = m_graphXMax;
            FrequencyRange = FrequencyRange.Standard;

            ExtensionOverlay = new TinnitusGraphExtension(tinTestVm);
            ClickCommand = new GenericManualCommand<Point>(OnClick);
        }

        public override ITransducer Transducer => m_tinnitusTestViewModel?.Transducer;

        public GeneralSettings GeneralSettings => m_tinnitusTestViewModel?.GeneralSettings;

        public ICommand ClickCommand { get; private set; }

        /// <summary>
        /// Rounds halves away from zero, then clamps to the start and stop frequency; for example,
        /// 250.5 becomes 251.
        /// </summary>
        protected override int RoundFrequency(double doubleValue)
        {
            var value = (int)Math.Round(doubleValue, MidpointRounding.AwayFromZero);
            if (value < m_startFrequency)
            {
                value = m_startFrequency;
            }

            if (value > m_stopFrequency)
            {
                value = m_stopFrequency;
            }

            return value;
        }

        protected override int RoundLevel(double doubleValue)
        {
            // Math.Round without a mode rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            // The result is then clamped to the constructor's -10..120, so 130.4 becomes 120.
            var value = (int)Math.Round(doubleValue);
            if (value < m_startLevel)
            {
                value = m_startLevel;
            }

            if (value > m_stopLevel)
            {
                value = m_stopLevel;
            }

            return value;
        }

        private void OnClick(Point point)
        {
        }
    }
}
