/*
 * Drives the free-field speaker calibration screen. It lists the manager's calibrations of the
 * current output type through a filtered collection. It stores the chosen calibration's id in
 * FFSpeakerSettings under that output type and passes the calibration to the core test signal.
 * Changing OutputType re-runs the filter and loads the stored calibration for the new type; while
 * the screen is active it follows changes to the settings' own OutputType. The low and high range
 * lists map a selected index to m_minFrequency and m_maxFrequency, with index 0 (Auto) giving 0.
 * The New, Rename and Delete commands edit the manager's list and persist it through the manager's
 * Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cores.Core.RemHit.SpeakerCalibrator;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Cores.Core.RemHit;
using Common.Localization.Properties;
using Common.Config.TestSettings.Rem.Common;
using System.Windows.Controls;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class SpeakerCalibrationViewModel : BaseSpeakerCalibrationViewModel
    {
        #region Private Field(s)

        // Parameter.
        private readonly List<Earside> m_speakerSides = new List<Earside>(3)
        {
            Earside.Both,
            Earside.Left,
            Earside.Right,
        };

        /// <summary>
        /// Probe sides offer only Left and Right, with no Both entry.
        /// </summary>
        private readonly List<Earside> m_probeSides = new List<Earside>(2)
        {
            Earside.Left,
            Earside.Right,
        };

        // Dependent Parameter.
        private readonly List<OutputType> m_outputTypes;

        // Fielding.
        private readonly BaseRemViewModel m_remViewModel;
        private readonly ISpeakerCalibrationManager m_speakerCalibrationManager;
        private readonly FilteredObservableCollection<ISpeakerCalibration> m_speakerCalibrations;
        /// <summary>
        /// Index 0 is Auto. The other entries are parsed as integers by LowFrequencyRangeIndex, so
        /// index 3 gives 200.
        /// </summary>
        private readonly List<string> m_lowFrequencyRanges = new List<string>(7)
            {
                Resources.Auto, "125", "150", "200", "250", "300", "400"
            };
        /// <summary>
        /// Parsed the same way by HighFrequencyRangeIndex, so index 8 gives 16000 and index 0
        /// (Auto) gives 0.
        /// </summary>
        private readonly List<string> m_highFrequencyRanges = new List<string>(9)
            {
                Resources.Auto, "7000", "8000", "9000", "10000", "11200", "12500", "14000", "16000"
            };
        /// <summary>
        /// Both values are set by the range index setters and reset to 0 by Start.
        /// </summary>
        private int m_minFrequency;
        private int m_maxFrequency;
        private int m_lowFrequencyRangeIndex;
        private int m_highFrequencyRangeIndex;

        private readonly FFSpeakerSettings m_freeFieldSettings; 

        #endregion Private Field(s)

        #region Constructor(s)

        public SpeakerCalibrationViewModel(ISpeakerCalibrationManager speakerCalibrationManager,
            BaseRemViewModel remViewModel)
            : base(remViewModel.RemCore, CalibratorMode.Calibrator, 0,0,3)
        {
            m_speakerCalibrationManager = speakerCalibrationManager;
            m_remViewModel = remViewModel;

            // Rename and Delete are enabled only while a calibration is selected. The
            // CurrentSpeakerCalibration setter refreshes them.
            RenameCommand = new ManualCommand(Rename, () => m_currentSpeakerCalibration != null);
            NewCommand = new ManualCommand(CreateNewSpeakerCalibration);
            DeleteCommand = new ManualCommand(DeleteCurrentSpeakerCalibration, () => m_currentSpeakerCalibration != null);

            // Only the device's free-field outputs are offered as output types.
            m_outputTypes = m_remViewModel.Hardware.Device.Outputs.Where(o => o.IsFF()).ToList();

            m_freeFieldSettings = m_remViewModel.GeneralRemSettings.FFSpeakerSettings;
            // The predicate reads m_outputType each time the filter runs, so the list changes only
            // when Update is called, as the OutputType setter does.
            m_speakerCalibrations = new FilteredObservableCollection<ISpeakerCalibration>(m_speakerCalibrationManager.SpeakerCalibrations, calibration => calibration.OutputType == m_outputType);

            // The OutputType assignment below reloads this choice if the settings' output type
            // differs from the current m_outputType.
            CurrentSpeakerCalibration = m_speakerCalibrations.FirstOrDefault(c => c.Guid == m_freeFieldSettings.GetSpeakerCalibrationId(m_outputType));

            ProbeSide = remViewModel.Earside;
            OutputType = m_freeFieldSettings.OutputType;

            // Holding Ctrl while the view model is built switches the calibrator to
            // DoNotCalibrate.
            if (KeyboardHelper.IsCtrlDown)
            {
                m_calibrator.Mode = CalibratorMode.DoNotCalibrate;
            }        
        }
		#endregion Constructor(s)

        #region Protected Method(s)

        protected override void Activate()
        {
            base.Activate();

            // The settings are watched only while the screen is active. Deactivate removes the
            // same handler.
            if (m_freeFieldSettings != null)
            {
                m_freeFieldSettings.PropertyChanged += OnFFSettingsPropertyChanged;
            }
        }

        protected override void Deactivate()
        {
            base.Deactivate();

            if (m_freeFieldSettings != null)
            {
                m_freeFieldSettings.PropertyChanged -= OnFFSettingsPropertyChanged;
            }

            // The OutputType setter never writes the settings' output type. This line sets the
            // core test signal back to the stored type when the screen is left.
            RemHitCore.TestSignal.OutputType = m_remViewModel.GeneralRemSettings.FFSpeakerSettings.OutputType;
        }

        public override OutputType OutputType
        {
            get { return base.OutputType; }
            set 
            {
                // An unchanged value returns early, with no filter refresh and no notification.
                if(value == m_outputType)
                    return;

                m_outputType = value;
                
                //Suppress currentSpeakerCalibration Setter when assemblng list of SpeakerCalibrations matching current OutputType
                m_suppressCurrentSpeakerCalibrationUpdate = true;
                SpeakerCalibrations.Update();
                m_suppressCurrentSpeakerCalibrationUpdate = false;
                // Looks up the id stored for the new type. If none is stored, the selection
                // becomes null, and the setter then writes null back for that type.
                var scGuid = m_freeFieldSettings.GetSpeakerCalibrationId(m_outputType);
                CurrentSpeakerCalibration = scGuid.HasValue ? SpeakerCalibrationManager.GetSpeakerCalibration(scGuid.Value) : null;

                // Keeps the calibrator on the same output type as the list.
                m_calibrator.OutputType = m_outputType;
               
                OnPropertyChanged("OutputType");
            }
        }

        private void OnFFSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only OutputType changes in the settings are mirrored. Other properties are ignored.
            if (args.PropertyName == "OutputType")
            {
                OutputType = m_freeFieldSettings.OutputType;
            }
        }

        protected override void Start()
        {
            // Ensure that a complete sweep is performed.
            m_minFrequency = m_maxFrequency = 0;
            base.Start();
        }

        protected override void Save()
        {
            // Stores the current choice for the current output type before the calibration itself
            // is saved.
            m_freeFieldSettings.SetSpeakerCalibrationId(m_outputType, m_currentSpeakerCalibration?.Guid);

            SaveSpeakerCalibration();
        }

        private void DeleteCurrentSpeakerCalibration()
        {
            if (m_currentSpeakerCalibration == null)
                return;

            // The new selection is the first entry of the manager's full list, not the filtered
            // one, or null when the list is empty. The manager is saved right away.
            SpeakerCalibrationManager.SpeakerCalibrations.Remove(m_currentSpeakerCalibration);
            CurrentSpeakerCalibration = SpeakerCalibrationManager.SpeakerCalibrations.FirstOrDefault();
            m_speakerCalibrationManager.Save();
        }

        private void SaveSpeakerCalibration()
        {
            // When nothing is selected, a calibration is created under the generic name. The
            // Contains check then adds the current calibration to the manager only once.
            if (m_currentSpeakerCalibration == null)
            {
                CreateSpeakerCalibration(Resources.GenericSpeakerName);
            }

            if (!SpeakerCalibrationManager.SpeakerCalibrations.Contains(CurrentSpeakerCalibration))
            {
                SpeakerCalibrationManager.SpeakerCalibrations.Add(CurrentSpeakerCalibration);
            }

            m_speakerCalibrationManager.Save();
        }

        private void CreateNewSpeakerCalibration()
        {
            var name = Resources.GenericSpeakerName;
            // The dialog rejects an empty name. Nothing is created if it is cancelled.
            if (SuiteProps.InputBox(ref name, Resources.New,
                Resources.Name + ": ",
                s => !string.IsNullOrEmpty(s)))
            {
                var calibration = CreateSpeakerCalibration(name);
                SpeakerCalibrationManager.SpeakerCalibrations.Add(calibration);
                // Adding does not save the manager. That happens in Save, Rename or Delete.
                CurrentSpeakerCalibration = calibration;
            }
        }

        private void Rename()
        {
            // Runs only through RenameCommand, which requires a current calibration. The new name
            // is persisted at once.
            var name = m_currentSpeakerCalibration.Name;
            if (SuiteProps.InputBox(ref name, Resources.Rename,
                    Resources.Name + ": ",
                    s => !string.IsNullOrEmpty(s)))
            {
                m_currentSpeakerCalibration.Name = name;
                m_speakerCalibrationManager.Save();
            }
        }

        #endregion Protected Method(s)

        #region Public Properties
        
        /// <summary>
        /// Each accepted change refreshes the commands, stores the new id for m_outputType and
        /// passes the calibration to the test signal if one exists.
        /// </summary>
        public override ISpeakerCalibration CurrentSpeakerCalibration
        {
            get { return base.CurrentSpeakerCalibration; }
            set
            {
                // Changes are ignored while the OutputType setter rebuilds the filtered list.
                if (m_suppressCurrentSpeakerCalibrationUpdate)
                    return;

                if(value == m_currentSpeakerCalibration)
                    return;

                base.CurrentSpeakerCalibration = value;
                DeleteCommand.Update();
                RenameCommand.Update();

                m_freeFieldSettings.SetSpeakerCalibrationId(m_outputType, m_currentSpeakerCalibration?.Guid);

                m_remCore.TestSignal?.SetSpeakerCalibration(CurrentSpeakerCalibration);   
            }
        }

        public List<Earside> SpeakerSides
        {
            get { return m_speakerSides; }
        }

        public List<Earside> ProbeSides
        {
            get { return m_probeSides; }
        }

        public ISpeakerCalibrationManager SpeakerCalibrationManager
        {
            get { return m_speakerCalibrationManager; }
        }

        public List<OutputType> OutputTypes
        {
            get { return m_outputTypes; }
        }

        public List<string> LowFrequencyRanges
        {
            get { return m_lowFrequencyRanges; }
        }

        public FilteredObservableCollection<ISpeakerCalibration> SpeakerCalibrations
        {
            get { return m_speakerCalibrations; }
        }

        public int LowFrequencyRangeIndex
        {
            get { return m_lowFrequencyRangeIndex; }
            set
            {
                if(value == m_lowFrequencyRangeIndex)
                    return;

                Stop(false); // Frequency range has changed invalidate current calibration.

                m_lowFrequencyRangeIndex = value;

                // For example, index 2 parses "150" to 150. Index 0 (Auto) sets 0.
                if (m_lowFrequencyRangeIndex != 0)
                {
                    m_minFrequency = Int32.Parse(m_lowFrequencyRanges[m_lowFrequencyRangeIndex]);
                }
                else
                {
                    m_minFrequency = 0;
                }

                OnPropertyChanged("LowFrequencyRangeIndex");
            }
        }

        public List<string> HighFrequencyRanges
        {
            get { return m_highFrequencyRanges; }
        }

        public int HighFrequencyRangeIndex
        {
            get { return m_highFrequencyRangeIndex; }
            set
            {
                if(value == m_highFrequencyRangeIndex)
                    return;

                Stop(false); // Frequency range has changed invalidate current calibration.
                
                m_highFrequencyRangeIndex = value;

                // For example, index 5 parses "11200" to 11200. Index 0 (Auto) sets 0.
                if (m_highFrequencyRangeIndex != 0)
                {
                    m_maxFrequency = Int32.Parse(m_highFrequencyRanges[m_highFrequencyRangeIndex]);
                }
                else
                {
                    m_maxFrequency = 0;
                }

                OnPropertyChanged("HighFrequencyRangeIndex");
            }
        }

        public ManualCommand RenameCommand { get; }
        public ManualCommand NewCommand { get; }
        public ManualCommand DeleteCommand { get; }

        #endregion Public Properties

       
        /// <summary>
        /// The view gets this instance as its data source.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new SpeakerCalibrationView(this);
        }
    }
}
