/*
 * Runs a tone audiometry test: it drives the audiometer's signal and masking channels, writes
 * thresholds into an AudiometryDataSet, and shows that data as audiogram graphs and per-ear
 * legends. The curve collection wraps the data set, and each ear's legend list is a filtered,
 * sorted and converted view of it, so adding or removing curves updates every view without further
 * calls. Activate must run before channel events are handled, because it fetches the audiometer,
 * configures both channels and subscribes the handlers that Deactivate later removes. Key, button
 * and command input goes through TestAction, Test and CommandExecuter. Thresholds come from
 * explicit store commands, graph clicks or auto-record on channel changes, and all of them reach
 * the private StorePoint. A conformance test can be loaded from an external assembly; while it
 * reports running, StorePoint stores nothing.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Common;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.ViewModels.Tone.Setup;
using Modules.AudModule.Views.Tone;
using Modules.AudModule.Views.Tone.SidePanels;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.Views.Aud;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.Icons;
using Common.SuiteTools;

namespace Modules.AudModule.ViewModels.Tone
{
    internal partial class AudiometryTestViewModel : BaseToneTestViewModel, IAudiometryTestViewModel, IAudiometryTestModel,
        IAudiometryDataViewModel, IAudiometryStoreViewModel, ILegendCommands
    {
        /// <summary>
        /// Current tone audiometry data set, replaced through the DataSet setter, which also
        /// rebinds the curve view models and session overlays. It stays null until UpdateDataSet or
        /// the setter assigns one, and GetCurrentAudiogram returns null until then.
        /// </summary>
        private  AudiometryDataSet m_dataSet;

        /// <summary>
        /// Wraps each AudiometryCurveData in an AudiogramCurveViewModel; the DataSet setter swaps
        /// its BaseCollection, and the graphs and both legend chains follow the new set.
        /// </summary>
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>
            m_audiogramCurveViewModels;

        /// <summary>
        /// One graph per index of i.ToEarside(): index 0 is LeftAudiogram, 1 is RightAudiogram and
        /// 2 is BothAudiogram. Index 0 also supplies the start and stop frequency for the whole
        /// test.
        /// </summary>
        private readonly AudiogramGraphViewModel[] m_audiogramGraph = new AudiogramGraphViewModel[3];

        /// <summary>
        /// One legend list per side. Entries 0 and 1 are exposed as the left and right legends and
        /// are built in the constructor from the shared curve collection.
        /// </summary>
        private readonly ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[]
            m_audiogramLegends = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[NumberOfSides];

        private readonly AudiometrySessionOverlayController m_sessionOverlayController;

        private readonly AutoAudiometryViewModel m_autoAudiometryViewModel;

        /// <summary>
        /// Per-presentation override of the ReversePresentInterrupt setting: null means follow the
        /// setting. Test sets it when Ctrl is held on a press, AudiometryPresentPressed sets it
        /// directly, and a release in Test(false), Stop and PresentSignal clear it.
        /// </summary>
        private bool? m_reversedInterrupt;

        /// <summary>
        /// Handle to the external conformance test, created on the first ConformanceTest call and
        /// then reused; m_isConfTest mirrors its IsRunning property and makes StorePoint return
        /// false.
        /// </summary>
        private DynamicAssembly m_confTest;
        private bool m_isConfTest;

        public AudiometryTestViewModel(IModuleController moduleController, AudViewModel audViewModel) : base(
            TestId.ToneAudiometry, moduleController, audViewModel)
        {
            // The auto-audiometry model receives this instance, so its test drives the same
            // channels and stores points through this view model.
            m_autoAudiometryViewModel = new AutoAudiometryViewModel(this);

            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(m_dataSet,
                    curve => new AudiogramCurveViewModel(curve, AudSettings));

            m_sessionOverlayController = new AudiometrySessionOverlayController(m_moduleController);

            for (var i = 0; i < m_audiogramLegends.Length; ++i)
            {
                var earside = i.ToEarside();

                // Each side's legends form a chain: filter the shared curve view models to curves
                // whose Earside.Includes that side, sort them with AudiometryCurveData.CompareTo,
                // then wrap each in a legend view model. Because the chain wraps
                // m_audiogramCurveViewModels, a curve added to the data set appears in every
                // matching legend list without further calls.
                m_audiogramLegends[i] = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>(
                    new SortedObservableCollection<AudiogramCurveViewModel>(
                        new FilteredObservableCollection<AudiogramCurveViewModel>(m_audiogramCurveViewModels,
                            curve => curve.AudiometryCurveData.Earside.Includes(earside)),
                        (c1, c2) => c1.AudiometryCurveData.CompareTo(c2.AudiometryCurveData)),
                    curve => new AudiogramLegendViewModel(curve, this));
            }

            for (var i = 0; i < m_audiogramGraph.Length; ++i)
                m_audiogramGraph[i] = new AudiogramGraphViewModel(i.ToEarside(), this, this, this);

            // Store command parameterised by the AudStatus to record with the point; it reaches
            // the public StorePoint(AudStatus), which also runs the frequency jump.
            StorePointCommand = new GenericManualCommand<AudStatus>(StorePoint, null);

            // Only raises the flag that the view binds to in order to open the level context menu.
            LevelContextMenuCommand = new Command(() => { IsLevelContextMenuVisible = true; });
            // Receives a unit, up-step and down-step triple; see OnLevelUnits for how zero or
            // missing entries are treated.
            LevelUnitsCommand = new GenericCommand<int[]>(OnLevelUnits);

            PatientViewCommand= new Command(ShowPatientView);

            // Data Editor
            EditLegendItemDataCommand = new GenericCommand<Common.Interfaces.Data.ICurveData>(ShowDataEditor);
            // This menu action opens the data editor with no curve preselected, unlike the legend
            // command, which passes the clicked curve.
            m_actions.Add(new BaseAction(Resources.DataEditor, new ManualCommand((Action) (() => ShowDataEditor())), new EditIconLight()));
            
            // Color & Frequencies
            m_signalsViewModel.SignalsSetupCommand = new Command(() => m_audViewModel.ShowSetup(AudiometryGeneralSettings));

            // Masking signal type
            CreateMaskingSignalsViewModel(CustomSignalType.ToneMasking);
        }

        /// <summary>
        /// Exposes the data set to the base class through its generic interface.
        /// </summary>
        protected override IDataSet IDataSet => m_dataSet;

        protected override bool IsPulseSupported => true;

        protected override bool AutoLockMaskingLevel => AudiometryGeneralSettings.AutoLockMaskingLevel;

        /// <summary>
        /// Opens the modal editor on the whole data set. The given curve is preselected only when
        /// it is an AudiometryCurveData, otherwise null is passed. Ear, transducer and threshold
        /// type start from the current test state, and high frequencies are shown for any range
        /// other than Narrow.
        /// </summary>
        protected override void ShowDataEditor(ICurveData curveData = null)
        {
            var editor = new AudiometryDataEditorViewModel(m_dataSet, curveData as AudiometryCurveData)
            {
                SelectedEarside = Earside,
                SelectedTransducer = m_outputsViewModel.SelectedOutputViewModel.Transducer,
                SelectedThresholdType = m_thresholdType,
                ShowHighFrequencies = FrequencyRange != FrequencyRange.Narrow
            };
            // ShowDialog blocks until the editor closes, so the method returns only after the user
            // is done.
            SuiteProps.Dialog.ShowDialog(editor);
        }

        /// <summary>
        /// Copies a curve to the other ear. The existing target is looked up by opposite ear, audio
        /// mode, threshold type and aided flag, and the transducer is part of that key only for the
        /// Threshold type. Example: copying a left Threshold curve when a matching right curve
        /// exists asks the user; "no" returns with both curves untouched, "yes" removes the right
        /// curve and adds the clone.
        /// </summary>
        protected override void CopyToOppositeEar(object curveDataObject)
        {
            var data = curveDataObject as AudiometryCurveData;
            var old = data.ThresholdType == ThresholdType.Threshold
                    ? DataSet.GetAudiogram(data.Earside.Opposite(), data.TransducerData.Transducer, data.AudioMode,
                        data.ThresholdType, data.IsAided)
                    : DataSet.GetAudiogram(data.Earside.Opposite(), null, data.AudioMode, data.ThresholdType,
                        data.IsAided);

            if (old != null)
            {
                if (!SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists))
                    return;

                DataSet.Remove(old);
            }

            // Works on a clone so the source curve keeps its ear; only Earside is changed on the
            // copy.
            var clone = (AudiometryCurveData)data.Clone();
            clone.Earside = clone.Earside.Opposite();

            DataSet.Add(clone);
        }

        /// <summary>
        /// Session overlays are owned by the overlay controller, so toggling is passed straight to
        /// it.
        /// </summary>
        protected override void ToggleSession(int index)
        {
            m_sessionOverlayController.ToggleSession(index);
        }

        /// <summary>
        /// Returns false for a null curve or when CanDeleteCurve refuses; otherwise it returns the
        /// data set's Remove result.
        /// </summary>
        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            if (curveData == null)
                return false;

            if (CanDeleteCurve(curveData) == false)
                return false;

            return DataSet.Remove((AudiometryCurveData)curveData);
        }

        /// <summary>
        /// True only when the current audiogram has a point at exactly the signal's frequency and
        /// level. Example: a stored 1000 Hz / 40 dB point with the signal at 1000 Hz / 45 dB gives
        /// false.
        /// </summary>
        protected override bool CanDeletePoint()
        {
            var curveData = GetCurrentAudiogram(AudViewModel.Earside);
            return curveData != null && curveData.Any(n => n.Frequency == SignalChannel.Frequency && n.Level == SignalChannel.Level);
        }

        /// <summary>
        /// Removes the point at the current signal frequency and level from the current ear's curve
        /// and returns the curve's Remove result.
        /// </summary>
        protected override bool DeletePoint()
        {
            if (base.CanDeletePoint() == false)
                return false;

            var curveData = GetCurrentAudiogram(AudViewModel.Earside);
            if (curveData == null)
                return false;

            var removed = curveData.Remove(curveData.First(n =>
                                           n.Frequency == SignalChannel.Frequency && n.Level == SignalChannel.Level));

            // When the last point goes, the curve itself is removed from the data set, so no empty
            // curve is left in the legends or on the graphs.
            if (curveData.Count == 0)
                DataSet.Remove(curveData);

            // Refreshes can-execute, because the signal may now sit on a frequency that has no
            // point.
            DeletePointCommand.Update();

            return removed;
        }

        /// <summary>
        /// This is the single place thresholds are written. Results: false while the conformance
        /// test runs, when no data set is loaded or the curve is read-only, otherwise true. An existing point at the same
        /// frequency is updated, not duplicated.
        /// </summary>
        private bool StorePoint(Earside earside, int frequency, int level, AudStatus status = AudStatus.Undefined)
        {
            // No threshold is stored while the conformance test reports running.
            if (m_isConfTest)
                return false;

            // For free-field output with binaural scoring the point goes to the Both curve,
            // whatever ear was requested.
            var channel = SignalChannel.OutputChannel?.Transducer;
            if (channel != null && channel.Type.IsFF() && AudiometryGeneralSettings.FreeFieldBinauralScoring)
                earside = Earside.Both;

            // Earside.Current resolves to the active ear; create is true, so a matching curve is
            // made and added when none exists.
            var curveData = GetCurrentAudiogram(earside == Earside.Current ? Earside : earside, true);

            // Read-only curves are never changed; the caller sees false and skips the frequency
            // jump.
            if (curveData == null || curveData.IsReadOnly)
                return false;

            // The null-conditional with != true treats missing transducer data like a mismatch, so
            // the curve always ends up tagged with the transducer in use.
            if (curveData.TransducerData?.Equals(OutputsViewModel.Transducer, Earside) != true)
                curveData.TransducerData = OutputsViewModel.CreateTransducerData(earside);

            // A point counts as masked only if masking is supported and the masking signal is on
            // at the moment of storing.
            var masking = IsMaskingSupported && MaskingChannel.IsSignalPresented;

            // One point per frequency: a repeat store at the same frequency overwrites that
            // point's threshold instead of adding a second point.
            var point = curveData.FirstOrDefault(n => n.Frequency == frequency);
            if (point == null)
            {
                // New points get Level2 as masking level when masked, else null.
                curveData.Add(new AudiometryDataPoint
                {
                    Frequency = frequency,
                    Level = level,
                    MaskingLevel = masking ? Level2 : (double?)null,
                    Status = status
                });
            }
            else
            {
                // SetThreshold gets the masking level, or null when unmasked; the unmasked setter
                // is used only when unmasked points are hidden and no masking is present.
                if (masking || AudiometryViewSettings.ShowUnmaskedPoints)
                    point.SetThreshold(level, status, masking ? (int?)Level2 : null);
                else
                    point.SetUnmaskedThreshold(level, status, false);
            }

            // The masking ear and signal are copied onto the curve on every store, so they reflect
            // the masking settings at the latest point.
            curveData.MaskingEarside = m_maskingEarside;
            curveData.MaskingSignal = m_maskingSignalType;
            // Masking transducer data is kept only if the curve has masked points and the masking
            // transducer is a different object from the signal transducer; otherwise it is cleared
            // to null.
            curveData.MaskingTransducerData = curveData.HaveMasked && !ReferenceEquals(m_outputsViewModel.Transducer, m_maskingOutputsViewModel.Transducer) ?
                    new TransducerData(m_maskingOutputsViewModel.Transducer, curveData.MaskingEarside) : null;

            DeletePointCommand.Update();

            return true;
        }

        /// <summary>
        /// Stores at the active ear, the signal's frequency and its level as an integer. Only when
        /// the store succeeds does the jump strategy move to the next frequency. Store commands and
        /// auto-record both come through here.
        /// </summary>
        public void StorePoint(AudStatus status)
        {
            if (StorePoint(Earside, SignalChannel.Frequency, ToIntLevel(SignalChannel.Level), status))
                ExecuteFrequencyJumpStrategy();
        }

        protected override FrequencyJumpStrategy FrequencyJumpStrategy => AudiometryGeneralSettings.FrequencyJumpStrategy;

        /// <summary>
        /// Both limits come from the left graph, so it defines the valid frequency span for
        /// clamping and jumping.
        /// </summary>
        protected override int StartFrequency => m_audiogramGraph[0].StartFrequency;

        protected override int StopFrequency => m_audiogramGraph[0].StopFrequency;
        
        /// <summary>
        /// Maps the masking ear setting to a masking output: fixed sides are used directly,
        /// Opposite and Current follow the active ear. Example: testing Right with Opposite masks
        /// Left. Any other value throws.
        /// </summary>
        protected override void UpdateMaskingEarside()
        {
            if (IsMaskingSupported == false)
                return;

            switch (m_maskingEarside)
            {
                case Earside.Left:
                case Earside.Right:
                case Earside.Both:
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(m_maskingEarside);
                    break;
                case Earside.Opposite:
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(this.Earside.Opposite());
                    break;
                case Earside.Current:
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns early when already active. Otherwise it makes the ear single-sided, gets the
        /// audiometer and output models if needed, pushes the stored state into both channels, then
        /// calls base.Activate, subscribes to settings changes and creates the delayed-test timer.
        /// </summary>
        public override void Activate(bool loadDefault = true)
        {
            if (IsActive)
                return;

            m_audViewModel.EarsideController.MakeSingleEarside();

            // The audiometer interface is fetched again only when none is held or the hardware
            // changed. The Level2 commands are refreshed because their enable state can depend on
            // the device.
            if (m_audiometer == null || m_audiometer.Hardware != m_audViewModel.Hardware)
            {
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
                if (m_audiometer != null)
                    PatientResponse = m_audiometer.PatientResponse;
                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }

            if (m_outputsViewModel == null)
                SetOutputsViewModel();

            if (m_maskingOutputsViewModel == null && IsMaskingSupported)
                SetMaskingOutputsViewModel();

            // Channel setup runs inside a SuspendUpdate scope on the audiometer, which is disposed
            // at the end of the block.
            using (new SuspendUpdate(m_audiometer))
            {
                // The device is set to Speaker first; the test's own AudioMode then comes from the
                // settings, converted for the current output type.
                m_audiometer.AudioMode = AudioMode.Speaker;
                AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(OutputType);

                // With loadDefault false, the signal type, pulse type and levels from the previous
                // activation are kept.
                if (loadDefault)
                {
                    SignalType = AudiometryGeneralSettings.SignalSettings.DefaultSignal;
                    PulseType = AudiometryGeneralSettings.DefaultPulseType;
                    SetDefaultLevels();
                }

                // The handler is subscribed before the values are pushed. If the channel raises
                // Frequency below, the handler replaces the level just set with any threshold
                // stored at that frequency.
                SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
                SignalChannel.IsSignalPresented = m_isSignalPresented;
                SignalChannel.PulseType = m_pulseType;
                SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                SignalChannel.SignalType = SignalType;
                SignalChannel.Level = m_level;
                SignalChannel.Frequency = m_frequency;

                // The masking channel shares the test frequency, uses Level2, and is always
                // continuous rather than pulsed.
                if (IsMaskingSupported)
                {
                    MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
                    MaskingChannel.SignalType = m_maskingSignalType;
                    MaskingChannel.Frequency = m_frequency;
                    MaskingChannel.Level = m_level2;
                    MaskingChannel.PulseType = PulseType.Continuous;
                    MaskingChannel.IsSignalPresented = m_isMaskingPresented;
                }

                SetPulseTiming();

                m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;

                // The masking output is chosen after the main output channel, using the ear that
                // is active now.
                UpdateMaskingEarside();
            }

            if (m_patientResponse != null)
                m_patientResponse.IsEnabled = true;

            base.Activate(loadDefault);

            // Only a default load points every summary item at this test's outputs; Deactivate
            // with resetTest clears them again.
            if (loadDefault)
            {
                foreach (var m in AudViewModel.AudSummary)
                    m.OutputViewModel = m_outputsViewModel;
            }

            // Paired with the unsubscribe at the end of Deactivate.
            AudiometryGeneralSettings.PropertyChanged += OnAudiometryGeneralSettingsPropertyChanged;

            CreateDelayedTestTimer();
        }

        /// <summary>
        /// Order matters: close the conformance test, stop any auto test, call base.Deactivate,
        /// then turn off signal and masking before the channel handlers are detached. Detaching
        /// happens only when an audiometer was obtained, the same condition under which Activate
        /// could subscribe.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            // Returns at once when no conformance test is loaded and active.
            ConformanceTest(false);

            if (m_autoAudiometryViewModel.IsTesting)
                m_autoAudiometryViewModel.StopTest();

            base.Deactivate(resetTest);

            IsSignalPresented = false;
            IsMaskingPresented = false;

            if (m_audiometer != null)
            {
                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
                if (IsMaskingSupported)
                    MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
            }

            if (m_patientResponse != null)
                m_patientResponse.IsEnabled = false;

            // Silent keys are switched off on leaving only when the matching setting asks for it.
            if (AudiometryGeneralSettings.AutoDeactivateSilentKeys)
                AudiometryGeneralSettings.UseSilentKeys = false;

            if (resetTest)
            {
                foreach (var m in AudViewModel.AudSummary)
                    m.OutputViewModel = null;
            }

            AudiometryGeneralSettings.PropertyChanged -= OnAudiometryGeneralSettingsPropertyChanged;
        }

        protected override void SetDefaultLevels()
        {
            Level = AudiometryGeneralSettings.DefaultLevel;
        }

        /// <summary>
        /// Finds the curve for an ear using the current transducer (Threshold type only), audio
        /// mode, threshold type and aided flag. It returns null without a data set, or when nothing
        /// matches and create is false. Any found or created curve is also stamped with the current
        /// signal, pulse, audio mode and aided state, so a plain lookup changes the curve.
        /// </summary>
        public AudiometryCurveData GetCurrentAudiogram(Earside earside = Earside.Current, bool create = false)
        {
            void _SetCurveData(AudiometryCurveData d)
            {
                d.Signal = SignalChannel.SignalType;
                d.IsPulsed = SignalChannel.PulseType.IsPulsed();
                d.AudioMode = m_audioMode;
                d.IsAided = m_isAided;
            }

            if (DataSet == null)
                return null;

            // Earside.Current is replaced by the active ear before the lookup.
            if (earside == Earside.Current)
                earside = Earside;

            var data = m_thresholdType == ThresholdType.Threshold
                    ? DataSet.GetAudiogram(earside, m_outputsViewModel.SelectedOutputViewModel.Transducer, m_audioMode,
                        m_thresholdType, m_isAided)
                    : DataSet.GetAudiogram(earside, null, m_audioMode, m_thresholdType, m_isAided);

            if (data == null)
            {
                if (create == false)
                    return null;

                // A new curve gets the threshold type, transducer and ear before it is added, so
                // it is complete when the collection views see it.
                data = m_dataSet.CreateCurve();
                data.ThresholdType = m_thresholdType;
                data.TransducerData = new TransducerData(m_outputsViewModel.Transducer, earside);
                data.Earside = earside;
                // Point additions and removals on the new curve then refresh DeletePointCommand
                // through this handler.
                data.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
                _SetCurveData(data);

                DataSet.Add(data);
            }
            else
                _SetCurveData(data);

            return data;
        }

        /// <summary>
        /// The per-presentation override wins; without one the setting decides.
        /// </summary>
        public override bool IsReversedInterrupt => m_reversedInterrupt ?? AudiometryGeneralSettings.ReversePresentInterrupt;

        /// <summary>
        /// Maps a test button's press (true) and release (false) to signal presentation. In
        /// reversed mode only the release acts and toggles the signal, so each press-release pair
        /// switches it on or off. In normal mode a press starts the signal, either at once with
        /// Ctrl or through the delayed test, and a release stops it.
        /// </summary>
        public override Action<bool, object> TestAction => (test, o) =>
        {
            if (IsReversedInterrupt)
            {
                if (test == false)
                    Test(!IsSignalPresented);
            }
            else
            {
                // NON-REVERSED MODE
                if (test)
                {
                    // Test button is down

                    if (KeyboardHelper.IsCtrlDown) // Test now, no valid response yet (reversed logic)
                        Test(true);

                    else // Normal logic
                        SetDelayedTest(0);
                }
                else
                {
                    // Test button is released

                    Test(false); // Remove test signal
                }
            }
        };

        /// <summary>
        /// Ignored while test actions are disabled. Holding Ctrl on a press, with no override yet,
        /// flips the interrupt mode for this presentation. Example: setting false, Ctrl+press sets
        /// the override to true, so IsReversedInterrupt reads true until the release clears it.
        /// </summary>
        protected override void Test(bool test)
        {
            if (IsTestActionEnabled == false)
                return;

            if (test == false && KeyboardHelper.IsCtrlDown)
                return; // If test button is released with ctrl key down - The stream will be continued until the patient response

            if (test && m_reversedInterrupt == null && KeyboardHelper.IsCtrlDown)
                m_reversedInterrupt = !AudiometryGeneralSettings.ReversePresentInterrupt;

            if (test == false)
            {
                // A release also cancels any pending delayed presentation, so a signal scheduled
                // by SetDelayedTest cannot start after the button is up.
                CancelDelayedSignal();
                m_reversedInterrupt = null;
            }

            SignalChannel.IsSignalPresented = test;
        }

        /// <summary>
        /// Clears the interrupt override so the next presentation follows the setting again.
        /// </summary>
        protected override void Stop()
        {
            base.Stop();
            m_reversedInterrupt = null;

        }

        /// <summary>
        /// Graph click: X is taken as frequency and Y as level, both rounded to the grid. With
        /// needControlToBeDown the click is ignored unless Ctrl is held. Unlike
        /// StorePoint(AudStatus), it does not run the frequency jump, and the store result is
        /// discarded.
        /// </summary>
        public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            if (needControlToBeDown && !KeyboardHelper.IsCtrlDown)
                return;

            var f = RoundFrequency(point.X);
            var l = RoundLevel(point.Y);

            StorePoint(earside, f, l);
        }

        /// <summary>
        /// Matches on the rounded frequency only; the level plays no part in the result.
        /// </summary>
        public bool CanDeletePoint(Point point, Earside earside)
        {
            var f = RoundFrequency(point.X);
            var l = RoundLevel(point.Y);

            var curveData = GetCurrentAudiogram(earside);
            return curveData != null && curveData.Any(n => n.Frequency == f);
        }

        /// <summary>
        /// Same Ctrl rule and rounding as the graph store, then removal through the private
        /// overload.
        /// </summary>
        public void DeletePoint(Point point, Earside earside, bool needCtrlKey = false)
        {
            if (needCtrlKey && !KeyboardHelper.IsCtrlDown)
                return;

            var f = RoundFrequency(point.X);
            var l = RoundLevel(point.Y);

            DeletePoint(earside, f, l);
        }

        /// <summary>
        /// Asks the curve to remove the point at this frequency and level, passing true when
        /// unmasked points are hidden. A curve left empty is removed from the data set.
        /// DeletePointCommand is refreshed by the collection handler on curves created through
        /// GetCurrentAudiogram.
        /// </summary>
        private void DeletePoint(Earside earside, int frequency, int level)
        {
            var curveData = GetCurrentAudiogram(earside);
            if (curveData == null)
                return;

            curveData.Remove(frequency, level, AudiometryViewSettings.ShowUnmaskedPoints == false);

            if (curveData.Count == 0)
                DataSet.Remove(curveData);
        }

        #region IAudiometryTestModel Implementation

        public AudiogramGraphViewModel LeftAudiogram
        {
            get => m_audiogramGraph[0];
            // Writes into the array slot through SetProperty, so the graph array and change
            // notification stay in step.
            set => SetProperty(value, ref m_audiogramGraph[0], nameof(LeftAudiogram));
        }

        public AudiogramGraphViewModel RightAudiogram
        {
            get => m_audiogramGraph[1];
            set => SetProperty(value, ref m_audiogramGraph[1], nameof(RightAudiogram));
        }

        public AudiogramGraphViewModel BothAudiogram => m_audiogramGraph[2];

        /// <summary>
        /// Assigning the same reference does nothing. A non-null set rebinds the curve view models
        /// and session overlays. A null set only clears the field and raises the change, leaving
        /// the curve views on the previous collection.
        /// </summary>
        public AudiometryDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                if (ReferenceEquals(m_dataSet, value))
                    return;

                m_dataSet = value;
                if (m_dataSet != null)
                {
                    m_audiogramCurveViewModels.BaseCollection = m_dataSet;
                    UpdateSessionList();
                }
                OnPropertyChanged(nameof(DataSet));
            }
        }

        /// <summary>
        /// Does nothing while the overlay controller field is still null.
        /// </summary>
        protected override void UpdateSessionList()
        {
            if (m_sessionOverlayController != null)
                m_sessionOverlayController.DataSet = DataSet;
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_sessionOverlayController.OverlayAudiogramCurveViewModels;

        public IObservableCollection<AudiogramLegendViewModel> LeftAudiogramLegends => m_audiogramLegends[0];
        public IObservableCollection<AudiogramLegendViewModel> RightAudiogramLegends => m_audiogramLegends[1];

        public IObservableCollection<TinnitusPoint> TinnitusPoints { get; private set; }

        public AutoAudiometryViewModel AutoAudiometryViewModel => m_autoAudiometryViewModel;

        /// <summary>
        /// Builds the panels only once, in the order controls, session overlays and auto test, and
        /// makes the controls panel active.
        /// </summary>
        protected override void CreateSidePanels()
        {
            if (m_sidePanels.Count != 0)
                return;

            m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new Controls(this), false));
            m_sidePanels.Add(new BaseSidePanel(new Eye(), new ToneAudiometryOverlaysSidePanel(m_sessionOverlayController), false));
            m_sidePanels.Add(new BaseSidePanel(new AutoIcon(), new AutoControl(m_autoAudiometryViewModel), false));
            ActiveSidePanel = m_sidePanels[0];
        }

        /// <summary>
        /// After the base range changes, the current frequency is moved into the new span. Below
        /// the start it takes the first listed frequency at or above the start; above the stop it
        /// takes the last at or below the stop. Example: at 12000 Hz with a new stop of 8000, the
        /// highest listed frequency not above 8000 is chosen. Both legend lists then update their
        /// high-frequency flag.
        /// </summary>
        public override FrequencyRange FrequencyRange
        {
            get => base.FrequencyRange;
            set
            {
                if (value == FrequencyRange)
                    return;

                base.FrequencyRange = value;
                // The frequency list is read after the base setter has run.
                var frequencyList = Frequencies;

                if (m_frequency < m_audiogramGraph[0].StartFrequency)
                    Frequency = frequencyList.First(n => n >= StartFrequency);

                if (m_frequency > StopFrequency)
                    Frequency = frequencyList.Last(n => n <= StopFrequency);

                foreach (var l in m_audiogramLegends[0])
                    l.ShowHighFrequencies = FrequencyRange != FrequencyRange.Narrow;

                foreach (var l in m_audiogramLegends[1])
                    l.ShowHighFrequencies = FrequencyRange != FrequencyRange.Narrow;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reacts to main channel changes. Level and presentation changes store a point when
        /// auto-record is on and the signal is presented; on presentation this is skipped while the
        /// auto test runs. SignalType and OutputChannel changes recheck high-frequency support.
        /// </summary>
        private void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ISignalChannel.Level):
                    if (SignalChannel.IsSignalPresented && AudiometryGeneralSettings.AutoRecord)
                        StorePoint(AudStatus.Undefined);
                    break;

                case nameof(ISignalChannel.Frequency):
                    m_frequency = SignalChannel.Frequency;

                    // Moving to a frequency that already has a point restores that point's level.
                    // Otherwise, only after a jump-strategy move, the level drops once by the
                    // configured decrease and the flag is cleared. Example: a jump from 1000 to
                    // 2000 Hz at 40 dB with a decrease of 10 and no point at 2000 gives 30 dB.
                    var data = GetCurrentAudiogram(AudViewModel.Earside)?
                             .FirstOrDefault(n => n.Frequency == SignalChannel.Frequency);

                    if (data != null)
                        SignalChannel.Level = data.Level;
                    else if (m_frequencyChangedWithJumpStrategy)
                    {
                        m_frequencyChangedWithJumpStrategy = false;
                        SignalChannel.Level -= AudiometryGeneralSettings.IntensityDecreaseOnFrequencyChange;

                    }
                    OnPropertyChanged(nameof(Frequency));
                    break;

                case nameof(ISignalChannel.IsSignalPresented):
                    if (SignalChannel.IsSignalPresented && AudiometryGeneralSettings.AutoRecord && !m_autoAudiometryViewModel.IsTesting)
                        StorePoint(AudStatus.Undefined);
                    break;

                case nameof(ISignalChannel.SignalType):
                    UpdateHighFrequencySupport();
                    break;

                case nameof(ISignalChannel.OutputChannel):
                    UpdateHighFrequencySupport();
                    break;
            }
        }

        /// <summary>
        /// Mirrors masking channel values into the backing fields. Presentation and signal type
        /// raise a change only when they really differ; level always does. Min and max level
        /// changes refresh the Level2 step commands.
        /// </summary>
        private void OnMaskingChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (IsMaskingSupported == false)
                return;

            switch (args.PropertyName)
            {
                case nameof(ISignalChannel.Level):
                    m_level2 = ToIntLevel(MaskingChannel.Level);
                    OnPropertyChanged(nameof(Level2));
                    break;

                case nameof(ISignalChannel.IsSignalPresented):
                    if (m_isMaskingPresented != MaskingChannel.IsSignalPresented)
                    {
                        m_isMaskingPresented = MaskingChannel.IsSignalPresented;
                        OnPropertyChanged(nameof(IsMaskingPresented));
                    }
                    break;

                case nameof(ISignalChannel.SignalType):
                    if (m_maskingSignalType != MaskingChannel.SignalType)
                    {
                        m_maskingSignalType = MaskingChannel.SignalType;
                        OnPropertyChanged(nameof(MaskingSignalType));
                    }
                    break;

                case nameof(ISignalChannel.MaxLevel):
                    Level2UpCommand.Update();
                    break;

                case nameof(ISignalChannel.MinLevel):
                    Level2DownCommand.Update();
                    break;
            }
        }

        /// <summary>
        /// Only a TestAudioMode change is handled; the mode is converted for the current output
        /// type.
        /// </summary>
        private void OnAudiometryGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(AudiometryGeneralSettings.TestAudioMode))
                AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(OutputType);
        }

        /// <summary>
        /// All three graphs show the test's audio mode.
        /// </summary>
        protected override void OnAudioModeChanged()
        {
            foreach (var a in m_audiogramGraph)
                a.AudioMode = AudioMode;
        }

        /// <summary>
        /// Stops presentation first. Outputs that are not free-field cannot use a dual ear, so the
        /// ear falls back to Left. Manual forces the Threshold type, AC2 and BC replace Speech with
        /// Warble, and the audio mode is recomputed for the new output before the base update.
        /// Aided testing is allowed only for free-field output with the Threshold type.
        /// </summary>
        protected override void UpdateOutputType(OutputType outputType)
        {
            Stop();

            using (new SuspendUpdate(m_audiometer))
            {
                if (outputType.IsFreeField() == false && Earside.IsDualSide())
                    m_audViewModel.Earside = Earside.Left;

                switch (outputType)
                {
                    case OutputType.Manual:
                        ThresholdType = ThresholdType.Threshold;
                        break;

                    case OutputType.AC2:
                    case OutputType.BC:
                        if (SignalChannel.SignalType == SignalType.Speech)
                            SignalChannel.SignalType = SignalType.Warble;
                        break;
                }

                AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(outputType);

                base.UpdateOutputType(outputType);
            }

            IsAidedAllowed = outputType.IsFreeField() && m_thresholdType == ThresholdType.Threshold;
        }

        #endregion

        /// <summary>
        /// This test reads sessions from both the Aud and Tinnitus modules.
        /// </summary>
        protected override ModuleId[] SessionModuleIds => new[]
        {
            ModuleId.Aud, ModuleId.Tinnitus
        };

        /// <summary>
        /// Returns at once when UpdateTinnitusPoints reports it handled the session. A null session
        /// falls back to the first Aud session; with none, the data set is left as it is.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            if (UpdateTinnitusPoints(session))
                return;

            session = session ?? m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);

            if (session == null)
                return;

            // When the session has no tone audiometry data set, a new one is created and added, so
            // points stored afterwards land in the session.
            var dataSet = (AudiometryDataSet)session.FirstOrDefault(d => d.TestId == TestId.ToneAudiometry);
            if (dataSet == null)
            {
                DataSet = new AudiometryDataSet();
                session.Add(DataSet);
            }
            else
                DataSet = dataSet;
        }

        /// <summary>
        /// Subscribes to points as they are added and unsubscribes them on removal, so point edits
        /// refresh DeletePointCommand. Other actions change no subscriptions, but the command is
        /// refreshed for every action.
        /// </summary>
        private void OnAudiometryCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
#pragma warning disable 8509
            switch (args.Action)
#pragma warning restore 8509
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (AudiometryDataPoint p in args.NewItems)
                        p.PropertyChanged += OnAudiometryDataPointPropertyChanged;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (AudiometryDataPoint p in args.OldItems)
                        p.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
                    break;
            }

            DeletePointCommand.Update();
        }

        /// <summary>
        /// Only frequency or level edits can change whether a point sits at the signal position, so
        /// only those refresh the command.
        /// </summary>
        private void OnAudiometryDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AudiometryDataPoint.Level):
                case nameof(AudiometryDataPoint.Frequency):
                    DeletePointCommand.Update();
                    break;
            }
        }

        #region INamedCommandExecuter Implementation

        /// <summary>
        /// Positions are units, up step and down step. A zero or missing entry leaves that setting
        /// as it is. Example: {0, 5} changes only the up step, to 5.
        /// </summary>
        private void OnLevelUnits(int[] units)
        {
            if (units == null)
                return;

            if (units.Length > 0 && units[0] != 0)
                AudiometryGeneralSettings.LevelUnits = units[0];

            if (units.Length > 1 && units[1] != 0)
                AudiometryGeneralSettings.LevelUnitUpStep = units[1];

            if (units.Length > 2 && units[2] != 0)
                AudiometryGeneralSettings.LevelUnitDownStep = units[2];
        }

        /// <summary>
        /// Returns true for the commands handled here; ToggleSilentKeys breaks out instead, so the
        /// base executer also receives it.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                // Clears the override and presents when the interrupt setting is not reversed;
                // with a reversed setting this calls Test(false).
                case Commands.PresentSignal:
                    m_reversedInterrupt = null;
                    Test(!IsReversedInterrupt);
                    return true;

                // The override is set after Test(true), so it governs the matching release below.
                case Commands.AudiometryPresentPressed:
                    Test(true);
                    m_reversedInterrupt = !AudiometryGeneralSettings.ReversePresentInterrupt; // Test now
                    return true;

                // With the setting false the override is true, and the release keeps the signal on
                // through Test(true). With the setting true it calls Test(false), which stops the
                // signal and clears the override.
                case Commands.AudiometryPresentReleased:
                    Test(IsReversedInterrupt);
                    return true;

                case Commands.AudiometryStop:
                    if (m_autoAudiometryViewModel.IsTesting)
                        m_autoAudiometryViewModel.StopTest();
                    Stop();
                    return true;

                case Commands.AudiometryStopDelayed:
                    CancelDelayedSignal();
                    return true;

                case Commands.FrequencyUp:
                    FrequencyUpCommand.Execute(null);
                    return true;

                case Commands.FrequencyDown:
                    FrequencyDownCommand.Execute(null);
                    return true;

                // The current frequency and level go through the graph path, so they are rounded
                // like a click.
                case Commands.DeletePoint:
                    DeletePoint(new Point(Frequency, Level), Earside);
                    return true;

                case Commands.DeleteCurve:
                    // A null current curve makes DeleteCurve return false without effect.
                    DeleteCurve(GetCurrentAudiogram(AudViewModel.Earside));
                    return true;

                case Commands.StoreAudPoint:
                    StorePoint(AudStatus.Undefined);
                    return true;

                case Commands.StoreAudNoResponsePoint:
                    StorePoint(AudStatus.NoResponse);
                    return true;

                case Commands.StoreAudMismatchedResponsePoint:
                    StorePoint(AudStatus.MismatchedResponse);
                    return true;

                case Commands.StoreAudTooLoudResponsePoint:
                    StorePoint(AudStatus.TooLoudResponse);
                    return true;

                case Commands.ToggleSilentKeys:
                    AudiometryGeneralSettings.UseSilentKeys = !AudiometryGeneralSettings.UseSilentKeys;
                    break;

                case Commands.PatientView:
                    PatientViewCommand.Execute(null);
                    return  true;

                case Commands.Conformance:
                    ConformanceTest(true);
                    return true;
            }
           return base.CommandExecuter(command);
        }

        #endregion

        #region Interface ILegendCommands

        public ICommand EditLegendItemCommentsCommand { get; }
        /// <summary>
        /// Legend delete and copy reuse the base class's curve commands.
        /// </summary>
        public ICommand DeleteLegendItemCommand => DeleteCurveCommand;

        public ICommand CopyLegendItemToOppositeEarCommand => CopyToOppositeEarCommand;

        #endregion

        public ICommand PatientViewCommand { get; }

        /// <summary>
        /// Opens the patient audiogram window modally, owned by the currently active window. After
        /// it closes, the view model is disposed and a garbage collection is forced. Any exception
        /// is shown to the user rather than thrown further.
        /// </summary>
        public void ShowPatientView()
        {
            try
            {
                var p = new PatientAudiogramViewModel(m_moduleController);
                Window w = BaseStyledWindow.GetOrCreateWindow<PatientAudiogramView>(p);
                w.ShowInTaskbar = false;
                w.ResizeMode = ResizeMode.CanResizeWithGrip;
                w.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                w.ShowDialog();
                p.Dispose(); p = null; GC.Collect();
            }
            catch (Exception e)
            {
                SuiteProps.ErrorMessageBox(e.Message);
            }
        }

        #region MVVM

        protected override FrameworkElement GenerateView() => new AudiometryTestView(this);

        protected override ISetup GenerateSetup()
        {
            return new AudiometrySetupViewModel(m_moduleController.SettingsManager, m_moduleController.DialogHelper, m_moduleController.Configuration);
        }

        #endregion

        #region Conformance Test

        /// <summary>
        /// Starts or stops the externally loaded conformance test; a stop request returns at once
        /// when none is active. The assembly is searched for in the executable folder, its
        /// AudConformanceTest subfolder, the parent folder and the parent's AudConformanceTest
        /// folder, stopping at the first successful Load.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void ConformanceTest(bool start = true)
        {
#pragma warning disable CA1416
            bool isActive = m_confTest?.IsValid ?? false;
#pragma warning restore CA1416

            if (!start && !isActive)
                return;

            // Created on first use and then kept, so later calls reuse the loaded assembly.
            if (m_confTest == null)
                m_confTest = new DynamicAssembly { ThrowException = true };

            try
            {
#pragma warning disable CA1416
                if (!m_confTest.IsValid)
                {
                    var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    const string dll = "ConformanceTest.dll";
                    const string className = "AudConformanceTest.ConformanceTest";

                    if (!m_confTest.Load(Path.Combine(path, dll), className, this, Configuration) &&
                        !m_confTest.Load(Path.Combine(path, "AudConformanceTest", dll), className, this, Configuration) &&
                        !m_confTest.Load(Path.Combine(path, @"..", dll), className, this, Configuration))
                        m_confTest.Load(Path.Combine(path, @"..\AudConformanceTest", dll), className, this, Configuration);
                }

                // When no location loads, the failure is logged and nothing else changes.
                if (!m_confTest.IsValid)
                {
                    ErrorLogger.Log("ConformanceTest", "Cannot load ConformanceTest.dll");
                    return;
                }

                // The signal is suspended during Open or Close and resumed afterwards, in the
                // catch block too, so a failure does not leave it suspended.
                m_audiometer.IsSignalSuspended = true;

                using (new SuspendUpdate(m_audiometer))
                {
                    using (new WaitCursor())
                    {
                        if (start)
                        {
                            // The PropertyChanged handler is attached only when Open returns true
                            // and the test was not active before, so repeated starts do not attach
                            // it twice.
                            if (m_confTest.Invoke<bool>("Open") && !isActive)
                                m_confTest.SubscribeEvent("PropertyChanged",this, "OnConformanceTestPropertyChanged");
                        }
                        else
                            m_confTest.Invoke("Close");

                        m_audiometer.IsSignalSuspended = false;
                    }
                }
#pragma warning restore CA1416
            }
            catch (Exception ex)
            {
                // Load or invoke failures are logged and shown to the user instead of being thrown
                // further.
                ErrorLogger.Log("ConformanceTest", ex);
                SuiteProps.ErrorMessageBox($"Cannot connect to AudConformanceTest.\n\n{ex.Message}");
                m_audiometer.IsSignalSuspended = false;
            }
        }

        /// <summary>
        /// Follows the external test's state: IsRunning sets or clears the store block directly,
        /// and IsActive turning false clears it.
        /// </summary>
        private void OnConformanceTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsActive":
                    if (!m_confTest.GetProperty<bool>(args.PropertyName))
                        m_isConfTest = false;
                    break;

                case "IsRunning":
                    m_isConfTest = m_confTest.GetProperty<bool>(args.PropertyName);
                    break;
            }
        }

#endregion
    }
}
