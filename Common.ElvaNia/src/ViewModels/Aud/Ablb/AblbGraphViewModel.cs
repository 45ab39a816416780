/*
 * Adapts Ablb data, and optionally a running Ablb test, to an audiogram graph for one ear side or
 * both. With a test view model, the constructor copies its frequency, levels, patient response and
 * settings, then mirrors later changes through OnAblbTestViewModelPropertyChanged. Without one,
 * settings come from SuiteProps and the testing flags stay false. Changes on the data view model
 * re-raise AblbDataCurve or rebuild the filtered curve list, and clicks on the graph set the
 * test's frequency. Dispose detaches both PropertyChanged subscriptions, which otherwise keep this
 * graph referenced by the view models.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.SuiteTools;

namespace Common.ElvaNia.Module.ViewModels.Aud.Ablb
{
    public class AblbGraphViewModel : BaseAudiogramGraphViewModel, IDisposable
    {
        #region Member Varibles

        private readonly IAblbDataViewModel m_ablbDataViewModel;
        private readonly IAblbTestViewModel m_ablbTestViewModel;
        private readonly GeneralSettings m_generalSettings;

        /// <summary>
        /// Both levels start at -20000 and keep that value when no test view model is supplied.
        /// </summary>
        private double m_leftLevel = -20000d;
        private double m_rightLevel = -20000d;

        #endregion

        #region Constructors

        /// <summary>
        /// ablbDataViewModel must not be null, because the base call reads its
        /// AudiogramCurveViewModels before any check runs.
        /// </summary>
        public AblbGraphViewModel(
            Earside earside,
            IAblbDataViewModel ablbDataViewModel,
            IAblbTestViewModel ablbTestViewModel = null)
            : base(earside,
                  ablbDataViewModel.AudiogramCurveViewModels,
                  ablbTestViewModel == null ? null : ablbTestViewModel.EarsideController,
                  false)
        {
            m_ablbDataViewModel = ablbDataViewModel;
            m_ablbTestViewModel = ablbTestViewModel;
            if (m_ablbTestViewModel != null)
            {
                m_ablbTestViewModel.PropertyChanged += OnAblbTestViewModelPropertyChanged;
                CursorFrequency = m_ablbTestViewModel.Frequency;
                LeftLevel = m_ablbTestViewModel.LeftLevel;
                RightLevel = m_ablbTestViewModel.RightLevel;
                // A null response is not copied, so PatientResponse keeps its base-class value in
                // that case.
                if (m_ablbTestViewModel.PatientResponse != null)
                {
                    PatientResponse = m_ablbTestViewModel.PatientResponse;
                }
                m_generalSettings = m_ablbTestViewModel.GeneralSettings;
            }
            else
            {
                m_generalSettings = SuiteProps.GetSetting<GeneralSettings>();
            }

            if (m_ablbDataViewModel != null)
            {
                m_ablbDataViewModel.PropertyChanged += OnAblbDataViewModelPropertyChanged;
            }
            AudSettings = m_ablbDataViewModel?.AudSettings;
            ClickCommand = new Seldavex.MvvmTools.Commands.GenericManualCommand<Point>(OnClick, null);
        }

        private void OnAblbDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // The data view model calls this property AblbCurveData, but this class exposes it
                // as AblbDataCurve, so the name is translated when the event is re-raised.
                case "AblbCurveData":
                    OnPropertyChanged("AblbDataCurve");
                    break;
                case "AudiogramCurveViewModels":
                    // A new filtered view replaces the old one. With Earside.Both every curve
                    // passes; otherwise only curves whose AudiometryCurveData.Earside equals this
                    // graph's side pass, so a Left graph hides Right curves.
                    AudiogramCurves = new Seldavex.MvvmTools.Collections.FilteredObservableCollection<AudiogramCurveViewModel>(
                        m_ablbDataViewModel.AudiogramCurveViewModels,
                        curve => m_earside == Earside.Both
                                    || curve.AudiometryCurveData.Earside == m_earside);
                    break;
            }
        }

        private void OnAblbTestViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(m_ablbTestViewModel.LeftLevel):
                    LeftLevel = m_ablbTestViewModel.LeftLevel;
                    break;
                case nameof(m_ablbTestViewModel.RightLevel):
                    RightLevel = m_ablbTestViewModel.RightLevel;
                    break;
                case nameof(m_ablbTestViewModel.Frequency):
                    CursorFrequency = m_ablbTestViewModel.Frequency;
                    break;
                // The sound status values feed only the computed IsTestingLeft and IsTestingRight,
                // so those are the names re-raised.
                case nameof(m_ablbTestViewModel.SoundStatusLeft):
                    OnPropertyChanged("IsTestingLeft");
                    break;
                case nameof(m_ablbTestViewModel.SoundStatusRight):
                    OnPropertyChanged("IsTestingRight");
                    break;
                case nameof(m_ablbTestViewModel.PatientResponse):
                    PatientResponse = m_ablbTestViewModel.PatientResponse;
                    break;
                case nameof(m_ablbTestViewModel.Transducer):
                    OnPropertyChanged(nameof(Transducer));
                    break;
            }
        }

        #endregion

        #region Properties

        public double LeftLevel
        {
            get { return m_leftLevel; }
            set { SetProperty(value, ref m_leftLevel); }
        }

        public double RightLevel
        {
            get { return m_rightLevel; }
            set { SetProperty(value, ref m_rightLevel); }
        }

        /// <summary>
        /// False without a test view model, so a data-only graph never shows an ear as being
        /// tested.
        /// </summary>
        public bool IsTestingLeft => m_ablbTestViewModel != null
                                     && m_ablbTestViewModel.SoundStatusLeft;

        public bool IsTestingRight => m_ablbTestViewModel != null
                                      && m_ablbTestViewModel.SoundStatusRight;
        public override ITransducer Transducer => m_ablbTestViewModel?.Transducer;

        public AblbCurveData AblbDataCurve => m_ablbDataViewModel?.AblbCurveData;

        public GeneralSettings GeneralSettings => m_generalSettings;

        public ICommand ClickCommand { get; private set; }

        #endregion

        #region Events up/down

        private void OnClick(Point point)
        {
            // Only clicks whose Y exceeds 120, made while a test view model is present, change the
            // frequency; X is rounded by RoundFrequency. If the test raises its Frequency change,
            // OnAblbTestViewModelPropertyChanged then moves the cursor.
            if (point.Y > 120d && m_ablbTestViewModel != null)
            {
                m_ablbTestViewModel.Frequency = RoundFrequency(point.X);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Unsubscribes from both view models before the base cleanup. Without this, the view
        /// models keep this graph alive and keep pushing updates to it.
        /// </summary>
        public override void Dispose()
        {
            if (m_ablbTestViewModel != null)
            {
                m_ablbTestViewModel.PropertyChanged -= OnAblbTestViewModelPropertyChanged;
            }
            if (m_ablbDataViewModel != null)
            {
                m_ablbDataViewModel.PropertyChanged -= OnAblbDataViewModelPropertyChanged;
            }
            base.Dispose();
        }

        #endregion
    }
}
