/*
 * Adapts the live speech map test view model for a compact window. It exposes the shared test and
 * module view models and passes ear side and dual-plot changes straight through to the test view
 * model. It turns a chosen display state into a test selection and a curve type on those objects.
 * Its commands close the window through the module's dialog helper or open tube calibration.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Cores.Core.Rem;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels.Common;
using Modules.LsmModule.Views.LiveSpeechMapCompact;
using Modules.LsmModule.ViewModels.LiveSpeechMap;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.LsmModule.ViewModels.LsmCompact
{
    internal class LsmCompactViewModel : PropertyChangeHelper, IWindowViewModel, IRemLegendViewModel
    {
        private readonly LsmTestViewModel m_lsmTestViewModel;
        private readonly LsmViewModel m_lsmViewModel;
        private readonly FrameworkElement m_view;
        /// <summary>
        /// Starts at Ltas without running the State setter, so construction selects no test and
        /// sets no curve type; a first assignment of Ltas is then ignored by the equality check.
        /// </summary>
        private LsmCompactState m_state = LsmCompactState.Ltas;

        public LsmCompactViewModel(LsmTestViewModel lsmTestViewModel, LsmViewModel lsmViewModel)
        {
            m_lsmTestViewModel = lsmTestViewModel;
            m_lsmViewModel = lsmViewModel;
            // Closes this view model's own window through the dialog helper, using the constructor
            // parameter, which is the same object stored in m_lsmViewModel.
            BackCommand = new ManualCommand(() => lsmViewModel.ModuleController.DialogHelper.CloseWindow(this));
            // The binding points at CanStart on the test view model, which ties this command to
            // whether a test can start.
            ShowTubeCalibrationCommand = new ManualCommand(ShowTubeCalibration, new Binding("CanStart") { Source = m_lsmTestViewModel });

            m_view = new TextBlock
                         {
                             Text = "Not implemented",
                             FontSize = 24,
                             Padding = new Thickness(10)
                         };
        }

        /// <summary>
        /// This and LiveSpeechMapViewModel return the same test view model, typed once for the
        /// legend interface and once for live speech map callers.
        /// </summary>
        public BaseRemTestViewModel RemTestViewModel { get { return m_lsmTestViewModel; } }
        public LsmTestViewModel LiveSpeechMapViewModel { get { return m_lsmTestViewModel; } }

        public Type WindowsType { get { return typeof(LiveSpeechMapCompactView); } }
        public LsmViewModel LsmViewModel { get { return m_lsmViewModel; } }

        public Earside Earside
        {
            get { return m_lsmTestViewModel.Earside; }
            // No value is kept here; the write goes to the test view model, and the current value
            // is passed to SetProperty for comparison.
            set { SetProperty(value, Earside, () => m_lsmTestViewModel.Earside = value); }
        }

        public bool UseDualPlot
        {
            get { return m_lsmTestViewModel.UseDualPlot; }
            set { SetProperty(value, UseDualPlot, () => m_lsmTestViewModel.UseDualPlot = value); }
        }

        public LsmCompactState State
        {
            get { return m_state; }
            set
            {
                // Setting the current state again returns early, so no test is re-selected and no
                // notification is raised.
                if (value == m_state)
                {
                    return;
                }
                m_state = value;
                switch (m_state)
                {
                    case LsmCompactState.Aud:
                        // FirstOrDefault yields null when the list holds no tone audiometry test,
                        // and that null becomes the selection.
                        m_lsmViewModel.SelectedTest = m_lsmViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
                        // Each valid case jumps to Undefined so the State notification is raised
                        // in one place; choosing Undefined itself changes neither the test nor the
                        // curve type.
                        goto case LsmCompactState.Undefined;

                    case LsmCompactState.Peaks:
                        // Peaks and Ltas select the same test and differ only in the curve type
                        // given to the test view model.
                        m_lsmViewModel.SelectedTest = m_lsmViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.LiveSpeechMap);
                        m_lsmTestViewModel.LsmCurveType = LsmCurveType.Peaks;
                        goto case LsmCompactState.Undefined;

                    case LsmCompactState.Ltas:
                        m_lsmViewModel.SelectedTest = m_lsmViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.LiveSpeechMap);
                        m_lsmTestViewModel.LsmCurveType = LsmCurveType.Ltas;
                        goto case LsmCompactState.Undefined;

                    default:
                        // Any value outside the four handled states throws here.
                        throw new ArgumentOutOfRangeException();

                    case LsmCompactState.Undefined:
                        OnPropertyChanged("State");
                        break;
                }
            }
        }

        private void ShowTubeCalibration()
        {
            m_lsmViewModel.ShowTubeCalibration();
        }

        public ICommand BackCommand { get; }
        public ManualCommand ShowTubeCalibrationCommand { get; }

        public FrameworkElement View { get { return m_view; } }
    }
}
