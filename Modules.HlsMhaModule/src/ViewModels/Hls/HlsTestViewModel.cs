using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SettingsUi;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.HlsMhaModule.Views.Hls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Modules.HlsMhaModule.ViewModels.Hls;

/// <summary>
/// The Test Page ViewModel for HLS.
/// </summary>
internal class HlsTestViewModel : BaseTestViewModel, IAudiometryDataViewModel, IAudiometryStoreViewModel
{
    /// <summary>
    /// The default playlst name.
    /// </summary>
    private const string DefaultPlaylistName = "Sound Sensations";

    /// <summary>
    /// The frequencies.
    /// </summary>
    private readonly int[] m_frequencies = AudConstants.Frequencies;

    /// <summary>
    /// The ViewModel of main module.
    /// </summary>
    private readonly HlsMhaViewModel m_hlsMhaViewModel;

    /// <summary>
    /// The audiogram curve view models.
    /// </summary>
    private readonly ConverterObservableCollection<
        AudiometryCurveData,
        AudiogramCurveViewModel
    > m_audiogramCurveViewModels;

    /// <summary>
    /// The audiogram view models.
    /// </summary>
    private readonly AudiogramGraphViewModel[] m_audiogramViewModel = new AudiogramGraphViewModel[3];

    /// <summary>
    /// The HLS curve for the left and right ear.
    /// </summary>
    private readonly AudiometryCurveData[] m_hlsCurves = new AudiometryCurveData[2];

    /// <summary>
    /// Audiograms used for overlaying pictures.
    /// </summary>
    private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels =
        new ObservableCollection<AudiogramCurveViewModel>();

    /// <summary>
    /// Flag to indicate if we're currently simulating or not.
    /// </summary>
    private bool m_isSimulating;

    /// <summary>
    /// The currently selected earside for the HLS sound.
    /// </summary>
    private Earside m_signalEarside;

    /// <summary>
    /// The legends for the different curves.
    /// </summary>
    private readonly ConverterObservableCollection<
        AudiogramCurveViewModel,
        AudiogramLegendViewModel
    >[] m_audiogramLegends = new ConverterObservableCollection<
        AudiogramCurveViewModel,
        AudiogramLegendViewModel
    >[2];

    /// <summary>
    /// Current Audiometry settings.
    /// </summary>
    private readonly AudSettings m_audSettings;

    /// <summary>
    /// Current general settings.
    /// </summary>
    private readonly GeneralSettings m_generalSettings;

    /// <summary>
    /// Saved HLS settings.
    /// </summary>
    private readonly global::Common.Config.TestSettings.Simulators.Hls.HlsSettings m_hlsSettings;

    /// <summary>
    /// The playback control.
    /// </summary>
    private IPlaybackControl m_playbackControl;

    /// <summary>
    /// The current signal type.
    /// </summary>
    private SignalType m_signalType = SignalType.Rans;
    private ITransducerManager? m_transducerManager;
    private int m_level = 70;
    private HlsEqualizationCalculator[] m_eqCalculator;

    /// <summary>
    /// Initializes a new instance of the <see cref="HlsTestViewModel"/> class.
    /// </summary>
    /// <param name="moduleController">The module controller for the test.</param>
    /// <param name="hlsMhaViewModel">The main HLS module viewmodel.</param>
    public HlsTestViewModel(IModuleController moduleController, HlsMhaViewModel hlsMhaViewModel)
        : base(moduleController, TestId.Hls)
    {
        this.m_hlsMhaViewModel = hlsMhaViewModel;
        this.m_generalSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
        this.m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
        this.m_hlsSettings = moduleController.SettingsManager.GetSetting<global::Common.Config.TestSettings.Simulators.SimSettings>().HlsSettings;

        this.m_audiogramCurveViewModels = new ConverterObservableCollection<
            AudiometryCurveData,
            AudiogramCurveViewModel
        >(
            new ObservableCollection<AudiometryCurveData>(),
            (curve) =>
                new AudiogramCurveViewModel(curve, this.AudSettings) { CanHide = false, CanEditComment = false },
            false);

        for (int index = 0; index < 2; index++)
        {
            Earside ear = index.ToEarside();

            // Only the left and right graphs are built here. The Both graph in slot 2 is created
            // lazily by its property.
            this.m_audiogramViewModel[index] = new AudiogramGraphViewModel(ear, this, null, this, false);
            // Each ear's legend shows only the curves whose Earside matches that ear. Its delete
            // and copy commands capture that ear.
            this.m_audiogramLegends[index] = new ConverterObservableCollection<
                AudiogramCurveViewModel,
                AudiogramLegendViewModel
            >(
                new FilteredObservableCollection<AudiogramCurveViewModel>(
                    this.m_audiogramCurveViewModels,
                    curve => curve.AudiometryCurveData.Earside == ear),
                curve => new AudiogramLegendViewModel(curve, new LegendCommands(
                    new ManualCommand(() => this.DeleteCurveCommand(ear)),
                    new ManualCommand(() => this.CopyToOpposite(ear)))),
                false);
        }

        this.SwitchEarsideCommand = new ManualCommand(this.ToggleEarside);
        this.ResetCommand = new ManualCommand(Reset);

        // The level moves in steps of 5 within 0..100. The can-execute checks disable a button at
        // the limit, and Level clamps any value outside the range.
        this.LevelDownCommand = new ManualCommand(() => Level -= 5, () => this.m_level > 0);
        this.LevelUpCommand = new ManualCommand(() => Level += 5, () => this.m_level < 100);


    }
    private void ToggleEarside()
    {
        this.EarsideController.Toggle(false);
    }
    /// <summary>
    /// Gets the set of audiograms for the module.
    /// </summary>
    internal IObservableCollection<AudiometryCurveData> DataSet =>
        this.m_audiogramCurveViewModels.BaseCollection;
    /// <summary>
    /// Gets the audiogram for the left ear.
    /// </summary>
    public AudiogramGraphViewModel LeftAudiogram =>
        this.m_audiogramViewModel[0] ??= new AudiogramGraphViewModel(Earside.Left, this, null, this, false);


    /// <summary>
    /// Gets the audiogram for the right ear.
    /// </summary>
    public AudiogramGraphViewModel RightAudiogram =>
        this.m_audiogramViewModel[1] ??= new AudiogramGraphViewModel(Earside.Right, this, null, this, false);

    /// <summary>
    /// Gets the audiogram for the left and right ear.
    /// </summary>
    public AudiogramGraphViewModel BothAudiogram =>
        this.m_audiogramViewModel[2] ??= new AudiogramGraphViewModel(Earside.Both, this, null, this, false);

    /// <summary>
    /// Event that is called when any of the properties are changed in the audiometry player view models.
    /// </summary>
    private void OnPlayerPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Look for IsPlaying.
        if (e.PropertyName == "IsPlaying")
        {
            // Only MediaPlayerViewModel senders are mirrored. The playback control follows the
            // player's IsPlaying state.
            if (sender is MediaPlayerViewModel mediaPlayerViewModel && this.m_playbackControl != null)
            {
                this.m_playbackControl.IsPlaying = mediaPlayerViewModel.IsPlaying;
            }
        }
    }

    /// <summary>
    /// Event that is called when any of the properties are changed in the HLS settings.
    /// </summary>
    private void OnHlsSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Look for OutputType.
        if (e.PropertyName == "OutputType")
        {
            // When the output type changes, playback is stopped before the new output type is
            // applied.
            if (this.m_playbackControl != null)
            {
                this.m_playbackControl.IsPlaying = false;
                this.m_playbackControl.OutputType = this.m_hlsSettings.OutputType;
            }
        }
    }

    /// <summary>
    /// Handle the Earside changing.
    /// </summary>
    protected override void OnEarsideChanged()
    {
        if (this.m_playbackControl != null)
        {
            // The suspend block groups both calculator changes into one playback update.
            using (new SuspendUpdate(this.m_playbackControl))
            {
                for (int index = 0; index < 2; index++)
                {
                    this.m_eqCalculator[index].AudiometryCurveData = this.m_hlsCurves[Earside.Index()];
                }
            }
        }
    }

    /// <inheritdoc />
    public override void ClearData() => this.Reset();

    /// <summary>
    /// Reset the current test.
    /// </summary>
    public void Reset()
    {
        // The stored tone audiometry of the audiometry session is the reset source, as MHA reads
        // it; a missing session or data set only leaves the curves empty.
        AudiometryDataSet dataSet = (AudiometryDataSet)this.m_moduleController.Sessions
            .FirstOrDefault(m => m.ModuleId == ModuleId.Aud)?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);

        for (int index = 0; index < 2; index++)
        {
            // The curves are cleared and refilled in place instead of being replaced, so the
            // instances already in DataSet and handed to the equalization calculators stay the
            // same.
            this.m_hlsCurves[index].Clear();
            AudiometryCurveData audiometryCurve = dataSet?.GetCommonAudiogram(index.ToEarside());
            if (audiometryCurve != null)
            {
                foreach (AudiometryDataPoint point in audiometryCurve)
                {
                    // Points are cloned so that editing the simulation curve never changes the
                    // stored audiogram.
                    this.m_hlsCurves[index].Add((AudiometryDataPoint)point.Clone());
                }
            }
        }
    }

    /// <summary>
    /// Store the given points on the audiogram.
    /// </summary>
    /// <param name="point">The point to store.</param>
    /// <param name="earside">The earside.</param>
    /// <param name="needControlToBeDown">Is control needed to to add point.</param>
    public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
    {
        // Both coordinates are snapped the same way as in CanDeletePoint and DeletePoint, so a
        // click on a drawn point finds that same point again.
        int frequency = this.RoundFrequency(point.X);
        int level = this.RoundLevel(point.Y);

        var dataToUpdate = this.m_hlsCurves[earside.Index()];
        // Each curve holds at most one point per frequency: a second click at a known frequency
        // moves the existing point rather than adding a duplicate.
        var currentPoint = dataToUpdate.FirstOrDefault(n => n.Frequency == frequency);
        if (currentPoint == null)
        {
            currentPoint = new AudiometryDataPoint() { Frequency = frequency, Level = level, Status = AudStatus.Tested };
            dataToUpdate.Add(currentPoint);
        }
        else
        {
            currentPoint.Level = level;
            currentPoint.Status = AudStatus.Tested;
        }
    }

    /// <summary>
    /// Rounds the given level to conform with the Audiometer standard.
    /// </summary>
    /// <param name="dblValue">The original data before rounding.</param>
    internal int RoundLevel(double dblValue)
    {
        // Clamps to -10..120 and then rounds to the nearest multiple of 5, with a remainder of
        // exactly 2.5 or more going up. For example, 62.4 becomes 62 and then 60, 63 becomes 65,
        // and 130 is clamped to 120.
        int iValue = (int)Math.Round(dblValue);

        if (iValue < -10)
        {
            iValue = -10;
        }

        if (iValue > 120)
        {
            iValue = 120;
        }

        // The remainder test compares against 2.5 rather than an integer, so a remainder of 3 or 4
        // rounds up and a remainder of 0 to 2 rounds down.
        if (iValue % 5 < 5 / 2.0)
        {
            iValue -= iValue % 5;
        }
        else
        {
            iValue = iValue - (iValue % 5) + 5;
        }

        return iValue;
    }

    /// <summary>
    /// Rounds the given frequency to conform with the Audiometer standard.
    /// </summary>
    /// <param name="dblValue">The original data before rounding.</param>
    internal int RoundFrequency(double dblValue)
    {
        // Clamps to 125..8000 and then picks the entry of m_frequencies closest on a logarithmic
        // scale, which matches how frequencies are spaced on an audiogram. For example, if the
        // list holds 500 and 1000, then 700 maps to 500, because 700/500 = 1.40 is smaller than
        // 1000/700 = 1.43.
        int iValue = (int)Math.Round(dblValue);
        if (iValue < 125)
        {
            iValue = 125;
        }

        if (iValue > 8000)
        {
            iValue = 8000;
        }

        int newValue = 0;
        double dblMinDiff = double.MaxValue;
        double log = Math.Log(iValue);
        foreach (int frequency in this.m_frequencies)
        {
            var dblDiff = Math.Abs(log - Math.Log(frequency));
            // The strict comparison means that on an exact tie the earlier entry in m_frequencies
            // wins. If the list were empty, 0 would be returned.
            if (dblDiff < dblMinDiff)
            {
                dblMinDiff = dblDiff;
                newValue = frequency;
            }
        }

        return newValue;
    }

    /// <summary>
    /// Check to see if we can delete the point of the given earside.
    /// </summary>
    /// <param name="point">The point to check.</param>
    /// <param name="earside">The earside.</param>
    public bool CanDeletePoint(Point point, Earside earside)
    {
        int frequency = this.RoundFrequency(point.X);
        int level = this.RoundLevel(point.Y);

        var dataToUpdate = this.m_hlsCurves[earside.Index()];
        if (dataToUpdate == null)
        {
            return false;
        }

        // Both the frequency and the level must match after rounding, so a click at the right
        // frequency but a different level does not count as hitting the point.
        var currentPoint = dataToUpdate.FirstOrDefault(n => n.Frequency == frequency && n.Level == level);
        return currentPoint != null;
    }

    /// <summary>
    /// Deletes the given point from the given audiogram.
    /// </summary>
    /// <param name="point">The point to delete.</param>
    /// <param name="earside">The earside.</param>
    /// <param name="needControlToBeDown">Is control needed to to delete point.</param>
    public void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false)
    {
        int deleteFrequency = this.RoundFrequency(point.X);
        int deleteLevel = this.RoundLevel(point.Y);
        var dataToUpdate = this.m_hlsCurves[earside.Index()];
        if (dataToUpdate != null)
        {
            var currentPoint = dataToUpdate.FirstOrDefault(n => n.Frequency == deleteFrequency && n.Level == deleteLevel);
            if (currentPoint != null)
            {
                dataToUpdate.Remove(currentPoint);
            }
        }
    }

    /// <summary>
    /// Copies the audiogram to the opposite ear.
    /// </summary>
    /// <param name="earside">The Earside to copy.</param>
    internal void CopyToOpposite(Earside earside)
    {
        Earside earsideOpposite = earside.Opposite();
        // The copy is a separate clone given the opposite ear, so later edits to one ear do not
        // change the other.
        AudiometryCurveData newCurve = (AudiometryCurveData)this.m_hlsCurves[earside.Index()].Clone();
        newCurve.Earside = earsideOpposite;
        // The old opposite curve is removed from DataSet before the array slot is replaced. This
        // keeps DataSet holding exactly one curve per ear, and the legend filters pick up the new
        // curve by its Earside.
        this.DataSet.Remove(this.m_hlsCurves[earsideOpposite.Index()]);
        this.m_hlsCurves[earsideOpposite.Index()] = newCurve;
        this.DataSet.Add(newCurve);
        this.OnEarsideChanged();

    }

    /// <summary>
    /// Delete threshold data command.
    /// </summary>
    internal void DeleteCurveCommand(Earside earside)
    {
        if (this.m_hlsCurves[earside.Index()] != null)
        {
            this.m_hlsCurves[earside.Index()].Clear();
            // With Ctrl held, the opposite ear's curve is cleared as well, so holding Ctrl clears
            // both ears.
            if (KeyboardHelper.IsCtrlDown)
            {
                this.m_hlsCurves[earside.Opposite().Index()]?.Clear();
            }
        }
    }

    /// <summary>
    /// Gets the general settings.
    /// </summary>
    public GeneralSettings GeneralSettings => this.m_generalSettings;

    /// <summary>
    /// Gets the audiometer settings.
    /// </summary>
    public AudSettings AudSettings => this.m_audSettings;

    /// <summary>
    /// Gets the audiometry view setting.
    /// </summary>
    public AudiometryViewSettings AudiometryViewSettings => this.m_audSettings.AudiometryViewSettings;

    /// <summary>
    /// Gets the audiometry settings.
    /// </summary>
    public AudiometryGeneralSettings AudiometryGeneralSettings => this.m_audSettings.AudiometryGeneralSettings;

    /// <summary>
    /// Gets the audiogram curves.
    /// </summary>
    public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => this.m_audiogramCurveViewModels;

    /// <summary>
    /// Audiograms used for overlay purposes.
    /// </summary>
    public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => this.m_overlayAudiogramCurveViewModels;

    /// <summary>
    /// Gets the left audiogram legends.
    /// </summary>
    public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> LeftAudiogramLegends => this.m_audiogramLegends[0];

    /// <summary>
    /// Gets the right audiogram legends.
    /// </summary>
    public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> RightAudiogramLegends => this.m_audiogramLegends[1];

    /// <inheritdoc />
    public IObservableCollection<TinnitusPoint> TinnitusPoints => null;

    /// <summary>
    /// Gets or sets a value indicating whether we're currently simulating or not.
    /// </summary>
    public bool IsSimulating
    {
        get => this.m_isSimulating;
        set
        {
            if (value == this.m_isSimulating)
            {
                return;
            }

            this.m_isSimulating = value;

            // Output Calculator.
            using (new SuspendUpdate(this.m_playbackControl))
            {
                if (this.m_eqCalculator?[0] != null)
                    this.m_eqCalculator[0].IsSimulating = this.m_isSimulating;
                if (this.m_eqCalculator?[1] != null)
                    this.m_eqCalculator[1].IsSimulating = this.m_isSimulating;
            }

            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the current signal type.
    /// </summary>
    public SignalType Signal
    {
        get => this.m_signalType;
        set
        {
            if (value == this.m_signalType)
            {
                return;
            }

            this.m_signalType = value;
            this.m_playbackControl.SignalType = this.m_signalType;

            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the View Model of main module.
    /// </summary>
    public HlsMhaViewModel HlsMhaViewModel => this.m_hlsMhaViewModel;

    /// <summary>
    /// Gets or sets The currently selected earside for the HLS sound.
    /// </summary>
    public Earside SignalEarside
    {
        get => this.m_signalEarside;
        set => this.SetProperty(value, ref this.m_signalEarside);
    }

    /// <summary>
    /// The current level of the signal.
    /// </summary>
    public int Level
    {
        get => this.m_level;
        set
        {
            if (value == this.m_level)
                return;
            // Clamping happens after the equality check, so setting 120 while already at 100 still
            // passes through and ends up at 100 again.
            if (value < 0) value = 0;
            if (value > 100) value = 100;
            this.m_level = value;
            // The playback control is used directly here, so Level must only be set after Activate
            // has obtained it.
            this.m_playbackControl.Level = m_level;
            this.OnPropertyChanged();
            // The command states are refreshed so that the up and down buttons re-evaluate the 0
            // and 100 limits.
            this.LevelDownCommand.Update();
            this.LevelUpCommand.Update();
        }
    }

    /// <inheritdoc />
    public override void Activate(bool loadDefaults = true)
    {
        // A second Activate call is ignored, so handlers are never attached twice.
        if (this.IsActive)
        {
            return;
        }

        base.Activate(loadDefaults);

        // The test works on a single ear at a time.
        this.EarsideController.MakeSingleEarside();

        // These are resolved only once and reused across later activations.
        if(m_transducerManager == null)
        {
            m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
        }
        if(m_playbackControl == null)
        {
            m_playbackControl = this.HlsMhaViewModel.Hardware.Device.GetInterface<IPlaybackControl>();
        }
        if (m_eqCalculator == null)
            m_eqCalculator = new HlsEqualizationCalculator[2];

        // Set the current signal type.
        if (this.m_playbackControl != null)
        {
            using (new SuspendUpdate(this.m_playbackControl))
            {
                this.m_playbackControl.OutputType = this.m_hlsSettings.OutputType;
                this.m_playbackControl.Level = this.m_level;
                this.m_playbackControl.SignalType = this.m_signalType;
                // Output is enabled for both ears. Which ear is simulated is decided by the curves
                // given to the equalization calculators.
                this.m_playbackControl.EnableOutput = Earside.Both;
                for (int index = 0; index < 2; index++)
                {
                    // One calculator per ear is created on the first activation. On later
                    // activations the existing calculators are updated instead.
                    if (m_eqCalculator[index] == null)
                    {
                        m_eqCalculator[index] = new HlsEqualizationCalculator(m_playbackControl, index.ToEarside(), m_hlsSettings);
                    }
                    else
                    {
                        m_eqCalculator[index].Update();
                    }
                }
            }
        }

        // Start playing the music.
        if (this.m_hlsMhaViewModel.FilePlayerViewModel != null)
        {
            // The playlist is chosen in this order: the playlist already set, then a playlist
            // whose name contains DefaultPlaylistName, then the first playlist usable with
            // MHA/HLS.
            this.m_hlsMhaViewModel.FilePlayerViewModel.Playlist ??= this.m_hlsMhaViewModel.PlaylistManager.Playlists
                .FirstOrDefault(n => n.Name.Contains(DefaultPlaylistName));
            this.m_hlsMhaViewModel.FilePlayerViewModel.Playlist ??= this.m_hlsMhaViewModel.PlaylistManager.Playlists
                .FirstOrDefault(n => n.PlaylistType.CanUseWithMhaHls());

            this.m_hlsMhaViewModel.FilePlayerViewModel.Activate(true);
            this.m_hlsMhaViewModel.FilePlayerViewModel.PropertyChanged += this.OnPlayerPropertyChanged;

            if (this.m_hlsMhaViewModel.CdPlayerViewModel != null)
            {
                this.m_hlsMhaViewModel.CdPlayerViewModel.Activate(true);
                this.m_hlsMhaViewModel.CdPlayerViewModel.PropertyChanged += this.OnPlayerPropertyChanged;
            }
        }

        var storedThresholdsSet = (AudiometryDataSet)this.m_moduleController.Sessions
            .FirstOrDefault(m => m.ModuleId == ModuleId.Aud)
            ?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
        for (int index = 0; index < 2; index++)
        {
            // Load the saved values.
            if (storedThresholdsSet != null && this.m_hlsCurves[index] == null)
            {
                this.m_hlsCurves[index] = (AudiometryCurveData)storedThresholdsSet.GetCommonAudiogram(index.ToEarside())
                    ?.Clone();
            }

            // If nothing is stored, an empty threshold curve is created for the ear, so the
            // calculators and graphs always receive a non-null curve.
            this.m_hlsCurves[index] ??= new AudiometryCurveData
            {
                Earside = index.ToEarside(),
                ThresholdType = ThresholdType.Threshold,
            };

            // Add it to the audiograms.
            this.DataSet.Add(this.m_hlsCurves[index]);
        }

        for (int index = 0; index < 2; index++)
        {
            // This needs m_eqCalculator to be filled, which only happens above when the playback
            // control was found.
            if (this.m_eqCalculator[index] != null)
                this.m_eqCalculator[index].AudiometryCurveData = this.m_hlsCurves[Earside.Index()];
        }

        // Handle property changes.
        this.m_hlsSettings.PropertyChanged += this.OnHlsSettingsPropertyChanged;
    }


    /// <inheritdoc />
    public override void Deactivate(bool resetTest)
    {
        if (!this.IsActive)
        {
            return;
        }

        // Simulation is turned off first, while the calculators and the playback control are still
        // in place.
        this.IsSimulating = false;

        this.m_hlsSettings.PropertyChanged -= this.OnHlsSettingsPropertyChanged;
        // DataSet is cleared so the next Activate can add the curves again without duplicates.
        this.DataSet.Clear();

        base.Deactivate(resetTest);

        if (this.m_playbackControl != null)
        {
            this.m_playbackControl.IsPlaying = false;
        }
        

        // Stop playing the music.
        if (this.m_hlsMhaViewModel.FilePlayerViewModel != null)
        {
            this.m_hlsMhaViewModel.FilePlayerViewModel.PropertyChanged -= this.OnPlayerPropertyChanged;
           this.m_hlsMhaViewModel.FilePlayerViewModel.Deactivate();
        }

        if (this.m_hlsMhaViewModel.CdPlayerViewModel != null)
        {
            this.m_hlsMhaViewModel.CdPlayerViewModel.Deactivate();
             this.m_hlsMhaViewModel.CdPlayerViewModel.PropertyChanged -= this.OnPlayerPropertyChanged;
        }

        this.DataSet.Clear();

    }

    /// <summary>
    /// Gets the manual command to raise the level of the signal.
    /// </summary>
    public ManualCommand LevelUpCommand { get; }

    /// <summary>
    /// Gets the manual command to lower the level of the signal.
    /// </summary>
    public ManualCommand LevelDownCommand { get; }

    /// <summary>
    /// Gets the command to Reset Test
    /// </summary>
    public ManualCommand ResetCommand { get; }

    public ICommand SwitchEarsideCommand { get; }
    /// <inheritdoc />
    protected override FrameworkElement GenerateView() => new HlsTestView(this);

    /// <inheritdoc />
    protected override ISetup GenerateSetup()
    {
        return new BaseSetupViewModel(m_hlsSettings, TestId.Hls);
    }
}
