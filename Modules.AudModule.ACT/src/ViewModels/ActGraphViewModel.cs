/*
 * Sets up an ACT graph with a fixed X range of trials and a contrast Y range, and exposes the data
 * view model's curve. It also re-raises that model's curve change notice, so views bound here
 * redraw when a new curve arrives.
 */
using System.ComponentModel;
using Common.Data.Aud.ACT;
using Common.ElvaNia.Module.ViewModels.Aud.ACT;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Modules.AudModule.ACT.ViewModels
{
    /// <summary>
    /// Graph of an ACT run: the contrast level (-4 to 16 dB nCL) of each trial, with the live state
    /// of the running test.
    /// </summary>
    public class ActGraphViewModel : BaseGraphViewModel
    {
        private readonly IActDataViewModel m_actDataViewModel;
        private IActTestViewModel m_actTestViewModel;

        public ActGraphViewModel(IActDataViewModel actDataViewModel, IActTestViewModel actTestViewModel)
        {
            m_minX = 0;
            m_maxX = ActControl.MaxTrials;
            // Half a level of padding on each side keeps points at the extreme levels off the plot
            // edge; with levels -4 to 16 the axis spans -4.5 to 16.5.
            m_minY = ActControl.MinContrastLevel - 0.5;
            m_maxY = ActControl.MaxContrastLevel + 0.5;
            m_unitsY = "dB nCL";

            m_actDataViewModel = actDataViewModel;
            // Only ActCurveData changes are forwarded by the handler, so other changes on the data
            // view model leave this graph untouched.
            m_actDataViewModel.PropertyChanged += OnActDataViewModelPropertyChanged;
            m_actTestViewModel = actTestViewModel;
        }

        /// <summary>
        /// Read through on every get, so bindings always see the data view model's current curve
        /// once the handler below raises the notice.
        /// </summary>
        public ActCurveData ActCurveData => m_actDataViewModel.ActCurveData;

        public IActTestViewModel ActTestViewModel
        {
            get => m_actTestViewModel;
            set => SetProperty(value, ref m_actTestViewModel);
        }

        private void OnActDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IActDataViewModel.ActCurveData))
                OnPropertyChanged(nameof(ActCurveData));
        }
    }
}
