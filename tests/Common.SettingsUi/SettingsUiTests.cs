/*
 * Tests of the setup page view models that are built from Settings classes through their
 * attributes (group, index, view, range, default, access level, hidden). Sample settings classes
 * and a fake access manager drive the pages. The constructor creates a configuration under a
 * temporary folder, which registers the access level store, and registers the fake manager;
 * Dispose unregisters the manager and deletes the folder. The last class opens the Aud module in a
 * started Studio and inspects its real setup rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using Common.Config;
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SettingsUi.ViewModels;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;
using Tests.AudModule;
using Tests.CommonConfig;
using Tests.Shims;
using Xunit;

namespace Tests.CommonSettingsUi
{
    /// <summary>
    /// Held as a property of SampleSettings, its Loop row appears among the parent's rows in the
    /// Signal group, placed by Index 5 between Label (3) and Reset (9).
    /// </summary>
    public class SampleNestedSettings : Settings
    {
        private bool m_loop;

        [Group("Signal")]
        [Index(5)]
        public bool Loop { get => m_loop; set => SetProperty(value, ref m_loop); }
    }

    /// <summary>
    /// The Index values 1, 2, 3, 9, together with the nested 5, give the row order Step, Level,
    /// Label, Loop, Reset. ServiceOnly is left out while the operator is below Manager, and Hidden
    /// is never shown.
    /// </summary>
    public class SampleSettings : Settings
    {
        private int m_level = 40;
        private int m_step = 10;
        /// <summary>
        /// Label has no Default attribute, so a group reset leaves it null, as the reset test
        /// shows.
        /// </summary>
        private string m_label = "left";
        private bool m_serviceOnly;

        [Description("Level_Label")]
        [Group("Signal")]
        [Index(2)]
        [Default(40)]
        public int Level { get => m_level; set => SetProperty(value, ref m_level); }

        /// <summary>
        /// The range is 0 to 100 in steps of 5, which the number row uses to clamp and snap entered
        /// values.
        /// </summary>
        [Group("Signal")]
        [Index(1)]
        [View(ViewType.IntText)]
        [AvailableValuesRange(0, 100, 5)]
        public int Step { get => m_step; set => SetProperty(value, ref m_step); }

        [Group("Signal")]
        [Index(3)]
        public string Label { get => m_label; set => SetProperty(value, ref m_label); }

        /// <summary>
        /// The reset button restores the Signal group only; ServiceOnly, in the Service group,
        /// keeps its value.
        /// </summary>
        [Group("Signal")]
        [Index(9)]
        [View(ViewType.ResetButton)]
        public GroupReset Reset { get; set; }

        [Group("Service")]
        [Index(20)]
        [AccessLevel(AccessLevel.Manager, true)]
        public bool ServiceOnly { get => m_serviceOnly; set => SetProperty(value, ref m_serviceOnly); }

        [DoNotShow]
        public string Hidden { get; set; }

        public SampleNestedSettings Nested { get; set; } = new SampleNestedSettings();
    }

    // The access level store outlives a test, and keys levels by the settings class: the tests
    // that store levels use classes of their own.
    public class LockedSampleSettings : SampleSettings { }

    public class TabSampleSettings : SampleSettings { }

    /// <summary>
    /// Operator's level that the tests move; raises CurrentAccessLevel like the suite's manager.
    /// </summary>
    internal class FakeAccessManager : IAccessManager
    {
        private AccessLevel m_level;

        public FakeAccessManager(AccessLevel level) { m_level = level; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising PropertyChanged on a level change is what lets an existing page show rows it hid
        /// before.
        /// </summary>
        public AccessLevel CurrentAccessLevel
        {
            get => m_level;
            set { m_level = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentAccessLevel))); }
        }

        /// <summary>
        /// Members the tests do not use return null or false, and CreateUser throws.
        /// </summary>
        public List<AccessLevel> AvailableAccessLevels { get; } = new List<AccessLevel> { AccessLevel.User, AccessLevel.Manager };
        public bool CanEditAccessLevels { get; set; } = true;
        public AccessLevel HighestAccessLevel => AccessLevel.Developer;
        public IObservableCollection<IUser> Users => null;
        public IUser CurrentUser => null;
        public IUser LastUser => null;
        public IAccessSettings AccessSettings => null;
        public IUser CreateUser(string name, Guid? guid = null, string password = "", AccessLevel highestAccess = AccessLevel.User, AccessLevel defaultAccess = AccessLevel.User, bool show = true) => throw new NotSupportedException();
        public bool ChangeUser(string userName, string password) => false;
        public bool ChangeUser(Guid guid) => false;
        public bool ModifyUser(IUser user) => false;
        public bool DeleteUser(IUser user) => false;
        public bool LoginLastUser() => false;
        public bool TryToSetAccessLevel(AccessLevel accessLevel) => false;
        public void Save() { }
        public bool Elevate(string userName, string password) => false;
        public void Dispose() { }
    }

    public class SettingsUiTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a class instance for each test, so each test gets its own temporary
        /// folder.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "SettingsUiTests_" + Guid.NewGuid().ToString("N"));
        private readonly FakeAccessManager m_accessManager = new FakeAccessManager(AccessLevel.User);

        public SettingsUiTests()
        {
            // The settings manager registers the access level store that Settings objects use.
            _ = new TestConfiguration(m_root).SettingsManager;
            SeldavexServiceProvider.Register<IAccessManager>(m_accessManager);
            // With this cleared, the first test expects a row's Name to be the raw Description
            // key.
            SettingsViewModelFactory.Resources = null;
        }

        public void Dispose()
        {
            // Unregistering keeps the fake manager from reaching later tests that share the
            // service provider.
            SeldavexServiceProvider.UnRegister<IAccessManager>();
            if (Directory.Exists(m_root))
            {
                Directory.Delete(m_root, true);
            }
        }

        /// <summary>
        /// Single throws when the row is absent, so looking a row up also asserts that it is shown.
        /// </summary>
        private static BaseSettingViewModel Row(SetupPageViewModel page, string property) =>
            page.ViewModels.OfType<BaseSettingViewModel>().Single(x => x.PropertyInfo.Name == property);

        [Fact]
        public void PageIsBuiltFromTheShownPropertiesInIndexOrderWithNestedSettingsFlattened()
        {
            var page = new SetupPageViewModel(new SampleSettings());

            var rows = page.ViewModels.OfType<BaseSettingViewModel>().ToList();

            // Hidden is dropped by DoNotShow and ServiceOnly by the User level; Step gets an
            // IntSettingViewModel because of its IntText view.
            Assert.Equal(new[] { "Step", "Level", "Label", "Loop", "Reset" }, rows.Select(x => x.PropertyInfo.Name));
            Assert.IsType<IntSettingViewModel>(rows[0]);
            Assert.IsType<ResetButtonSettingViewModel>(rows[4]);
            Assert.Equal("Level_Label", rows[1].Name);
            Assert.Equal("Signal", rows[1].Group);
        }

        [Fact]
        public void ValueEditedThroughTheRowReachesTheSettingsAndBack()
        {
            var settings = new SampleSettings();
            var row = Row(new SetupPageViewModel(settings), nameof(SampleSettings.Label));
            var changed = new List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The binding runs both ways: a row edit sets the property, and a property change
            // updates the row and raises Value.
            row.Value = "right";
            Assert.Equal("right", settings.Label);

            settings.Label = "both";
            Assert.Equal("both", row.Value);
            Assert.Contains(nameof(BaseSettingViewModel.Value), changed);
        }

        [Fact]
        public void NumberRowClampsAndSnapsToTheRangeOfItsSetting()
        {
            var settings = new SampleSettings();
            var row = (IntSettingViewModel)Row(new SetupPageViewModel(settings), nameof(SampleSettings.Step));

            // 250 is clamped to the maximum of 100; "23" snaps to 25, the nearest multiple of 5 (2
            // away, against 3 for 20).
            row.NumberValue = 250;
            Assert.Equal(100, settings.Step);

            row.Value = "23";
            Assert.Equal(25, settings.Step);
        }

        [Fact]
        public void RowAboveTheOperatorsLevelIsHiddenUntilTheLevelRises()
        {
            var page = new SetupPageViewModel(new SampleSettings());

            Assert.DoesNotContain(page.ViewModels.OfType<BaseSettingViewModel>(), x => x.PropertyInfo.Name == nameof(SampleSettings.ServiceOnly));

            // The same page, not rebuilt, now finds the row once the level reaches Manager.
            m_accessManager.CurrentAccessLevel = AccessLevel.Manager;

            Assert.Equal(AccessLevel.Manager, Row(page, nameof(SampleSettings.ServiceOnly)).AccessLevel);
        }

        [Fact]
        public void LevelSetOnARowIsStoredForTheSettingAndLocksItForLowerOperators()
        {
            var settings = new LockedSampleSettings();
            // The level stored here outlives this page: a new page built for the same settings
            // hides Label from a User operator.
            Row(new SetupPageViewModel(settings), nameof(SampleSettings.Label)).AccessLevel = AccessLevel.Supervisor;

            var page = new SetupPageViewModel(settings);
            Assert.DoesNotContain(page.ViewModels.OfType<BaseSettingViewModel>(), x => x.PropertyInfo.Name == nameof(SampleSettings.Label));

            m_accessManager.CurrentAccessLevel = AccessLevel.Supervisor;
            Assert.Equal(AccessLevel.Supervisor, Row(page, nameof(SampleSettings.Label)).AccessLevel);
        }

        [Fact]
        public void ResetRowRestoresItsGroupToDefaults()
        {
            var settings = new SampleSettings { Level = 70, Label = "right", ServiceOnly = true };
            var reset = (ResetButtonSettingViewModel)Row(new SetupPageViewModel(settings), nameof(SampleSettings.Reset));

            // Level goes from 70 back to its default 40, Label becomes null, and ServiceOnly stays
            // true because it is in another group.
            reset.ResetCommand.Execute(null);

            Assert.Equal(40, settings.Level);
            Assert.Null(settings.Label);
            Assert.True(settings.ServiceOnly);
        }

        [Fact]
        public void TabTakesTheLowestLevelOfItsSettingsAndPassesItsOwnLevelToThem()
        {
            // Without an access manager: its weak handler needs a WindowsBase type that Mono lacks.
            SeldavexServiceProvider.UnRegister<IAccessManager>();
            var settings = new TabSampleSettings();
            var tab = new GenericSetupTabViewModel("Sample", null, null, settings);

            // The tab's level is the lowest of its settings' levels, User here, and setting the
            // tab's level writes it down to the settings.
            Assert.Equal(AccessLevel.User, tab.AccessLevel);
            Assert.True(tab.Contains(settings));

            tab.AccessLevel = AccessLevel.Calibrator;
            Assert.Equal(AccessLevel.Calibrator, settings.GetAccessLevel());
        }

        [Fact]
        public void RequiredCheckboxCannotBeUncheckedAndTheLastOneStaysWhenTheListMayNotBeEmpty()
        {
            // The Studio's automatic audiometry page shows a checkbox for each test frequency, 1000 Hz required.
            var auto = new TestConfiguration(m_root).SettingsManager.GetSetting<AudSettings>().AudiometryGeneralSettings.AutoAudiometrySettings;
            var frequencies = ((ListCheckboxSettingViewModel)Row(new SetupPageViewModel(auto), nameof(AutoAudiometrySettings.TestFrequencies)))
                .Values.Cast<ListCheckboxViewModel<AsyncOrderedObservableCollection<int>, int>>().ToList();
            Assert.Equal(new[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }, frequencies.Select(f => (int)f.Value));
            // 1000 Hz is required, so unchecking it leaves it in the settings' list.
            frequencies.Single(f => (int)f.Value == 1000).IsChecked = false;
            Assert.Contains(1000, auto.TestFrequencies);

            var transducers = new ObservableCollection<int> { 1 };
            // The true argument marks value 2 as required: unchecking it still adds it, so the
            // list grows from {1} to {1, 2}.
            var required = new ListCheckboxViewModel<ObservableCollection<int>, int>(transducers, 2, true);
            required.IsChecked = false;
            Assert.Equal(new[] { 1, 2 }, transducers);

            var outputs = new ObservableCollection<int> { 1 };
            // Unchecking the only entry would empty a list that may not be empty, so the checkbox
            // stays checked.
            var last = new ListCheckboxViewModel<ObservableCollection<int>, int>(outputs, 1) { CanBeEmpty = false };
            last.IsChecked = false;
            Assert.True(last.IsChecked);
        }
    }

    /// <summary>The setup pages of a module that the Studio opens.</summary>
    [Collection(StudioStart.Collection)]
    public class ModuleSettingsPagesTests
    {
        [Fact]
        public void TheAudModulesSettingsButtonOpensItsPagesAndTheToneSignalsRowOffersTheSignalsOfItsOwnAttribute()
        {
            using var aud = new AudStudio();
            // The settings action is found by its localized description and run like a button
            // press.
            aud.Aud.CommonActions.Single(a => a.Description == Resources.Show_settings).Command.Execute(null);

            Assert.True(aud.Aud.IsShowingSetup);
            // SetupTabs may be null, in which case an empty list stands in for it.
            var rows = aud.Aud.Setups.SelectMany(s => s.SetupTabs ?? new List<ISetupTab>()).OfType<GenericSetupTabViewModel>()
                .SelectMany(t => t.SetupPage.ViewModels).OfType<BaseSettingViewModel>().ToList();
            var tone = rows.Where(r => r.PropertyInfo.DeclaringType == typeof(ToneSignalSettings)).ToList();
            var signals = (ListCheckboxSettingViewModel)tone.Single(r => r.PropertyInfo.Name == nameof(ToneSignalSettings.Signals));
            // The tone signals row lists PedN and Narrowband, both checked, while the other tone
            // row offers all four signals, including Tone and Warble.
            Assert.Equal(new[] { (SignalType.PedN, true), (SignalType.Narrowband, true) },
                signals.Values.Cast<ListCheckboxViewModel<AsyncObservableCollection<SignalType>, SignalType>>().Select(v => ((SignalType)v.Value, v.IsChecked)));
            Assert.Equal(new object[] { SignalType.Tone, SignalType.Warble, SignalType.PedN, SignalType.Narrowband }, tone.Single(r => r != signals).AvailableValues);
            // The other checkbox and combo rows (the automatic test's frequencies, levels, steps, methods) offer their choices.
            var others = rows.Where(r => r != signals && (r is ListCheckboxSettingViewModel || r is ComboBoxSettingViewModel)).ToList();
            // 22 is the exact count of the other checkbox and combo rows, so adding or removing
            // such a setting on the Aud pages changes it.
            Assert.Equal(22, others.Count);
            Assert.All(others, r => Assert.NotEmpty(r.AvailableValues));
        }
    }
}
