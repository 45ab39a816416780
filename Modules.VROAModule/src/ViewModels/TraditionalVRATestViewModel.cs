/*
 * Runs a traditional VRA hearing test. It drives an audiometer's signal and masking channels,
 * plays reward videos on local screens or through a remote server, stores threshold points into
 * audiogram curves, and can log each trial as a VRAPoint inside the curve's ExtraData. Activate
 * wires the audiometer channels, VU meter callbacks, media players and settings handlers, and
 * Deactivate unhooks them again. Turning the tone on or off flows through Test or the main-channel
 * handler into LogTest, then into PlaySignal or the no-sound-trial draw. With logging and
 * auto-record on, turning the tone off opens a timed response window that a reward, a logged
 * result or a timeout closes. LogPoint appends each result to the log and stores scorable ones as
 * audiogram points, and StorePoint routes scorable statuses back into LogPoint while logging is
 * on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Config.Suite.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views;
using Modules.VROAModule.Views.SidePanels;
using Newtonsoft.Json;
using InputType = Common.Interfaces.Enums.InputType;

namespace Modules.VROAModule.ViewModels;

/// <summary>
/// The instance passes itself to the audiogram graphs and the VU meter as their helper, so those
/// objects read state such as signal type, channel side and calibration through this class.
/// </summary>
public class TraditionalVRATestViewModel : BaseVRATestViewModel, IAudiometryStoreViewModel, INotifyPropertyChanged, IVuMeterHelper
{
    /// <summary>
    /// Builds one audiogram graph per slot of m_audiogram, with each index mapped to an earside by
    /// ToEarside. It then creates the VU meter, the commands, a data-editor action, the VROA
    /// masking signals and the initial screen list.
    /// </summary>
    public TraditionalVRATestViewModel(IModuleController moduleController, VROAViewModel vroaViewModel)
        : base(TestId.TraditionalVRA, moduleController, vroaViewModel)
    {
        m_random = new Random();

        for (int i = 0; i < m_audiogram.Length; i++)
        {
            m_audiogram[i] = new AudiogramGraphViewModel(i.ToEarside(), this, this, this, false);
        }

        m_vuMeterViewModel = new VuMeterViewModel(this);
        // When VU calibration ends, OnVuMeterPropertyChanged restores the masking channel's signal
        // type and presentation state.
        m_vuMeterViewModel.PropertyChanged += OnVuMeterPropertyChanged;

        StorePointCommand = new GenericManualCommand<AudStatus>(StorePoint);
        LogPointCommand = new GenericManualCommand<VRAResult>((r) => { LogPoint(r); });
        LevelContextMenuCommand = new Command(() => { IsLevelContextMenuVisible = true; });
        LevelUnitsCommand = new GenericCommand<int[]>(p => OnLevelUnits(p));
        PresentRewardCommand = new GenericCommand<ScreenSide>((screenSide) => { PresentReward(screenSide); });
        StopRewardCommand = new Command(() => { StopReward(); });
        EditLegendItemDataCommand = new GenericCommand<ICurveData>(c => ShowDataEditor(c));

        // The toolbar action opens the data editor with no curve preselected.
        m_actions.Add(new BaseAction(Resources.DataEditor,
                                     new ManualCommand(() => { ShowDataEditor(); }), new EditIconLight()));

        CreateMaskingSignalsViewModel(CustomSignalType.VROA);
        // Fills AvailableScreens before the first activation so the reward buttons can bind to it
        // straight away.
        UpdateScreenButtons();
    }


    /// <summary>
    /// One generator is shared by the no-sound-trial draw and the random reward order.
    /// </summary>
    private readonly Random m_random;

    /// <summary>
    /// Logging needs both the settings flag and a test that is not rewards-only. The side panels,
    /// LogPoint, the StorePoint routing and the auto-record response window all check this value.
    /// </summary>
    public bool IsLoggingEnabled => VROASettings.EnableLogging && !TraditionalRewardsOnlyVRA;

    /// <summary>
    /// The first call builds the panels: Vra, VraLog and overlays when logging is on, or VraTrad
    /// and overlays when it is off. Later calls, made when EnableLogging changes, keep the list and
    /// swap the first panel. They also add or drop the VraLog panel to match.
    /// </summary>
    protected override void CreateSidePanels()
    {
        if (m_sidePanels.Count == 0)
        {
            if (IsLoggingEnabled)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new VROAControls(this), false)
                { Tag = "Vra" });
                m_sidePanels.Add(new BaseSidePanel(new ComputerIcon(), new VROALoggingControls(this), false)
                { Tag = "VraLog" });
            }
            else
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new VROATraditionalControls(this), false)
                { Tag = "VraTrad" });
            }
            m_sidePanels.Add(new BaseSidePanel(new Eye(), new VRAOverlays(this), false));
            ActiveSidePanel = m_sidePanels[0];
        }
        else
        {
            // The log panel is looked up before the list changes so it can be skipped or removed
            // below.
            var panel = m_sidePanels.FirstOrDefault(p => p.Tag == "VraLog");
            if (IsLoggingEnabled)
            {
                // The first panel's control type depends on the logging setting, so it is replaced
                // on every rebuild.
                m_sidePanels.Remove(m_sidePanels[0]);
                m_sidePanels.Insert(0, new BaseSidePanel(new ControlsIcon(), new VROAControls(this), false)
                { Tag = "Vra" });
                // The VraLog panel is inserted at index 1 only when it is missing, so repeated
                // rebuilds never add a second copy.
                if (panel == null)
                {
                    m_sidePanels.Insert(1, new BaseSidePanel(new ComputerIcon(), new VROALoggingControls(this), false)
                    { Tag = "VraLog" });
                }
            }
            else
            {
                m_sidePanels.Remove(m_sidePanels[0]);
                m_sidePanels.Insert(0, new BaseSidePanel(new ControlsIcon(), new VROATraditionalControls(this), false)
                { Tag = "VraTrad" });
                m_sidePanels.Remove(panel);
            }
            // The active panel moves to the new first panel, because the panel shown before may
            // have just been replaced.
            ActiveSidePanel = m_sidePanels.FirstOrDefault();
        }
    }

    public InputCalibrationSettings InputCalibrationSettings => m_audViewModel.InputCalibrationSettings;

    /// <summary>
    /// Opening setup stops a running reward without advancing the playlist. Closing setup rebuilds
    /// the screen buttons and reloads the playlists from the current settings.
    /// </summary>
    public override void OnSetup(bool setupShown)
    {
        if (setupShown)
        {
            StopReward(false);
        }
        else
        {
            UpdateScreenButtons();
            VRAPlaylistManager.Reload();
        }
    }

    /// <summary>
    /// Does nothing when the test is already active. Each early step fills in something missing
    /// before base.Activate and the channel setup use it.
    /// </summary>
    public override void Activate(bool loadDefaults = true)
    {
        if (IsActive)
        {
            return;
        }

        // The audiometer interface is fetched again when none is held or when its hardware differs
        // from the parent view model's. The two level-2 commands are then told to re-evaluate
        // against the new device.
        if (m_audiometer == null ||
            !ReferenceEquals(m_audiometer.Hardware, m_audViewModel.Hardware))
        {
            m_audiometer = VROAViewModel.Hardware.Device.GetInterface<IAudiometer>();
            Level2DownCommand.Update();
            Level2UpCommand.Update();
        }

        if (m_outputsViewModel == null)
        {
            SetOutputsViewModel();
        }

        if (m_maskingOutputsViewModel == null)
        {
            SetMaskingOutputsViewModel();
        }

        if (m_patientResponse != null)
        {
            m_patientResponse.IsEnabled = true;
        }

        base.Activate(loadDefaults);

        if (m_audiometer != null)
        {
            // All channel settings below are applied inside one SuspendUpdate scope on the
            // audiometer, which is disposed at the end of the block.
            using (new SuspendUpdate(m_audiometer))
            {
                // Only a defaults load resets signal type, level and pulse type, so a
                // re-activation without defaults keeps the values the user had.
                if (loadDefaults)
                {
                    SignalType = VRACommonSettings.DefaultSignalType;
                    Level = AudiometryGeneralSettings.DefaultLevel;
                    PulseType = VRACommonSettings.DefaultPulseType;
                }

                // The device is put in HL mode first. The view model's AudioMode is then derived
                // from the test setting and the current output type.
                m_audiometer.AudioMode = AudioMode.HL;

                AudioMode = VRACommonSettings.TestAudioMode.ToAudioMode(OutputType);
                // Deactivate removes this handler. The IsActive guard at the top stops it from
                // being added twice.
                SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;                
                SignalChannel.IsSignalPresented = m_isSignalPresented;
                SignalChannel.PulseType = m_pulseType;                
                SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                SignalChannel.SignalType = SignalType;
                // The signal goes on the input of the signal side and the masking goes on the
                // opposite side's input.
                SignalChannel.InputChannel = m_signalChannelSide.Index();
                SignalChannel.Frequency = m_frequency;
                SignalChannel.Level = m_level;
                if (IsMaskingSupported)
                {
                    // The masking channel is set up only when masking is supported. It always uses
                    // a continuous pulse and the second level.
                    MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
                    MaskingChannel.SignalType = m_maskingSignalType;
                    MaskingChannel.InputChannel = m_signalChannelSide.Opposite().Index();
                    MaskingChannel.Frequency = m_frequency;
                    MaskingChannel.Level = m_level2;
                    MaskingChannel.PulseType = PulseType.Continuous;
                    MaskingChannel.IsSignalPresented = m_isMaskingPresented;
                }                
                m_audiometer.MicrophoneIndex = MicrophoneIndex;
                PatientResponse = m_audiometer.PatientResponse;
                UpdateMaskingEarside();
                SetPulseTiming();
                m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;
                UpdateHighFrequencySupport();

                VuMeterViewModel.Update();
            }

            // All four inputs report to the same callback, which decides per signal type which
            // readings reach the meter bars.
            if (m_audiometer.VuMeter != null)
            {
                m_audiometer.VuMeter.RegisterCallback(InputType.InputA, OnVuLevelChanged);
                m_audiometer.VuMeter.RegisterCallback(InputType.InputAMasking, OnVuLevelChanged);
                m_audiometer.VuMeter.RegisterCallback(InputType.InputB, OnVuLevelChanged);
                m_audiometer.VuMeter.RegisterCallback(InputType.InputBMasking, OnVuLevelChanged);
            }
        }

        // A defaults load drops the previous log window's view model, so logging starts fresh, and
        // loads the playlists.
        if (loadDefaults)
        {
            m_traditionalVRALoggingViewModel?.Dispose();
            m_traditionalVRALoggingViewModel = null;
            VRAPlaylistManager.Load();
        }
        // Deactivate discards the timer, so it is created again here with its tick interval.
        SetRewardResponseTimer();

        FilePlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged;
        CdPlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged;
        UpdateMediaPlayer();
        m_isNoSoundSignalPresented = false;
        m_lastLogResult = VRAResult.Unknown;
        // Removing the handler before adding it keeps exactly one subscription per settings
        // object, whichever path reached this point.
        VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;
        VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;
        VRACommonSettings.PropertyChanged -= OnVROASettingsPropertyChanged;
        VRACommonSettings.PropertyChanged += OnVROASettingsPropertyChanged;
    }

    /// <summary>
    /// Does nothing when inactive. A reset stops the whole VRA run and resets the playlist, while a
    /// plain deactivate only turns the signal off.
    /// </summary>
    public override void Deactivate(bool resetTest)
    {
        if (!IsActive)
        {
            return;
        }

        if (resetTest)
        {
            StopVRA();
            VRAPlaylistManager.Reset();
        }
        else
        {
            PlaySignal(false);
        }

        // The timer is stopped, unhooked and dropped so that no tick can arrive after
        // deactivation. The next Activate builds a new one.
        if (m_rewardResponseTimer != null)
        {
            m_rewardResponseTimer.Stop();
            m_rewardResponseTimer.Tick -= OnRewardResponseTimerTick;
            m_rewardResponseTimer = null;
        }

        VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;
        VRACommonSettings.PropertyChanged -= OnVROASettingsPropertyChanged;

        FilePlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;
        CdPlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;
        m_audiometer?.VuMeter?.UnRegisterCallbacks();

        // The channel handlers stay attached until base.Deactivate has finished. They are removed
        // only when an audiometer was acquired.
        base.Deactivate(resetTest);

        if (m_audiometer != null)
        {            
            SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
            MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
        }

        // A reset also closes and disposes the log window and clears the no-sound and log-result
        // state, so the next run starts without leftovers.
        if (resetTest)
        {
            if (m_traditionalVRALoggingViewModel != null)
            {
                SuiteProps.Dialog.CloseWindow(m_traditionalVRALoggingViewModel);
                m_traditionalVRALoggingViewModel?.Dispose();
                m_traditionalVRALoggingViewModel = null;
            }
            m_isNoSoundTrial = false;
            IsNoSoundSignalPresented = false;
            m_logResult = VRAResult.Unknown;
        }
    }

    #region Overrides of BaseVRATestViewModel

    #region Overrides of BaseAudiometryTestViewModel

    public override bool TraditionalVRA => true;

    #endregion

    /// <summary>
    /// Always reports no connected device.
    /// </summary>
    public bool IsDeviceConnected => false;

    public override IObservableCollection<ScreenInformation> AvailableScreens => m_availableScreens;

    /// <summary>
    /// Refreshes the screen buttons after the base class has started the run.
    /// </summary>
    protected override void StartVRA()
    {
        base.StartVRA();
        UpdateScreenButtons();
    }

    /// <summary>
    /// Every reading is shown raised by a fixed 12.5, so a reading of -20 appears as -7.5. For open
    /// or custom signals, only the input chosen by MicrophoneIndex feeds the left bar. For other
    /// signal types, input 0 feeds the left bar and input 1 feeds the right bar, and any other
    /// input is ignored.
    /// </summary>
    protected void OnVuLevelChanged(InputType inputType, double level)
    {
        double gainOffset = 12.5;
        if (SignalType == SignalType.OpenOrCustom)
        {
            if (SignalType.ToInputType(MicrophoneIndex) == inputType)
            {
                m_vuMeterViewModel.VuMeterLevelLeft = level + gainOffset;
            }
        }
        else
        {
            if (SignalType.ToInputType(0) == inputType)
            {
                m_vuMeterViewModel.VuMeterLevelLeft = level + gainOffset;
            }
            else if (SignalType.ToInputType(1) == inputType)
            {
                m_vuMeterViewModel.VuMeterLevelRight = level + gainOffset;
            }
        }
    }
    #endregion

    #region File Player

    protected MediaPlayerViewModel FilePlayerViewModel => m_audViewModel.FilePlayerViewModel;

    protected MediaPlayerViewModel CdPlayerViewModel => m_audViewModel.CdPlayerViewModel;

    /// <summary>
    /// The CD player is used for CD signals and the file player for everything else. Playlist and
    /// MediaPlayer follow whichever player the current SignalType selects.
    /// </summary>
    protected MediaPlayerViewModel MediaPlayerViewModel => SignalType == SignalType.Cd ? CdPlayerViewModel : FilePlayerViewModel;
    protected IMediaPlayer MediaPlayer => MediaPlayerViewModel?.MediaPlayer;

    public IPlaylist Playlist => MediaPlayerViewModel.Playlist;

    /// <summary>
    /// The file player is activated only for file signals while the audiometer is active. Its
    /// controls and repeat toggle are always hidden, and repeat is always forced on, so a file
    /// signal loops until it is stopped.
    /// </summary>
    protected override void UpdateMediaPlayer()
    {
        if (SignalType.IsFile())
        {
            if (m_audiometer?.IsActive == true && !m_audViewModel.FilePlayerViewModel.IsActive)
            {
                m_audViewModel.FilePlayerViewModel.Activate();
            }
        }
        m_audViewModel.FilePlayerViewModel.ShowControls = false;
        m_audViewModel.FilePlayerViewModel.ShowRepeat = false;
        m_audViewModel.FilePlayerViewModel.Repeat = true;
    }

    /// <summary>
    /// Stops the signal and clears the started flag. Reward videos are then closed on the local
    /// screens or stopped on the remote server, depending on the presentation mode.
    /// </summary>
    protected override void StopVRA()
    {
        base.StopVRA();
        PlaySignal(false);
        IsVRAStarted = false;
        if (VRACommonSettings.IsLocalPresentation)
        {
            foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
            {
                rewardVideoViewModel?.RewardVideo.Close();
            }
        }
        else
        {
            RemoteServer?.StopVRA();
        }
    }

    #endregion Player

    #region Audiometry

    /// <summary>
    /// Replaced by a new collection on each UpdateScreenButtons call rather than edited in place.
    /// </summary>
    private IObservableCollection<ScreenInformation> m_availableScreens;
    private DispatcherTimer m_rewardResponseTimer;
    /// <summary>
    /// Start of the current response window; the tick handler and TestProgress measure elapsed time
    /// from this value.
    /// </summary>
    private DateTime m_rewardResponseTime;
    /// <summary>
    /// Set when a no-sound trial is drawn and cleared by the next LogPoint, which gives that entry
    /// a no-sound number.
    /// </summary>
    private bool m_isNoSoundTrial;
    private VRALoggingViewModel m_traditionalVRALoggingViewModel;
    /// <summary>
    /// Reset to Unknown when a window opens and after each log. A timeout logs RewardResponse only
    /// while it is still Unknown.
    /// </summary>
    private VRAResult m_logResult;
    /// <summary>
    /// The last logged result, which LogPoint uses to decide whether a new result replaces the
    /// previous entry.
    /// </summary>
    private VRAResult m_lastLogResult;

    #region Overrides of BaseAudiometryTestViewModel

    /// <summary>
    /// Opens the modal data editor preset to the current earside, selected transducer and threshold
    /// type. High frequencies are shown unless the frequency range is Low.
    /// </summary>
    protected override void ShowDataEditor(ICurveData curveData = null)
    {
        var viewModel = new AudiometryDataEditorViewModel(m_dataSet, curveData as AudiometryCurveData)
        {
            SelectedEarside = Earside,
            SelectedTransducer = m_outputsViewModel.SelectedOutputViewModel.Transducer,
            SelectedThresholdType = m_thresholdType,
            ShowHighFrequencies = FrequencyRange != FrequencyRange.Low
        };
        SuiteProps.Dialog.ShowDialog(viewModel);
    }

    /// <summary>
    /// Threshold curves match the opposite ear by transducer, while other threshold types look it
    /// up without one. If a curve already exists there, the user must confirm: No aborts, and Yes
    /// removes the old curve. A clone with the earside flipped is then added.
    /// </summary>
    protected override void CopyToOppositeEar(object curveDataObject)
    {
        var curveData = curveDataObject as AudiometryCurveData;
        var oppositeCurveData = (curveData.ThresholdType == ThresholdType.Threshold) ? DataSet.GetAudiogram(
            curveData.Earside.Opposite(), curveData.TransducerData.Transducer, curveData.AudioMode, curveData.ThresholdType, curveData.IsAided) :
            DataSet.GetAudiogram(curveData.Earside.Opposite(), null, curveData.AudioMode,
            curveData.ThresholdType, curveData.IsAided);

        if (oppositeCurveData != null)
        {
            if (!SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists, null, MessageBoxButton.YesNo))
            {
                return;
            }
            m_dataSet.Remove(oppositeCurveData);
        }

        var clonedCurveData = (AudiometryCurveData)curveData.Clone();
        clonedCurveData.Earside = clonedCurveData.Earside.Opposite();
        m_dataSet.Add(clonedCurveData);
    }

    /// <summary>
    /// Ignored unless test actions are enabled, which requires a started VRA run. A release while
    /// Ctrl is held is ignored, so Ctrl keeps the tone on.
    /// </summary>
    protected override void Test(bool test)
    {
        if (!IsTestActionEnabled)
        {
            return;
        }

        if (!test && KeyboardHelper.IsCtrlDown)
        {
            return;
        }

        // On release, the no-sound state is cleared and any pending delayed signal is cancelled
        // before the tone is turned off.
        if (!test)
        {
            IsNoSoundSignalPresented = false;
            CancelDelayedSignal();
        }
        // Only this path passes processNST as true, so only Test presses can draw a no-sound
        // trial.
        LogTest(test, true);
    }

    /// <summary>
    /// Turning the tone off opens the response window when logging and auto-record are on. With
    /// no-sound trials enabled at a non-zero percentage, the random draw decides the trial.
    /// Otherwise the signal is played or stopped directly.
    /// </summary>
    private void LogTest(bool test, bool processNST = false)
    {
        if (!test && IsLoggingEnabled && VROASettings.AutoRecord)
        {
            StartRewardResponseTimer();
        }
        if (processNST && VROASettings.EnableNST && VROASettings.NoSoundTrialsPercent != 0)
        {
            NoSoundTrialPlaySignal(test);
            return;
        }
        PlaySignal(test);
    }


    private bool m_isNoSoundSignalPresented;

    /// <summary>
    /// Both IsSignalPresented and IsSoundAudible fold in this flag, so a change notifies both of
    /// them.
    /// </summary>
    public bool IsNoSoundSignalPresented
    {
        get => m_isNoSoundSignalPresented;
        set
        {
            if (m_isNoSoundSignalPresented == value)
            {
                return;
            }
            m_isNoSoundSignalPresented = value;
            OnPropertyChanged(nameof(IsSignalPresented));
            OnPropertyChanged(nameof(IsSoundAudible));
        }
    }

    /// <summary>
    /// The setter writes only the base value. While the no-sound flag is set, the getter still
    /// reads true even after it is set to false.
    /// </summary>
    public override bool IsSignalPresented { get => base.IsSignalPresented || IsNoSoundSignalPresented; set => base.IsSignalPresented = value; }
    public override bool IsSoundAudible => base.IsSoundAudible || IsNoSoundSignalPresented;

    /// <summary>
    /// Does nothing when inactive. Releases always stop both the channel and the player.
    /// </summary>
    private void NoSoundTrialPlaySignal(bool test)
    {
        if (!IsActive)
        {
            return;
        }

        // Next(0, 100) yields 0 to 99, and the tone plays only when the draw exceeds the
        // percentage. At 20 percent, draws 0 to 20 give a no-sound trial, which is 21 of 100
        // outcomes.
        int randomValue = m_random.Next(0, 100);
        int percentageValue = VROASettings.NoSoundTrialsPercent;
        if (test)
        {
            if (randomValue > percentageValue)
            {
                SignalChannel.IsSignalPresented = test;
                MediaPlayerViewModel.Play();
            }
            else
            {                
                // Nothing is played, but the flag makes the presentation properties read true, and
                // the next LogPoint numbers the trial as a no-sound trial.
                m_isNoSoundTrial = true;
                IsNoSoundSignalPresented = true;
            }
        }
        else
        {
            SignalChannel.IsSignalPresented = test;
            MediaPlayerViewModel.StopPlayer();
        }
    }

    /// <summary>
    /// Does nothing when inactive. For media signals, the player is also started, or stopped after
    /// Stop on release. Other signal types rely on the presentation flag alone.
    /// </summary>
    private void PlaySignal(bool play)
    {
        if (!IsActive)
        {
            return;
        }
        IsSignalPresented = play;

        if (SignalChannel.SignalType.IsMedia())
        {
            if (play)
            {
                MediaPlayerViewModel.Play();
            }
            else
            {
                Stop();
                MediaPlayerViewModel.StopPlayer();
            }
        }
    }

    /// <summary>
    /// The channels are routed by EffectiveSignalChannelSide, with masking on the opposite input,
    /// while the VU meter and both players get the raw side. A player's ChannelSide change is
    /// written back here by the media handler, and the unchanged-value check ends that round trip.
    /// </summary>
    public override Earside SignalChannelSide
    {
        get => base.SignalChannelSide;
        set
        {
            if (value == m_signalChannelSide)
            {
                return;
            }
            base.SignalChannelSide = value;
            SignalChannel.InputChannel = EffectiveSignalChannelSide.Index();
            MaskingChannel.InputChannel = EffectiveSignalChannelSide.Opposite().Index();
            VuMeterViewModel.SignalChannelSide = m_signalChannelSide;
            FilePlayerViewModel.ChannelSide = CdPlayerViewModel.ChannelSide = m_signalChannelSide;
        }
    }

    /// <summary>
    /// Auto-record stores points directly only while logging is off. With logging on, results go
    /// through LogPoint instead.
    /// </summary>
    public override bool IsAutoRecordEnabled => VROASettings.AutoRecord && !VROASettings.EnableLogging;

    protected override void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
    {
        switch (agrs.PropertyName)
        {
            case nameof(ISignalChannel.IsSignalPresented):
                // Auto-record without logging stores a Heard point each time the tone turns on or
                // its level changes. With logging on, IsAutoRecordEnabled is false and LogPoint
                // scores the point instead.
                if (SignalChannel.IsSignalPresented && IsAutoRecordEnabled)
                {
                    StorePoint(AudStatus.Heard);
                }
                // The flag is passed without processNST, so presentation changes made on the
                // channel itself never draw a no-sound trial.
                LogTest(SignalChannel.IsSignalPresented);
                IsNoSoundSignalPresented = false;
                break;

            case nameof(ISignalChannel.Level):
                if (SignalChannel.IsSignalPresented && IsAutoRecordEnabled)
                {
                    StorePoint(AudStatus.Heard);
                }
                break;            
            case nameof(ISignalChannel.OutputChannel):
                // A new output channel may be free-field, which can switch the earside to Both.
                UpdateVROATransducerType();
                break;            
        }
        base.OnMainChannelPropertyChanged(sender, agrs);
    }

    /// <summary>
    /// Changing the signal type turns the current signal off and refreshes the VU meter for the new
    /// input mapping.
    /// </summary>
    protected override void OnSignalTypeChanged()
    {
        PlaySignal(false);
        m_vuMeterViewModel.Update();
    }

    /// <summary>
    /// When calibration finishes, the masking channel gets its effective signal type back. Masking
    /// is presented if the level is binaural and the signal is on, or if masking is switched on.
    /// </summary>
    private void OnVuMeterPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(VuMeterViewModel.IsCalibrating))
        {
            if (!VuMeterViewModel.IsCalibrating)
            {
                MaskingChannel.SignalType = EffectiveMaskingSignalType;
                MaskingChannel.IsSignalPresented = (IsLevelBinaural && IsSignalPresented) || IsMaskingPresented;
            }
        }
    }

    /// <summary>
    /// Each handled setting is acted on here, and every change is then passed to the base handler.
    /// </summary>
    protected override void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(VRACommonSettings.FFBinaural):
                if (SignalChannel?.OutputChannel?.Transducer is { } transducer &&
                    transducer.Type.IsFF() && VRACommonSettings.FFBinaural)
                {
                    Earside = Earside.Both;
                }
                break;
            case nameof(VROASettings.RewardResponseTimer):
                // Only the tick interval is reset. The window length is read again from settings
                // on every tick.
                SetRewardResponseTimer();
                break;
            case nameof(VROASettings.EnableLogging):
                OnPropertyChanged(nameof(IsAutoRecordEnabled));
                // Turning logging off closes and disposes an open log window before the side
                // panels are rebuilt without the log panel.
                if (!IsLoggingEnabled && m_traditionalVRALoggingViewModel != null)
                {
                    SuiteProps.Dialog.CloseWindow(m_traditionalVRALoggingViewModel);
                    m_traditionalVRALoggingViewModel?.Dispose();
                    m_traditionalVRALoggingViewModel = null;
                }
                CreateSidePanels();
                OnPropertyChanged(nameof(IsLoggingEnabled));
                break;
            case nameof(VRACommonSettings.IsLocalPresentation):
                /* do nothing - pass parent's calling */
                break;
            default:
                break;
        }
        base.OnVROASettingsPropertyChanged(sender, e);
    }

    /// <summary>
    /// Events from inactive players are ignored. A new track stops the signal, a side change syncs
    /// SignalChannelSide, and a player that starts playing marks the signal presented; stopping
    /// playback changes nothing here.
    /// </summary>
    private void OnMediaPlayerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        var mediaPlayerViewModel = sender as MediaPlayerViewModel;
        if (!mediaPlayerViewModel.IsActive)
        {
            return;
        }
        switch (args.PropertyName)
        {
            case nameof(MediaPlayerViewModel.Playlist):
                VuMeterViewModel.Update();
                break;            
            case nameof(MediaPlayerViewModel.SelectedTrack):
                PlaySignal(false);
                break;
            case nameof(MediaPlayerViewModel.ChannelSide):
                SignalChannelSide = mediaPlayerViewModel.ChannelSide;
                break;
            case nameof(MediaPlayerViewModel.IsPlaying):
                if (mediaPlayerViewModel.IsPlaying)
                {
                    IsSignalPresented = true;
                }
                break;
            default:
                break;
        }
    }
    #endregion

    #region Override of BaseDataSetTestViewModel

    /// <summary>
    /// Clears both the audiogram data set and the log view's contents.
    /// </summary>
    public override void ClearData()
    {
        m_dataSet?.Clear();
        m_traditionalVRALoggingViewModel?.Clear();
    }
    #endregion

    #region Actions

    /// <summary>
    /// Test actions also require a started VRA run.
    /// </summary>
    public override bool IsTestActionEnabled => IsVRAStarted && base.IsTestActionEnabled;

    protected override void PlayVideo(ScreenSide screenSide, TimeSpan rewardLength)
    {
        base.PlayVideo(screenSide, rewardLength);              
    }

    /// <summary>
    /// After a video stops, the playlist moves to the next reward only when the selected playlist
    /// has reward videos.
    /// </summary>
    protected override void OnVideoStopped()
    {
        StopVideo();
        if (!VRAPlaylistManager.SelectedPlaylist.RewardVideos.Any())
        {
            return;
        }
        NextReward();
    }

    /// <summary>
    /// Ignored until the VRA run is started. In local mode, calls from other threads are re-invoked
    /// on the UI dispatcher before any video state is touched.
    /// </summary>
    private void PresentReward(ScreenSide screenSide)
    {
        if (!IsVRAStarted)
        {
            return;
        }

        if (VRACommonSettings.IsLocalPresentation)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    PresentReward(screenSide));
                return;
            }
            // A reward that interrupts a playing video stops it and advances the playlist first,
            // so the new reward does not replay the same clip.
            bool wasVideoPlaying = IsVideoPlaying;
            StopVideo();
            if (wasVideoPlaying)
            {
                NextReward();
            }

            // During an open response window the reward lasts only as long as that window.
            // Presenting it logs a Response.
            PlayVideo(screenSide, TimeSpan.FromSeconds(IsAutoRecording ? VROASettings.RewardResponseTimer : VROASettings.RewardLength));
            IsVideoPlaying = true;
            // IsAutoRecording is read twice before this call stops the timer, so the reward length
            // and the logged Response both see the open window.
            StopRewardResponseTimer(IsAutoRecording ? VRAResult.Response : (VRAResult?)null);
        }
        else
        {
            // Remote mode sends only the file name of the selected video with the normal reward
            // length, then advances the playlist locally.
            RemoteServer?.ShowReward(screenSide, System.IO.Path.GetFileName(VRAPlaylistManager.SelectedPath.LocalPath), VROASettings.RewardLength);
            NextReward();
        }
    }

    /// <summary>
    /// Acts only in local presentation mode. Setup passes false so the playlist keeps its place.
    /// </summary>
    private void StopReward(bool moveNext = true)
    {
        if (!IsVRAStarted)
        {
            return;
        }

        if (VRACommonSettings.IsLocalPresentation)
        {
            StopVideo();
            if (moveNext)
            {
                NextReward();
            }
        }
    }

    /// <summary>
    /// Runs on the UI dispatcher and does nothing when there is no playlist or it has no videos. An
    /// explicit order overrides the setting for one step.
    /// </summary>
    private void NextReward(VRARewardOrder? order = null)
    {
        if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                NextReward(order));
            return;
        }

        var rewardVideos = VRAPlaylistManager.SelectedPlaylist?.RewardVideos;
        if (rewardVideos == null || !rewardVideos.Any())
        {
            return;
        }
        switch (order ?? VROASettings.RewardOrder)
        {
            // If the random pick is the video already selected, this step falls back to
            // consecutive order, so the same video never plays twice in a row unless the list has
            // only one.
            case VRARewardOrder.Random:
                var currentVideoDTO = rewardVideos.ElementAt(m_random.Next(0, rewardVideos.Count()));
                var currentUri = currentVideoDTO.RewardVideoPathUri;
                if (VRAPlaylistManager.SelectedPath == currentUri)
                {
                    NextReward(VRARewardOrder.Consecutive);
                    return;
                }
                VRAPlaylistManager.LastVideo = VRAPlaylistManager.NextVideo.ToString();                
                VRAPlaylistManager.NextVideo = currentVideoDTO.RewardVideoName;
                VRAPlaylistManager.SelectedPath = currentUri;
                break;
            case VRARewardOrder.Consecutive:
                // The current video's index is found by path and stepped with wrap-around. With
                // three videos and the current one at index 2, the next index is 0.
                var videoIndex = rewardVideos.IndexOf(rewardVideos.FirstOrDefault(x =>
                    Equals(x.RewardVideoPathUri, VRAPlaylistManager.SelectedPath)));
                var lastVideoDTO = rewardVideos.ElementAt(videoIndex);
                videoIndex = (videoIndex + 1) % rewardVideos.Count;
                var nextVideoDTO = rewardVideos.ElementAt(videoIndex);
                VRAPlaylistManager.LastVideo = lastVideoDTO.RewardVideoName;
                VRAPlaylistManager.NextVideo = nextVideoDTO.RewardVideoName;
                VRAPlaylistManager.SelectedPath = nextVideoDTO.RewardVideoPathUri;
                break;
            case VRARewardOrder.None:
                // With no reward order, both names show a dash and the selected path stays
                // unchanged.
                VRAPlaylistManager.NextVideo = "-";
                VRAPlaylistManager.LastVideo = "-";
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Local mode lists the assigned screens sorted by side, and remote mode lists the screens
    /// reported by the server. An All entry is appended unless already present, but an empty list
    /// stays empty. The change is raised because the collection instance is new.
    /// </summary>
    private void UpdateScreenButtons()
    {
        m_availableScreens = new ObservableCollection<ScreenInformation>();
        if (VRACommonSettings.IsLocalPresentation)
        {
            foreach (var screen in ScreenSettings.Screens.Where(s => s.IsAssigned()).OrderBy(s => s.ScreenSide))
            {
                m_availableScreens.Add(new ScreenInformation(screen.ScreenSide));
            }
        }
        else if (m_remoteScreens != null)
        {
            foreach (var screen in m_remoteScreens)
            {
                m_availableScreens.Add(new ScreenInformation(screen));
            }
        }
        if (m_availableScreens.Any())
        {
            if (!m_availableScreens.Any(s => s.ScreenSide == ScreenSide.All))
            {
                m_availableScreens.Add(new ScreenInformation(ScreenSide.All));
            }
        }
        OnPropertyChanged(nameof(AvailableScreens));
    }
    #endregion 
    /// <summary>
    /// Array positions hold the level units, the up step and the down step, in that order. A
    /// missing or zero entry leaves its setting unchanged, so {5, 0, 10} sets units to 5 and the
    /// down step to 10.
    /// </summary>
    private void OnLevelUnits(int[] units)
    {
        if (units == null)
        {
            return;
        }
        if (units.Length > 0 && units[0] != 0)
        {
            AudiometryGeneralSettings.LevelUnits = units[0];
        }
        if (units.Length > 1 && units[1] != 0)
        {
            AudiometryGeneralSettings.LevelUnitUpStep = units[1];
        }
        if (units.Length > 2 && units[2] != 0)
        {
            AudiometryGeneralSettings.LevelUnitDownStep = units[2];
        }
    }

    /// <summary>
    /// Applies the same free-field binaural rule as the FFBinaural setting change.
    /// </summary>
    private void UpdateVROATransducerType()
    {
        if (SignalChannel.OutputChannel?.Transducer is { } transducer && transducer.Type.IsFF() && VRACommonSettings.FFBinaural)
        {
            Earside = Earside.Both;
        }
    }

    /// <summary>
    /// True while the response timer runs, which is the open response window.
    /// </summary>
    private bool IsAutoRecording => (m_rewardResponseTimer?.IsEnabled ?? false);

    /// <summary>
    /// Creates the timer once and sets the tick to 100 ms. The window length itself is checked on
    /// each tick, not set as the interval.
    /// </summary>
    private void SetRewardResponseTimer()
    {
        if (m_rewardResponseTimer == null)
        {
            m_rewardResponseTimer = new DispatcherTimer();
            m_rewardResponseTimer.Tick += OnRewardResponseTimerTick;
        }
        m_rewardResponseTimer.Interval = TimeSpan.FromMilliseconds(ProgressTimeInterval);
    }

    private const int ProgressTimeInterval = 100;
    /// <summary>
    /// Stray ticks after deactivation or after stopping are ignored. With a 3-second window, about
    /// 30 ticks raise progress before the timeout closes it. On timeout, RewardResponse is logged
    /// while nothing else is recorded.
    /// </summary>
    private void OnRewardResponseTimerTick(object sender, EventArgs e)
    {
        if (!m_isActive || m_rewardResponseTimer?.IsEnabled != true)
        {
            return;
        }
        if (DateTime.Now >= m_rewardResponseTime + TimeSpan.FromSeconds(VROASettings.RewardResponseTimer))
        {
            StopRewardResponseTimer(m_logResult == VRAResult.Unknown ? VRAResult.RewardResponse : (VRAResult?)null);
            return;
        }
        OnPropertyChanged(nameof(TestProgress));
    }

    /// <summary>
    /// Clears both result trackers and restarts the clock. Calling this while a window is open
    /// starts the window over.
    /// </summary>
    private void StartRewardResponseTimer()
    {
        m_logResult = VRAResult.Unknown;
        m_lastLogResult = VRAResult.Unknown;
        m_rewardResponseTime = DateTime.Now;
        m_rewardResponseTimer?.Start();
    }

    /// <summary>
    /// LogPoint calls this without a result, so logging from here cannot loop back into another
    /// log.
    /// </summary>
    private void StopRewardResponseTimer(VRAResult? vraResult = null)
    {
        m_rewardResponseTimer?.Stop();
        if (vraResult.HasValue)
        {
            LogPoint(vraResult.Value);
        }
        OnPropertyChanged(nameof(TestProgress));
    }

    /// <summary>
    /// Fraction of the window elapsed, such as 1.5 s of a 3 s window giving 0.5. It is 0 while no
    /// window is open.
    /// </summary>
    public double TestProgress => (m_rewardResponseTimer?.IsEnabled == true) ?
        (DateTime.Now - m_rewardResponseTime).TotalSeconds / VROASettings.RewardResponseTimer : 0.0;

    #region Embedded Classes

    /// <summary>
    /// One logged trial. CreatedTime holds DateTime.Now ticks, and IsNoSoundTrial is null for
    /// normal trials or a 1-based running number for no-sound trials.
    /// </summary>
    public class VRAPoint
    {
        public long? CreatedTime { get; set; }
        public double Level { get; set; }
        public Earside Earside { get; set; }
        public int Frequency { get; set; }
        public int? IsNoSoundTrial { get; set; }
        public TransducerType TransducerType { get; set; }
        public VRAResult Result { get; set; }
        /// <summary>
        /// Levels are compared after rounding to one decimal, so 40.04 matches 40.0 but 40.06
        /// rounds to 40.1 and does not.
        /// </summary>
        public bool Equals(Earside earside, int frequency, double level) => (Earside == earside && Frequency == frequency && Math.Round(Level, 1) == Math.Round(level, 1));
    }

    /// <summary>
    /// Stored as a curve's ExtraData and holds that curve's log entries in order.
    /// </summary>
    public class VRALogData
    {
        public IList<VRAPoint> Points { get; set; }
    }
    #endregion Embedded Classes

    /// <summary>
    /// Finds the Threshold curve for this earside, the selected transducer, the current audio mode
    /// and the aided state. When asked to create one, it builds and adds a new curve configured
    /// from the current channel and hooks its collection-changed handler.
    /// </summary>
    public AudiometryCurveData GetCurrentAudiogram(Earside earside, bool create = false)
    {
        var curveData = m_dataSet.GetAudiogram(earside, OutputsViewModel.SelectedOutputViewModel.Transducer,
            AudioMode, ThresholdType.Threshold, m_isAided);
        if (curveData is null && create)
        {
            curveData = m_dataSet.CreateCurve();
            curveData.AudioMode = m_audioMode;
            curveData.Signal = SignalChannel.SignalType;
            curveData.IsPulsed = SignalChannel.PulseType.IsPulsed();
            curveData.ThresholdType = ThresholdType.Threshold;
            curveData.TransducerData = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
            curveData.Earside = earside;
            curveData.IsAided = m_isAided;
            curveData.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
            DataSet.Add(curveData);
        }

        return curveData;
    }

    /// <summary>
    /// Stops at the first failing check, so a null or protected curve is never removed.
    /// </summary>
    protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
    {
        return curveData != null && CanDeleteCurve(curveData) &&
            DataSet.Remove((AudiometryCurveData)curveData);
    }

    /// <summary>
    /// True when the current earside's curve has a point at the channel's exact frequency and
    /// level.
    /// </summary>
    protected override bool CanDeletePoint()
    {
        var curveData = GetCurrentAudiogram(m_audViewModel.Earside, false);
        return curveData != null && curveData.Any(n =>
            n.Frequency == SignalChannel.Frequency && n.Level == SignalChannel.Level);
    }

    /// <summary>
    /// Graph coordinates are rounded to the grid, and a point there is deletable when the curve has
    /// any point at that frequency.
    /// </summary>
    public bool CanDeletePoint(Point point, Earside earside)
    {
        var frequency = RoundFrequency(point.X);
        int level = RoundLevel(point.Y);
        var curveData = GetCurrentAudiogram(earside, false);
        return curveData != null && curveData.Any(n => n.Frequency == frequency);
    }


    /// <summary>
    /// Removes the point at the channel's current frequency and level. A curve left empty is
    /// removed from the data set only when it carries no log data, so a curve with log entries
    /// survives.
    /// </summary>
    protected override bool DeletePoint()
    {
        if (!base.CanDeletePoint())
        {
            return false;
        }
        var curveData = GetCurrentAudiogram(m_audViewModel.Earside, false);
        if (curveData == null)
        {
            return false;
        }
        bool removed = curveData.Remove(curveData.First(n =>
                                                          n.Frequency == SignalChannel.Frequency && n.Level == SignalChannel.Level));

        if (curveData.Count == 0 && curveData.ExtraData == null)
        {
            DataSet.Remove(curveData);
        }
        DeletePointCommand.Update();
        return removed;
    }

    /// <summary>
    /// The point comes from graph coordinates rounded to the grid. When needCtrlKey is set, nothing
    /// happens unless Ctrl is held.
    /// </summary>
    public void DeletePoint(Point point, Earside earside, bool needCtrlKey = false)
    {
        if (needCtrlKey && !KeyboardHelper.IsCtrlDown)
        {
            return;
        }
        var frequency = RoundFrequency(point.X);
        int level = RoundLevel(point.Y);
        DeletePoint(earside, frequency, level);
    }

    /// <summary>
    /// Removes the rounded point, then drops the curve if it is now empty and has no log data.
    /// </summary>
    private void DeletePoint(Earside earside, int frequency, int level)
    {
        var curveData = GetCurrentAudiogram(earside, false);
        if (curveData == null)
        {
            return;
        }
        curveData.Remove(frequency, level, !AudiometryViewSettings.ShowUnmaskedPoints);
        if (curveData.Count == 0 && curveData.ExtraData == null)
        {
            DataSet.Remove(curveData);
        }
    }

    /// <summary>
    /// Used when a logged result is replaced. It removes the audiogram point on the entry's curve
    /// whose frequency and level match the entry, with levels rounded to one decimal.
    /// </summary>
    private void DeletePoint(VRAPoint vraPoint)
    {
        var curveData = GetCurrentAudiogram(vraPoint.Earside, false);
        var existingDataPoint = curveData?.FirstOrDefault(p => vraPoint.Equals(vraPoint.Earside, p.Frequency, p.Level));
        if (existingDataPoint != null)
        {
            curveData.Remove(existingDataPoint);
        }
    }

    /// <summary>
    /// Stores a scorable log entry, using Both for free-field under the always-binaural setting.
    /// The result is converted to an AudStatus, and the frequency jump strategy runs after storing.
    /// </summary>
    public void StorePoint(VRAPoint vraPoint)
    {
        var earside = vraPoint.Earside;
        if (SignalChannel.OutputChannel?.Transducer is { } transducer && transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
        {
            earside = Earside.Both;
        }
        StorePoint(earside, vraPoint.Frequency, ToIntLevel(vraPoint.Level), vraPoint.Result.ToAudStatus());
        ExecuteFrequencyJumpStrategy();
    }

    public void StorePoint(AudStatus status)
    {
        // LogPoint stores a scoring result itself; any other result it only logs, so it is still
        // stored below.
        if (IsVRAStarted && IsLoggingEnabled && status.ToVRAResult().CanScore())
        {
            LogPoint(status.ToVRAResult());
            return;
        }
        // Otherwise the point is stored at the channel's current frequency and level, then passed
        // to LogPoint. LogPoint returns at once when the run is not started or logging is off.
        Earside earside = Earside;
        if (SignalChannel.OutputChannel?.Transducer is { } transducer && transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
        {
            earside = Earside.Both;
        }
        StorePoint(earside, SignalChannel.Frequency, ToIntLevel(SignalChannel.Level), status);
        ExecuteFrequencyJumpStrategy();
        LogPoint(status.ToVRAResult());
    }

    /// <summary>
    /// Creates the curve by default and ensures its ExtraData holds a VRALogData with a Points
    /// list. The curve is marked modified so the new log entry counts as a change.
    /// </summary>
    private AudiometryCurveData GetAudiometryCurveData(Earside earside, bool create = true)
    {
        var curveData = GetCurrentAudiogram(earside, create);
        if (curveData != null)
        {
            curveData.ExtraData ??= new VRALogData();
            curveData.IsModified = true;
            var logData = curveData.ExtraData as VRALogData;
            logData.Points ??= new List<VRAPoint>();
        }
        return curveData;
    }

    /// <summary>
    /// Does nothing unless a run is started with logging on. Each call closes the response window
    /// before recording.
    /// </summary>
    public void LogPoint(VRAResult result)
    {
        if (!IsVRAStarted || !IsLoggingEnabled)
        {
            return;
        }
        // Replacement is decided before the window closes: auto-record on, no window open, and a
        // result allowed to replace the last one.
        bool isResultReplace = (!IsAutoRecording && VROASettings.AutoRecord &&
            result.CanReplace(m_lastLogResult));

        StopRewardResponseTimer();
        // A puppet result is dropped when puppets are disabled, but the response window has
        // already been closed above.
        if (result == VRAResult.Puppet && !VROASettings.EnablePuppet)
        {
            return;
        }
        var earside = Earside;
        if (SignalChannel.OutputChannel?.Transducer is { } transducer && transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
        {
            earside = Earside.Both;
        }
        var transducerType = Transducer?.Type ?? TransducerType.Headphone;
        var frequency = SignalChannel.Frequency;
        int? isNoSoundTrial = default;

        var logData = GetAudiometryCurveData(earside)?.ExtraData as VRALogData;

        if (m_isNoSoundTrial)
        {
            // No-sound entries are numbered after the earlier ones in this curve's log; with two
            // already logged, this one gets 3.
            isNoSoundTrial = (logData?.Points?.Count(n => n.IsNoSoundTrial.HasValue) ?? 0) + 1;
            m_isNoSoundTrial = false;
        }

        var vraPoint = new VRAPoint
        {
            Earside = earside,
            Frequency = frequency,
            Level = Level,
            Result = result,
            TransducerType = transducerType,
            IsNoSoundTrial = isNoSoundTrial,
            CreatedTime = DateTime.Now.Ticks
        };
        // Only the last entry is replaced, and only when it has the same earside, frequency and
        // level. Both its audiogram point and its log entry are removed.
        if (isResultReplace)
        {
            var existingVRAPoint = logData?.Points?.LastOrDefault();
            if (existingVRAPoint != null && existingVRAPoint.Equals(earside, frequency, Level))
            {
                DeletePoint(existingVRAPoint);
                logData.Points.RemoveAt(logData.Points.Count - 1);
            }
        }

        logData.Points.Add(vraPoint);
        // Scorable results also become audiogram points through StorePoint(VRAPoint), while others
        // are only logged.
        if (result.CanScore())
        {
            StorePoint(vraPoint);
        }

        m_lastLogResult = result;
        m_logResult = VRAResult.Unknown;
        PointLogged?.Invoke(vraPoint);
    }

    /// <summary>
    /// Raised once for each entry appended to a log, after any replacement and storing are done.
    /// </summary>
    public event Action<VRAPoint> PointLogged;

    /// <summary>
    /// When needControlToBeDown is set, nothing happens unless Ctrl is held. The point is stored on
    /// the view model's Earside, or on Both under the free-field rule, rather than on the earside
    /// argument.
    /// </summary>
    public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
    {
        if (needControlToBeDown && !KeyboardHelper.IsCtrlDown)
        {
            return;
        }
        var frequency = RoundFrequency(point.X);
        int level = RoundLevel(point.Y);
        earside = Earside;
        if (SignalChannel.OutputChannel?.Transducer is { } transducer && transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
        {
            earside = Earside.Both;
        }
        StorePoint(earside, frequency, level);
    }

    /// <summary>
    /// Creates the curve when missing and returns null without storing when it is read-only.
    /// Transducer data is replaced when it differs from the current output's transducer.
    /// </summary>
    private AudiometryDataPoint StorePoint(Earside earside, int frequency, int level, AudStatus status = AudStatus.Heard)
    {
        var curveData = GetCurrentAudiogram(earside, true);
        if (curveData.IsReadOnly)
        {
            return null;
        }

        if (curveData.TransducerData?.Transducer?.Equals(OutputsViewModel.Transducer) != true)
        {
            curveData.TransducerData = new TransducerData(OutputsViewModel.Transducer, earside);
        }

        var isMasking = MaskingChannel.IsSignalPresented;

        // One point is kept per frequency. A new frequency adds a point. An existing point is
        // overwritten as the threshold when masking is on or unmasked points are shown; otherwise
        // it takes the unmasked threshold.
        var dataPoint = curveData.FirstOrDefault(n => n.Frequency == frequency);

        // A level of 999 leaves the curve unchanged and returns the existing point at that
        // frequency, if there is one.
        if (level != 999)
        {
            if (dataPoint == null)
            {
                dataPoint = new AudiometryDataPoint()
                {
                    Frequency = frequency,
                    Level = level,
                    MaskingLevel = isMasking ? Level2 : (int?)null,
                    Status = status
                };
                curveData.Add(dataPoint);
            }
            else if (isMasking || AudiometryViewSettings.ShowUnmaskedPoints)
            {
                dataPoint.SetThreshold(level, status, isMasking ? Level2 : (int?)null);
            }
            else
            {
                dataPoint.SetUnmaskedThreshold(level, status, false);
            }
        }

        DeletePointCommand.Update();
        return dataPoint;
    }

    #endregion Audiometry

    /// <summary>
    /// Creates the log view model once and reuses it. The window's position is restored when it
    /// opens and saved to settings when it closes, and any failure is shown in an error box.
    /// </summary>
    internal void ShowLoggingView()
    {
        try
        {
            if (IsLoggingEnabled)
            {
                m_traditionalVRALoggingViewModel ??= new VRALoggingViewModel(this);
                ModuleController.DialogHelper.ShowWindow(m_traditionalVRALoggingViewModel, (window, isOpen) =>
                {
                    if (isOpen)
                    {
                        WindowsPositionHelper.RecallPosition(VROASettings.LogWindowPosition, window);
                    }
                    else
                    {
                        VROASettings.LogWindowPosition = WindowsPositionHelper.StorePosition(window);
                    }
                });
                ModuleController.DialogHelper.BringToFront(m_traditionalVRALoggingViewModel);
            }
        }
        catch (Exception exp)
        {
            SuiteProps.ErrorMessageBox(exp.Message);
        }
    }

    #region Implementation of IKeyCommandHandler
    /// <summary>
    /// Most handled commands return true. The reward, start/stop and result commands break instead,
    /// so the base handler also sees them. PresentRewardForTop targets the Center screen and
    /// PresentRewardForNone targets All.
    /// </summary>
    public override bool CommandExecuter(Commands command)
    {
        switch (command)
        {
            case Commands.TestToggle:
                // A toggle presses the tone unless the interrupt is reversed, in which case it
                // releases it.
                Test(!IsReversedInterrupt);
                return true;
            case Commands.TestOn:
                Test(true);
                return true;
            case Commands.ReverseTestToggle:
                Test(IsReversedInterrupt);
                return true;
            case Commands.TestOff:
                Stop();
                return true;
            case Commands.ToneCancel:
                CancelDelayedSignal();
                return true;
            case Commands.FrequencyUp:
                FrequencyUpCommand.Execute(null);
                return true;
            case Commands.FrequencyDown:
                FrequencyDownCommand.Execute(null);
                return true;
            case Commands.ClearMarker:
                DeletePoint(new Point(Frequency, Level), Earside, false);
                return true;
            case Commands.ClearData:
                var curveData = GetCurrentAudiogram(m_audViewModel.Earside, false);
                DeleteCurve(curveData);
                return true;
            case Commands.StoreHeard:
                StorePointCommand.Execute(AudStatus.Heard);
                return true;
            case Commands.StorePointNo:
                StorePointCommand.Execute(AudStatus.DidNotTest);
                return true;
            case Commands.StorePointNR:
                StorePointCommand.Execute(AudStatus.NoResponse);
                return true;
            case Commands.StorePointOther:
                StorePointCommand.Execute(AudStatus.CouldNotTest);
                return true;
            case Commands.PresentRewardForAll:
                PresentReward(ScreenSide.All);
                break;
            case Commands.PresentRewardForLeft:
                PresentReward(ScreenSide.Left);
                break;
            case Commands.PresentRewardForTop:
                PresentReward(ScreenSide.Center);
                break;
            case Commands.PresentRewardForRight:
                PresentReward(ScreenSide.Right);
                break;
            case Commands.PresentRewardForNone:
                PresentReward(ScreenSide.All);
                break;
            case Commands.StopReward:
                StopReward();
                return true;
            case Commands.SpeechNoise:
                SignalType = SignalType.OpenOrCustom;
                return true;
            case Commands.ToggleInOrOut:
                StartStop();
                break;
            case Commands.RewardResult_Head:
                LogPoint(VRAResult.Response);
                break;
            case Commands.RewardResult_Reward:
                LogPoint(VRAResult.RewardResponse);
                break;
            case Commands.RewardResult_Performance:
                LogPoint(VRAResult.PerformanceResponse);
                break;
            case Commands.RewardResult_No:
                LogPoint(VRAResult.NoResponse);
                break;
            case Commands.RewardResult_Puppet:
                LogPoint(VRAResult.Puppet);
                break;
            default:
                break;
        }
        return base.CommandExecuter(command);
    }
    #endregion

    /// <summary>
    /// Both texts are always empty for this test.
    /// </summary>
    public string InformationText => string.Empty;
    public string TestStatusText => string.Empty;

    public ICommand PresentRewardCommand { get; }

    public ICommand StopRewardCommand { get; }

    /// <summary>
    /// Builds the test view bound to this view model.
    /// </summary>
    protected override FrameworkElement GenerateView()
    {
        return new VROATestView(this);
    }
}
