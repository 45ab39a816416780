/*
 * Tests for the audiometry base-module view models, built on two local doubles. Fake<T> answers
 * interface calls from a name-keyed dictionary, and WavePlayer plays at once and reports every
 * move of its position. Each test class sets process-wide state in its constructor
 * (SuiteProps.Configuration and SeldavexServiceProvider registrations) and clears it in Dispose.
 * The word-player tests write a playlist and a material description under a temporary root, then
 * drive selection and playback. Other tests open the shipped Simulated device, register a faked
 * core with three transducers, or start the Studio on its demo device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Common.Config.Suite;
using Common.Config.Suite.Aud;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Playlists;
using Common.SuiteTools;
using Modules.AudBaseModule.ViewModels;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;
using Tests.CommonPlaylists;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.AudBaseModule
{
    /// <summary>
    /// An object of the interface T that answers the members the tests name (by property or method
    /// name, where the value fits the return type) and its type's default for every other; it
    /// equals only itself.
    /// </summary>
    internal class Fake<T> : RealProxy
    {
        /// <summary>
        /// Keyed by member name with any "get_" prefix removed, so a property and a method of the
        /// same name share one entry. The dictionary is kept, not copied, so entries added after
        /// Create are answered too.
        /// </summary>
        private readonly Dictionary<string, object> m_values;

        /// <summary>
        /// RealProxy needs the proxied type up front; T must be an interface for the transparent
        /// proxy to cast to it.
        /// </summary>
        private Fake(Dictionary<string, object> values) : base(typeof(T)) { m_values = values; }

        /// <summary>
        /// Each call builds a separate proxy, so two fakes made from the same dictionary are still
        /// unequal under the Equals handling below.
        /// </summary>
        public static T Create(Dictionary<string, object> values) => (T)new Fake<T>(values).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            // Every member call on the transparent proxy arrives here as a method-call message.
            var call = (IMethodCallMessage)msg;
            // "get_Tracks" becomes "Tracks". Setters keep their "set_" prefix, so they never hit a
            // property entry, and their void return yields null.
            var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            // The return type decides both whether a stored value may be returned and which
            // default to build.
            var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            // Equals compares the proxy reference with its argument, so a fake equals only itself.
            // For an unknown name, or a value that is not an instance of the return type, a value
            // type gets its default and anything else gets null. For example, a missing bool gives
            // false, and a missing interface gives null.
            object value;
            if (name == nameof(Equals))
                value = ReferenceEquals(GetTransparentProxy(), call.Args[0]);
            else if (name == nameof(GetHashCode))
                value = GetHashCode();
            else if (!m_values.TryGetValue(name, out value) || !returnType.IsInstanceOfType(value))
                value = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            // No out arguments are returned, so members with out or ref parameters leave them
            // unset.
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// A wave player that plays at once and reports the position it is moved to.
    /// </summary>
    internal class WavePlayer : IMediaPlayer
    {
        private double m_position;
        private bool m_isPlaying;
        /// <summary>
        /// Raised for Position and IsPlaying only; the other settable members change silently.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public string Name => "wave";
        public string Path { get; set; }
        public bool IsTrackProvider => false;
        public string TracksId => null;
        public string PlaylistName { get; set; }
        public IList<string> Tracks { get; set; }
        public bool CanLoad => true;
        public string FileFilter => null;
        public int Index { get; set; }
        /// <summary>
        /// A fixed length of 60000, well past the 3000–4000 span that the word test plays.
        /// </summary>
        public double Length => 60000;
        public bool Repeat { get; set; }
        public bool SingleTrack { get; set; }
        public bool CanEject => false;
        public void Eject() { }
        public bool IsPlaying => m_isPlaying;

        public double Position
        {
            get => m_position;
            // Raised on every set, even for an unchanged value, so a listener sees each move,
            // which is how the word player can stop at a word's end.
            set { m_position = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Position))); }
        }

        /// <summary>
        /// Starts at once and always reports success; nothing moves Position except the test
        /// itself.
        /// </summary>
        public bool Play()
        {
            m_isPlaying = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPlaying)));
            return true;
        }

        public void Stop()
        {
            m_isPlaying = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPlaying)));
        }
    }

    public class WordPlayerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder and no material
        /// files are shared.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "AudBaseModule_" + Guid.NewGuid().ToString("N"));

        public WordPlayerTests()
        {
            Directory.CreateDirectory(m_root);
            // Points the suite configuration at the temporary root, where LoadMaterial writes its
            // AudioTracks files.
            SuiteProps.Configuration = new PlaylistConfiguration(m_root);
        }

        public void Dispose()
        {
            SuiteProps.Configuration = null;
            // An IOException is swallowed so that a file still held open does not fail the test
            // during teardown.
            try { Directory.Delete(m_root, true); } catch (IOException) { }
        }

        /// <summary>
        /// Creates missing parent folders before writing and overwrites any existing file.
        /// </summary>
        private void Write(string relPath, string text)
        {
            var path = Path.Combine(m_root, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// A speech material of two word lists on track 1 of its playlist (track 0 is calibration).
        /// </summary>
        private SpeechMaterialViewModel LoadMaterial(string name)
        {
            // Track order gives cal.wav index 0 and words.wav index 1, the index the play test
            // expects.
            Write($"AudioTracks/{name}/{name}.m3u", "cal.wav\nwords.wav\n");
            // Doubled braces in this interpolated verbatim string produce single braces. In the
            // test, tree=3,4 plays from position 3000 to 4000, and maskingtype and properties
            // become List 1's defaults (white noise, forced, locked levels, binaural), which List
            // 2 lacks.
            Write($"AudioTracks/{name}.cdf", $@"cd{{
  name={name}
  filepath={name}/{name}.m3u
  track{{
    type=Calibration
  }}
  track{{
    channel{{
      name=List 1
      maskingtype=wbn,forced,level:-10
      properties=binaural,locklevels
      wordlist{{
        house=1,2
        tree=3,4
      }}
    }}
    channel{{
      name=List 2
      wordlist{{
        boat=5,6
      }}
    }}
  }}
}}
");
            // The material finds its playlist through the manager (whose catalogue is one for the
            // process, so it is not touched here).
            var playlist = new Playlist(Path.Combine(m_root, "AudioTracks", name, name + ".m3u"));
            // The fake answers GetPlaylist with this playlist whatever the arguments; every other
            // member of the manager returns its default.
            var playlists = Fake<IPlaylistManager>.Create(new Dictionary<string, object> { ["GetPlaylist"] = playlist });
            var materials = new SpeechMaterialManager(playlists, false);
            // The last-used name selects this material when the view model is built.
            var settings = new SpeechMaterialSettings { LastSpeechMaterialName = name };
            return new SpeechMaterialViewModel(materials, settings);
        }

        [Fact]
        public void PlayWordPlaysTheWordsSpanOfItsListsTrackAndStopsAtItsEnd()
        {
            var materialViewModel = LoadMaterial("WordPlayerA");
            var player = new WavePlayer();
            // The faked audiometer hands out the test's WavePlayer; its other members return
            // defaults.
            var wordPlayer = new WordPlayerViewModel(materialViewModel) { Audiometer = Fake<IAudiometer>.Create(new Dictionary<string, object> { ["WavePlayer"] = player }) };
            var playing = new List<bool>();
            wordPlayer.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(WordPlayerViewModel.IsPlaying)) playing.Add(wordPlayer.IsPlaying); };

            // The player is not active yet, so the call starts nothing.
            wordPlayer.PlayWord();
            Assert.False(wordPlayer.IsPlaying);

            wordPlayer.IsActive = true;
            // Words[1] is "tree" (3,4): the trace expects words.wav at index 1, starting at 3000.
            materialViewModel.SelectedWord = materialViewModel.SelectedWordList.Words[1];
            wordPlayer.PlayWord();

            Assert.True(wordPlayer.IsPlaying);
            Assert.Equal(new[] { "cal.wav", "words.wav" }, player.Tracks.Select(Path.GetFileName));
            Assert.Equal(1, player.Index);
            Assert.Equal(3000, player.Position);
            Assert.True(materialViewModel.SelectedWordViewModel.IsPlayed);

            // Position 3500 lies inside the 3000–4000 span, so playing goes on; reaching 4000
            // stops both players.
            player.Position = 3500;
            Assert.True(player.IsPlaying);
            player.Position = 4000;
            Assert.False(player.IsPlaying);
            Assert.False(wordPlayer.IsPlaying);
            // Exactly one IsPlaying notification each way: true on start, false at the word's end.
            Assert.Equal(new[] { true, false }, playing);
        }

        [Fact]
        public void AdvanceWalksTheWordsIntoTheNextListAndTheListGivesTheTestItsDefaults()
        {
            var materialViewModel = LoadMaterial("WordPlayerB");
            var wordPlayer = new WordPlayerViewModel(materialViewModel);
            Assert.Equal("WordPlayerB", wordPlayer.PlayListName);
            Assert.Equal("List 1", wordPlayer.WordListName);
            Assert.True(wordPlayer.IsBinaural);
            Assert.Equal(SignalType.WhiteNoise, wordPlayer.DefaultMaskingSignalType);
            Assert.True(wordPlayer.DefaultMaskingForced);
            Assert.True(wordPlayer.DefaultLevelsLocked);
            Assert.False(wordPlayer.DefaultIsMaskingLevelOffset);

            // From "house", one step forward reaches "tree", the last word of List 1.
            wordPlayer.Advance(1);
            Assert.Equal("tree", materialViewModel.SelectedWord.Text);
            // Past the last word the selection stays unless the lists advance as one group.
            wordPlayer.Advance(1);
            Assert.Equal("tree", materialViewModel.SelectedWord.Text);

            // With group advance on, the step past the last word moves into List 2. List 2 has no
            // properties or masking line, so IsBinaural turns false and the masking type becomes
            // Undefined.
            materialViewModel.AutoAdvanceGroup = true;
            wordPlayer.Advance(1);
            Assert.Equal("List 2", wordPlayer.WordListName);
            Assert.Equal("boat", materialViewModel.SelectedWord.Text);
            Assert.False(wordPlayer.IsBinaural);
            Assert.Equal(SignalType.Undefined, wordPlayer.DefaultMaskingSignalType);

            // Stepping back from List 2's first word lands on the last word of List 1.
            wordPlayer.Advance(-1);
            Assert.Equal("List 1", wordPlayer.WordListName);
            Assert.Equal("tree", materialViewModel.SelectedWord.Text);
        }
    }

    /// <summary>
    /// The view models on the shipped simulated device (Simulated.hw): its monitor, its audiometer's
    /// channels and patient response.
    /// </summary>
    public class SimulatedAudiometerTests : IDisposable
    {
        // The input gains are kept by one store for the process, saved when it ends: its folder is
        // a fixed one beside the tests, emptied before it is first read.
        private static readonly string s_root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AudBaseModuleTestData");
        /// <summary>
        /// Stays true until a gain test runs. While it is true, each constructor empties the
        /// folder; afterwards the folder is kept, so the store can find it.
        /// </summary>
        private static bool s_inputGainsUnread = true;

        private readonly IHardware m_hardware;

        public SimulatedAudiometerTests()
        {
            if (Directory.Exists(s_root) && s_inputGainsUnread)
                Directory.Delete(s_root, true);
            Directory.CreateDirectory(s_root);
            var configuration = new FakeConfiguration(s_root);
            SeldavexServiceProvider.Register<IConfiguration>(configuration);
            SuiteProps.Configuration = configuration;
            // The hardware manager reads device definitions from the test binary folder; Single
            // throws unless exactly one device has the id "Simulated".
            m_hardware = new global::Hardware.HardwareManager.HardwareManager(AppDomain.CurrentDomain.BaseDirectory).Devices.Single(d => d.Id == "Simulated");
            // Open must succeed, or every test in the class fails in its constructor.
            Assert.True(m_hardware.Device.Open(false));
        }

        public void Dispose()
        {
            SuiteProps.Configuration = null;
            SeldavexServiceProvider.UnRegister<IConfiguration>();
        }

        private class VuMeterHelper : IVuMeterHelper
        {
            public IAudiometer Audiometer { get; set; }
            /// <summary>
            /// All meters share the single process-wide calibration store.
            /// </summary>
            public InputCalibrationSettings InputCalibrationSettings => InputCalibrationSettings.Current;
            public IPlaylist Playlist => null;
        }

        [Fact]
        public void MonitorSettingsChangedByATestReachTheDevicesMonitor()
        {
            var monitor = m_hardware.Device.GetInterface<IHardwareMonitor>();
            var settings = new MonitorSettings { IsMonitoringSignal = true };
            // The hardware is given to the settings before the view model is built; the view model
            // then reads its starting state from them.
            settings.SetHardware(m_hardware);

            var monitors = new MonitorsViewModel(settings, monitor);
            Assert.True(monitor.IsSignalEnabled);
            Assert.False(monitor.IsMaskingEnabled);
            Assert.Equal(50, monitor.SignalLevel);

            // A change made on the settings reaches the device monitor directly.
            settings.SignalLevel = 30;
            Assert.Equal(30, monitor.SignalLevel);
            // A change made on the view model flows back into the settings.
            monitors.IsMaskingEnabled = true;
            Assert.True(monitor.IsMaskingEnabled);
            Assert.True(settings.IsMonitoringMasking);

            // With one level control, only the signal level is shown.
            monitors.MonoLevelControl = true;
            Assert.True(monitors.HaveSignalLevel);
            Assert.False(monitors.HaveMaskingLevel);
        }

        [Fact]
        public void TheInputGainOfAFurtherMicrophoneIsKept()
        {
            var settings = new MonitorSettings();
            settings.SetHardware(m_hardware);
            // Microphone 0 starts at the default gain of 20.
            Assert.Equal(20, settings.InputGain);

            // Switching the microphone index switches which stored gain is read and written, so 12
            // belongs to microphone 3 only.
            settings.MicrophoneIndex = 3;
            settings.InputGain = 12;

            Assert.Equal(12, settings.InputGain);
            settings.MicrophoneIndex = 0;
            Assert.Equal(20, settings.InputGain);
        }

        [Fact]
        public void TheStoredInputGainOfASideIsRestoredAndGivenToTheSignalChannel()
        {
            // Clears the flag before the store is touched, so later constructors keep the saved
            // gains.
            s_inputGainsUnread = false;
            var audiometer = m_hardware.Device.GetInterface<IAudiometer>();
            var channel = audiometer.Channels[0];
            // The gain is stored per signal type and side, so setting Speech here decides the key.
            channel.SignalType = SignalType.Speech;

            var first = new VuMeterViewModel(new VuMeterHelper { Audiometer = audiometer }) { SignalChannelSide = Earside.Right };
            first.InputGainSingle = 6;
            Assert.Equal(6, InputCalibrationSettings.Current.TryGetInputGain(SignalType.Speech, Earside.Right));
            // The first meter is disposed before the second is built, so the value comes back from
            // the store rather than from a live meter.
            first.Dispose();

            var next = new VuMeterViewModel(new VuMeterHelper { Audiometer = audiometer }) { SignalChannelSide = Earside.Right };
            Assert.Equal(6, next.InputGainSingle);
            // Restoring the gain also writes it to the channel's input gain at index 1.
            Assert.Equal(6, channel.InputGains[1]);

            next.SignalChannelSide = Earside.Left;
            // Nothing is stored for Left, so the gain reads 0.
            Assert.Equal(0, next.InputGainSingle);
            next.Dispose();
        }

        [Fact]
        public void TheSoftResponseButtonPushesOnlyWhileEnabledAndFollowsTheDevicesButton()
        {
            var hardwareResponse = m_hardware.Device.GetInterface<IAudiometer>().PatientResponse;
            var response = new SoftPatientResponse(hardwareResponse);

            // A push is ignored while the button is disabled.
            response.IsPushed = true;
            Assert.False(response.IsPushed);

            response.IsEnabled = true;
            Assert.True(hardwareResponse.IsEnabled);
            response.IsPushed = true;
            Assert.True(response.IsPushed);

            // A change on the device's button reaches the soft button.
            hardwareResponse.IsEnabled = false;
            Assert.False(response.IsEnabled);
            response.Dispose();
        }

        [Fact]
        public void ALiveVoiceOnTheRightInputGetsTheRightSidesStoredGain()
        {
            s_inputGainsUnread = false;
            var audiometer = m_hardware.Device.GetInterface<IAudiometer>();
            var channel = audiometer.Channels[0];
            channel.SignalType = SignalType.Microphone;
            // The speech test routes a right-side signal from the right input.
            channel.InputChannel = Earside.Right.Index();
            // Stored under the device id, which is the key the meter looks up when the right input
            // is used.
            InputCalibrationSettings.Current.SetInputGain(SignalType.Microphone, Earside.Right, audiometer.Hardware.Id, 9);

            var meter = new VuMeterViewModel(new VuMeterHelper { Audiometer = audiometer }) { SignalChannelSide = Earside.Right };
            Assert.Equal(9, channel.InputGain);
            meter.Dispose();
        }

        [Fact]
        public void TheSoftResponseButtonTakesOverTheStateOfAnEnabledDevicesButton()
        {
            var hardwareResponse = m_hardware.Device.GetInterface<IAudiometer>().PatientResponse;
            // Enabled before construction, so the soft button must read the state rather than wait
            // for a change.
            hardwareResponse.IsEnabled = true;
            var response = new SoftPatientResponse(hardwareResponse);
            Assert.True(response.IsEnabled);
            response.IsEnabled = false;
            Assert.False(hardwareResponse.IsEnabled);
            response.Dispose();
        }
    }

    /// <summary>
    /// The fake configuration with a settings manager that holds the given settings.
    /// </summary>
    internal class SettingsConfiguration : FakeConfiguration, IConfiguration
    {
        /// <summary>
        /// Each passed setting becomes the value of the GetSetting entry; the fake returns it only
        /// where it fits the requested type.
        /// </summary>
        public SettingsConfiguration(string root, params IRootSettings[] settings) : base(root)
        {
            SettingsManager = Fake<ISettingsManager>.Create(settings.ToDictionary(n => "GetSetting", n => (object)n));
        }

        /// <summary>
        /// Hides the base property, and because the class re-lists IConfiguration, calls made
        /// through the interface also reach this fake manager.
        /// </summary>
        public new ISettingsManager SettingsManager { get; }
    }

    public class TransducerSetupTests : IDisposable
    {
        /// <summary>
        /// LocalName reuses the id, so names and ids match in every assertion.
        /// </summary>
        private static ITransducer Transducer(string id, TransducerType type) =>
            Fake<ITransducer>.Create(new Dictionary<string, object> { ["Id"] = id, ["Type"] = type, ["LocalName"] = id });

        private readonly ITransducer m_tdh = Transducer("TDH39", TransducerType.AC);
        private readonly ITransducer m_insert = Transducer("IP30", TransducerType.AC);
        private readonly ITransducer m_bone = Transducer("B71", TransducerType.BC);

        // The core registered by other tests, given back afterwards.
        private readonly IAudCore m_registeredCore = SeldavexServiceProvider.ResolveOrDefault<IAudCore>();

        /// <summary>
        /// Registers a faked core whose transducer manager lists two AC and one BC transducer, in
        /// that order.
        /// </summary>
        public TransducerSetupTests()
        {
            var manager = Fake<ITransducerManager>.Create(new Dictionary<string, object>
            {
                ["Transducers"] = new Seldavex.MvvmTools.Collections.ObservableCollection<ITransducer> { m_tdh, m_insert, m_bone },
            });
            SeldavexServiceProvider.Register<IAudCore>(Fake<IAudCore>.Create(new Dictionary<string, object> { ["TransducerManager"] = manager }));
            // The settings configuration supplies AudSettings to any code that asks for them by
            // GetSetting.
            SuiteProps.Configuration = new SettingsConfiguration(Path.GetTempPath(), new AudSettings());
        }

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<IAudCore>();
            // Gives back the core that other tests had registered; if there was none, nothing is
            // registered.
            if (m_registeredCore != null)
                SeldavexServiceProvider.Register(m_registeredCore);
            SuiteProps.Configuration = null;
        }

        [Fact]
        public void ATransducerPickedForAirLeavesTheBonePicksAndTheOtherWayRound()
        {
            var settings = new MaintenanceSettings();
            settings.SelectedTransducers = new Dictionary<OutputType, IObservableCollection<ITransducer>>
            {
                [OutputType.AC1] = new Seldavex.MvvmTools.Collections.ObservableCollection<ITransducer> { m_tdh },
                [OutputType.BC] = new Seldavex.MvvmTools.Collections.ObservableCollection<ITransducer> { m_bone },
            };
            // Building the page ties the two collections together, so adding a transducer to one
            // kind of output removes it from the other.
            var page = new MaintenanceSetupTabViewModel(settings, null);
            var air = settings.SelectedTransducers[OutputType.AC1];
            var bone = settings.SelectedTransducers[OutputType.BC];

            // TDH39 moves from air to bone, leaving air empty.
            bone.Add(m_tdh);
            Assert.Equal(new[] { m_bone, m_tdh }, bone);
            Assert.Empty(air);

            air.Add(m_bone);
            Assert.Equal(new[] { m_bone }, air);
            Assert.Equal(new[] { m_tdh }, bone);
            Assert.Same(settings, page.MaintenanceSettings);
        }

        [Fact]
        public void EachOutputOffersTheTransducersOfItsKindAndTickingOnePicksIt()
        {
            var settings = new MaintenanceSettings();
            var page = new MaintenanceSetupTabViewModel(settings, null);

            var air = page.Outputs.Single(o => o.OutputType == OutputType.AC1);
            var bone = page.Outputs.Single(o => o.OutputType == OutputType.BC);
            // Each output offers only the transducers of its own kind, in the manager's order.
            Assert.Equal(new[] { m_tdh, m_insert }, air.AvailableValues);
            Assert.Equal(new[] { m_bone }, bone.AvailableValues);
            Assert.DoesNotContain(page.Outputs, o => o.OutputType == OutputType.FF && o.AvailableValues.Any());

            // Values[1] is IP30; ticking it makes that transducer the only one picked for AC1.
            air.Values[1].IsChecked = true;
            Assert.Equal(new[] { m_insert }, settings.SelectedTransducers[OutputType.AC1]);
        }
    }

    /// <summary>The calibration warnings of the audiometry module that the Studio opens on the demo device.</summary>
    [Collection(Tests.Shims.StudioStart.Collection)]
    public class CalibrationMessageTests
    {
        [Fact]
        public void AnOutputExpiredWithinTheGraceDaysIsNamedWithTheDaysLeftWhenChosen()
        {
            using var aud = new Tests.AudModule.AudStudio();
            // Denial must be on for the message to announce how many days are left.
            aud.Studio.Configuration.SettingsManager.GetSetting<CalibrationSettings>().DenyExpired = true;
            var outputs = aud.Select<Modules.AudModule.ViewModels.Tone.AudiometryTestViewModel>().OutputsViewModel;
            // Another output with a transducer, so selecting it is a real change that triggers the
            // check.
            var output = outputs.AvailableOutputs.First(o => o != outputs.SelectedOutputViewModel && o.Transducer != null);
            // Due two days ago: five of the default seven grace days are left.
            output.Transducer.Calibration.SetLevel(Earside.Right, SignalType.Tone, 1000, 90);
            output.Transducer.Calibration.SetTime(Earside.Right, DateTime.Today.AddDays(-2).AddMonths(-12));
            CalibrationMessageDialogViewModel shown = null;
            // The dialog hook records the shown dialog and answers OK, so the test does not block.
            aud.Studio.Dialogs.Answer = dialog => { shown = dialog as CalibrationMessageDialogViewModel; return Seldavex.MvvmTools.Helpers.Interfaces.ButtonType.OK; };

            outputs.SelectedOutputViewModel = output;
            Assert.Equal($"The calibration of {output.Transducer.LongLocalName} has expired: it will be denied in 5 days.", shown.Message);
        }
    }

    /// <summary>The masking level of the tone test that the Studio opens on the demo device.</summary>
    [Collection(Tests.Shims.StudioStart.Collection)]
    public class ToneMaskingTests
    {
        [Fact]
        public void AMaskingLevelAboveTheTonesMaximumIsKeptWhenTheOutputChanges()
        {
            using var aud = new Tests.AudModule.AudStudio();
            var tone = aud.Select<Modules.AudModule.ViewModels.Tone.AudiometryTestViewModel>();
            // At 125 Hz the tone goes up to 75 dB; white noise masking goes up to 115 dB.
            while (tone.Frequency != 125)
                tone.FrequencyUpCommand.Execute(null);
            tone.MaskingSignalType = SignalType.WhiteNoise;
            // 90 dB is above the 125 Hz tone maximum of 75 but within the white-noise limit of
            // 115.
            tone.Level2 = 90;

            tone.OutputsViewModel.SelectedOutputViewModel = tone.OutputsViewModel.AvailableOutputs.Single(o => o.OutputType == OutputType.AC2);
            Assert.Equal(90, tone.Level2);
            // Channel 1, which carries the masking signal, keeps 90 after the output changes.
            Assert.Equal(90, tone.Audiometer.Channels[1].Level);
        }
    }
}
